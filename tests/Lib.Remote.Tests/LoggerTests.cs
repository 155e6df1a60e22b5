/*
 * Checks that Logger.Error writes both the message and the exception text into the Logs file named
 * by the log type.
 */
using Lib.Log;
using Xunit;

namespace Lib.Remote.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void Error_AppendsMessageAndExceptionToTheFileOfItsLogType()
        {
            // A fresh name on each run, so that text left by earlier runs cannot satisfy the
            // asserts.
            string logType = "LoggerTests_" + Guid.NewGuid().ToString("N") + ".log";

            Logger.Error(logType, "decode failed", new InvalidOperationException("bad frame"));

            string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Logs", logType));
            Assert.Contains("decode failed", text);
            Assert.Contains("bad frame", text);
        }
    }
}
