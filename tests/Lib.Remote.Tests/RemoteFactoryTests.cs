using System.Collections.Concurrent;
using Lib.Remote.Udp;
using Xunit;

namespace Lib.Remote.Tests
{
    public class RemoteFactoryTests
    {
        /// <summary>
        /// Each driver decodes only its own panel's frames: RC10's 24-byte frames with bit 0 for
        /// ESC, RC100's 240-byte frames with bit 0 for F1.
        /// </summary>
        [Theory]
        [InlineData(RemoteType.RC10, RemoteButtonEnum.SWITCH_ESC)]
        [InlineData(RemoteType.RC100, RemoteButtonEnum.SWITCH_F1)]
        public void CreateRemote_GivesTheDriverThatDecodesThatPanelsFrames(RemoteType type, RemoteButtonEnum expected)
        {
            using Panel panel = new Panel();
            using RemoteBase remote = Drivers.Start(type, panel);
            BlockingCollection<RemoteButtonEnum> downs = new BlockingCollection<RemoteButtonEnum>();
            remote.ButtonDown = downs.Add;

            panel.Send(type == RemoteType.RC10 ? Frames.RC10(2, 1) : Frames.Buttons(1));

            Assert.Equal(expected, Drivers.Take(downs));
        }
    }
}
