using System.Net;
using Xunit;

namespace Lib.Remote.Tests
{
    // Inside the namespace, so that the drivers' Lib.Remote.Udp enums win over the Lib.Remote ones.
    using Lib.Remote.Udp;

    public class RC100Tests
    {
        /// <summary>
        /// Starts the driver against the panel and waits for the connect, seen in the startup
        /// table that lights the blue bank.
        /// </summary>
        private static RemoteBase Start(Panel panel)
        {
            RemoteBase remote = RemoteFactory.CreateRemote(RemoteType.RC100);
            remote.UpdateParameters(40, 100, 100, SpeedEnum.Speed_100_100, IPAddress.Loopback, panel.Port, 5);
            remote.StartWork();
            Assert.NotNull(panel.SendUntil(Frames.Buttons(0), d => Frames.LedTable(d)?[104 + 16] == 1));
            return remote;
        }

        [Fact]
        public void Dispose_SendsTheAllOffLedTable()
        {
            using Panel panel = new Panel();
            RemoteBase remote = Start(panel);
            remote.ActivateLed(RemoteButtonEnum.SWITCH_F1, RalmetroColorEnum.Green, RalmetroBlinkEnum.No);
            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d)?[0x10 + 52] == 1));

            remote.Dispose();

            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d)?.All(b => b == 0) == true));
        }
    }
}
