using System.Net;
using Xunit;

namespace Lib.Remote.Tests
{
    // Inside the namespace, so that the drivers' Lib.Remote.Udp enums win over the Lib.Remote ones.
    using Lib.Remote.Udp;

    public class RC10Tests
    {
        private const ushort BTNSTATE = 2;
        private const ushort LEDSWITCH = 0x91;

        /// <summary>
        /// Starts the driver against the panel and waits for the connect, seen in the startup
        /// frame that lights every LED red (0x98) in 6-byte entries.
        /// </summary>
        private static RemoteBase Start(Panel panel)
        {
            RemoteBase remote = RemoteFactory.CreateRemote(RemoteType.RC10);
            remote.UpdateParameters(40, 100, 100, SpeedEnum.Speed_100_100, IPAddress.Loopback, panel.Port, 5);
            remote.StartWork();
            Assert.NotNull(panel.SendUntil(Frames.RC10(BTNSTATE, 0), d => IsLightAll(d, 0x98)));
            return remote;
        }

        /// <summary>
        /// A LEDSWITCH frame with a 6-byte entry for each of the 32 buttons, all of one colour.
        /// </summary>
        private static bool IsLightAll(byte[] data, byte color)
        {
            if (Frames.RC10FuncId(data) != LEDSWITCH || data.Length != 16 + 32 * 6)
            {
                return false;
            }
            for (int i = 16; i < data.Length; i += 6)
            {
                if (data[i] != (i - 16) / 6 || data[i + 1] != color)
                {
                    return false;
                }
            }
            return true;
        }

        [Fact]
        public void Dispose_SendsTheAllOffLedSwitchFrameListingEveryButton()
        {
            using Panel panel = new Panel();
            RemoteBase remote = Start(panel);

            remote.Dispose();

            Assert.NotNull(panel.WaitFor(d => IsLightAll(d, 0x18)));
        }
    }
}
