using System;
using System.IO;

namespace Lib.Log
{
    /// <summary>
    /// The project's file log. Each call appends one timestamped line to a file named by its log
    /// type (for example "Remote.log") in a Logs folder beside the program. Calls from several
    /// threads are written one at a time.
    /// </summary>
    public static class Logger
    {
        private static readonly object m_Lock = new object();

        public static void Info(string _LogType, string _Message, Exception _Exception = null)
        {
            Write(_LogType, "INFO", _Message, _Exception);
        }

        public static void Error(string _LogType, string _Message, Exception _Exception)
        {
            Write(_LogType, "ERROR", _Message, _Exception);
        }

        private static void Write(string _LogType, string _Level, string _Message, Exception _Exception)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + _Level + " " + _Message;
            if (_Exception != null)
            {
                line += " " + _Exception;
            }

            try
            {
                string folder = Path.Combine(AppContext.BaseDirectory, "Logs");
                lock (m_Lock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, _LogType), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // The callers log from their own catch blocks, so a failing log write is dropped
                // rather than thrown back into them.
            }
        }
    }
}
