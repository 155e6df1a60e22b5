/*
 * Tests UdpRalmetroRemote in two ways. One test runs it over loopback UDP against a Panel and
 * waits on BlockingCollections for events the running driver raises. The other tests skip the
 * socket: they configure a remote with Create, never call StartWork, and push frames straight into
 * the decoder with Present. Callbacks are gathered in lists, so each test checks the exact
 * sequence of events.
 */
using System.Collections.Concurrent;
using System.Net;
using Xunit;

namespace Lib.Remote.Tests
{
    // Inside the namespace, so that the drivers' Lib.Remote.Udp enums win over the Lib.Remote ones.
    using Lib.Remote.Udp;

    public class UdpRalmetroRemoteTests
    {
        /// <summary>
        /// Hands the whole frame and its length to the decoder, skipping the socket.
        /// </summary>
        private static void Present(UdpRalmetroRemote remote, byte[] frame)
        {
            remote.VirtualDataPresent(frame, (uint)frame.Length);
        }

        /// <summary>
        /// Sets the parameters only; without StartWork the remote reacts just to frames given
        /// through Present.
        /// </summary>
        private static UdpRalmetroRemote Create(SpeedEnum speedEnum = SpeedEnum.Speed_100_100)
        {
            UdpRalmetroRemote remote = new UdpRalmetroRemote();
            remote.UpdateParameters(true, 100, 100, speedEnum, IPAddress.Loopback, 12000);
            return remote;
        }

        [Fact]
        public void OverUdp_ConnectsOnTheFirstDatagramThenButtonsLedsAndDial()
        {
            using Panel panel = new Panel();
            using UdpRalmetroRemote remote = new UdpRalmetroRemote();
            // The panel's port goes to both UpdateParameters and StartWork, so the driver's
            // datagrams reach this Panel.
            remote.UpdateParameters(true, 100, 100, SpeedEnum.Speed_100_100, IPAddress.Loopback, panel.Port);
            // Blocking collections let the test wait for events raised while the driver runs on
            // its own.
            BlockingCollection<bool> connected = new BlockingCollection<bool>();
            BlockingCollection<UdpRalmetroRemoteButtonEnum> downs = new BlockingCollection<UdpRalmetroRemoteButtonEnum>();
            BlockingCollection<int> moves = new BlockingCollection<int>();
            remote.ConnectedChanged = connected.Add;
            remote.ButtonDown = downs.Add;
            remote.DialMove = Drivers.AddMoves(moves);
            // Marks the start of the 12 s window the init count below depends on.
            DateTime started = DateTime.Now;
            remote.StartWork(IPAddress.Loopback, panel.Port);

            // The keep-alive table (all 0xFF) comes after the first 500 ms pass: still no connect
            // while the panel is silent.
            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d)?.All(b => b == 0xFF) == true));
            // Checked only after the keep-alive table has been seen, so the driver has had at
            // least one pass with no reply.
            Assert.Empty(connected);
            // A frame with no button set is still a datagram, and that alone is enough to connect.
            panel.Send(Frames.Buttons(0));
            Assert.True(Drivers.Take(connected));

            panel.Send(Frames.Buttons(1));
            Assert.Equal(UdpRalmetroRemoteButtonEnum.SWITCH_F1, Drivers.Take(downs));

            remote.ActivateLed(UdpRalmetroRemoteButtonEnum.SWITCH_F1, RalmetroColorEnum.Green, RalmetroBlinkEnum.No);
            // The LED change shows up in a later LED table datagram, so WaitFor keeps watching the
            // received datagrams.
            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d)?[0x10 + 52] == 1));

            // Init (0x0083 first) runs on connect and again every 20 passes of 500 ms, not on
            // every pass after the first 20.
            while (DateTime.Now < started.AddSeconds(12))
            {
                panel.Send(Frames.Buttons(1));
                Thread.Sleep(500);
            }
            // 12 s of 500 ms passes is 24 passes, which leaves room for the connect init plus at
            // most one repeat at pass 20.
            Assert.InRange(panel.All.Count(d => Frames.CommandId(d) == 0x0083), 1, 2);

            // The first dial position sets the baseline and the first change is not counted.
            panel.Send(Frames.Status(100, 460));
            panel.Send(Frames.Status(200, 460));
            panel.Send(Frames.Status(300, 460));
            // 100 sets the baseline, 200 is the uncounted first change, and 300 gives the reported
            // move of 100.
            Assert.Equal(100, Drivers.Take(moves));
        }

        [Fact]
        public void Lever_GivesReverseStopAndForwardSpeedsOverItsTravel()
        {
            using UdpRalmetroRemote remote = Create();
            List<int> speeds = new List<int>();
            // The veryLow and veryHigh flags are ignored; only the speed is recorded.
            remote.LeverMove = (speed, veryLow, veryHigh) => speeds.Add(speed);

            // The first 460 only sets the baseline, so the other three positions give three
            // speeds: 10 reverse, 460 stop, 910 forward.
            foreach (short position in new short[] { 460, 10, 460, 910 })
            {
                Present(remote, Frames.Status(0, position));
            }

            Assert.Equal(3, speeds.Count);
            Assert.True(speeds[0] < 0);
            Assert.Equal(0, speeds[1]);
            Assert.True(speeds[2] > 0);
        }

        [Theory]
        [InlineData(SpeedEnum.Speed_100_100, 1000, 600)]
        [InlineData(SpeedEnum.Speed0_100, 460, 300)]
        public void Lever_ClampsToTheRangeAndSpeed0_100IsOneSided(SpeedEnum speedEnum, short position, int expected)
        {
            using UdpRalmetroRemote remote = Create(speedEnum);
            List<int> speeds = new List<int>();
            remote.LeverMove = (speed, veryLow, veryHigh) => speeds.Add(speed);

            // This first frame only sets the baseline, so each case records a single speed.
            Present(remote, Frames.Status(0, 200));
            Present(remote, Frames.Status(0, position));

            // Position 1000 lies past the travel and is clamped to 600. Under Speed0_100 the
            // middle position 460, which means stop for Speed_100_100, gives a forward 300.
            Assert.Equal(new[] { expected }, speeds);
        }

        [Theory]
        [InlineData(32700, 32750, -32700, true)]
        [InlineData(-32700, -32750, 32700, false)]
        public void Dial_WrapsAcrossThe16BitBoundaryAndDropsJumpsOver1000(short seed, short first, short wrapped, bool forward)
        {
            using UdpRalmetroRemote remote = Create();
            List<bool> steps = new List<bool>();
            remote.DialStep = steps.Add;

            // Seed and first change set the baselines; the wrap is a step of 86.
            foreach (short dial in new short[] { seed, first, wrapped })
            {
                // From 32750 to -32700 the wrap counts 17 steps to 32767, 1 to -32768 and 68 more,
                // 86 in all, under the 1000 limit.
                Present(remote, Frames.Status(dial, 460));
            }
            Assert.Equal(new[] { forward }, steps);

            // The jump to 0 is dropped and leaves the step baseline where it was.
            Present(remote, Frames.Status(0, 460));
            Assert.Equal(new[] { forward }, steps);
            // This is 100 away from the kept baseline, so it counts as another step in the same
            // direction.
            Present(remote, Frames.Status((short)(wrapped + (forward ? 100 : -100)), 460));
            Assert.Equal(new[] { forward, forward }, steps);
        }

        [Fact]
        public void Debounce_ASecondPressWithinTheSpanBouncesUnlessAnotherButtonCameBetween()
        {
            using UdpRalmetroRemote remote = Create();
            List<string> downs = new List<string>();
            remote.ButtonDown = button => downs.Add("down " + button);
            remote.ButtonBounceDown = button => downs.Add("bounce " + button);

            // All frames arrive back to back, inside the debounce span. The second press of 1
            // bounces, while the press of 1 after button 2 is a fresh down.
            foreach (uint buttons in new uint[] { 1, 0, 1, 0, 2, 0, 1 })
            {
                Present(remote, Frames.Buttons(buttons));
            }

            Assert.Equal(new[] { "down SWITCH_F1", "bounce SWITCH_F1", "down SWITCH_F2", "down SWITCH_F1" }, downs);
        }

        [Fact]
        public void Frames_OfAnotherLengthAreIgnored()
        {
            using UdpRalmetroRemote remote = Create();
            List<UdpRalmetroRemoteButtonEnum> downs = new List<UdpRalmetroRemoteButtonEnum>();
            remote.ButtonDown = downs.Add;

            // One extra byte is enough for the frame to be dropped; the same frame at its proper
            // length is decoded.
            Present(remote, Frames.Buttons(1).Concat(new byte[1]).ToArray());
            Assert.Empty(downs);
            Present(remote, Frames.Buttons(1));
            Assert.Equal(new[] { UdpRalmetroRemoteButtonEnum.SWITCH_F1 }, downs);
        }
    }
}
