using System.Net;
using Xunit;

namespace Lib.Remote.Tests
{
    // Inside the namespace, so that the drivers' Lib.Remote.Udp enums win over the Lib.Remote ones.
    using Lib.Remote.Udp;

    public class UdpRalmetroRemoteTests
    {
        [Fact]
        public void Lever_GivesReverseStopAndForwardSpeedsOverItsTravel()
        {
            using UdpRalmetroRemote remote = new UdpRalmetroRemote();
            remote.UpdateParameters(true, 100, 100, SpeedEnum.Speed_100_100, IPAddress.Loopback, 12000);
            List<int> speeds = new List<int>();
            remote.LeverMove = (speed, veryLow, veryHigh) => speeds.Add(speed);

            foreach (short position in new short[] { 460, 10, 460, 910 })
            {
                byte[] frame = Frames.Status(0, position);
                remote.VirtualDataPresent(frame, (uint)frame.Length);
            }

            Assert.Equal(3, speeds.Count);
            Assert.True(speeds[0] < 0);
            Assert.Equal(0, speeds[1]);
            Assert.True(speeds[2] > 0);
        }
    }
}
