/*
 * Drives the RC100 driver against the loopback Panel. Each test starts it with Drivers.Start,
 * which returns only after the startup LED frame has arrived. A test then either sends button and
 * status frames and takes the raised events from blocking collections, or acts on the driver and
 * waits for the 412-byte LED table it sends back. In that table, an LED index plus 52 selects the
 * green bank and plus 104 the blue bank.
 */
using System.Collections.Concurrent;
using Xunit;

namespace Lib.Remote.Tests
{
    // Inside the namespace, so that the drivers' Lib.Remote.Udp enums win over the Lib.Remote ones.
    using Lib.Remote.Udp;

    public class RC100Tests
    {
        [Fact]
        public void Dispose_SendsTheAllOffLedTable()
        {
            using Panel panel = new Panel();
            // Not in a using, because the test calls Dispose itself and then checks what it sent.
            RemoteBase remote = Drivers.Start(RemoteType.RC100, panel);
            remote.ActivateLed(RemoteButtonEnum.SWITCH_F1, RalmetroColorEnum.Green, RalmetroBlinkEnum.No);
            // Waiting for F1's green entry first means the all-zero table below can only have come
            // from Dispose.
            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d)?[0x10 + 52] == 1));

            remote.Dispose();

            // LedTable gives null for other datagrams, and == true turns that null into a
            // non-match.
            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d)?.All(b => b == 0) == true));
        }

        [Fact]
        public void Input_RequestsOnStartThenButtonDialAndLeverEvents()
        {
            using Panel panel = new Panel();
            using RemoteBase remote = Drivers.Start(RemoteType.RC100, panel);
            BlockingCollection<string> buttons = new BlockingCollection<string>();
            BlockingCollection<int> moves = new BlockingCollection<int>();
            BlockingCollection<int> speeds = new BlockingCollection<int>();
            remote.ButtonDown = button => buttons.Add("down " + button);
            remote.ButtonUp = button => buttons.Add("up " + button);
            remote.DialMove = Drivers.AddMoves(moves);
            remote.LeverMove = (speed, veryLow, veryHigh) => speeds.Add(speed);

            // These are checked in All rather than with WaitFor, because the SendUntil inside
            // Drivers.Start may already have taken the start requests off the wait queue.
            Assert.Contains(panel.All, d => Frames.CommandId(d) == 0x0083);
            Assert.Contains(panel.All, d => Frames.CommandId(d) == 0x0082);

            // Bit 12 of the low word is SWITCH_1 and bit 9 of the high word is SWITCH_PLAY. The
            // all-zero frame in between releases SWITCH_1.
            panel.Send(Frames.Buttons(1u << 12));
            panel.Send(Frames.Buttons(0));
            panel.Send(Frames.Buttons(0, 1u << 9));
            Assert.Equal("down SWITCH_1", Drivers.Take(buttons));
            Assert.Equal("up SWITCH_1", Drivers.Take(buttons));
            Assert.Equal("down SWITCH_PLAY", Drivers.Take(buttons));

            // The first dial position sets the baseline and the first change after a connect is
            // not counted; the lever's first position is its baseline.
            panel.Send(Frames.Status(100, 458));
            panel.Send(Frames.Status(200, 458));
            // Dial 300 after 200 is the counted move of 100. In the same frame the lever leaves
            // its 458 baseline for 100.
            panel.Send(Frames.Status(300, 100));
            Assert.Equal(100, Drivers.Take(moves));
            // Travel 916, zero zone 100: reverse runs over 0-408, so 100 is (100 - 408) * 600 / 408.
            Assert.Equal(-452, Drivers.Take(speeds));
        }

        [Fact]
        public void Frames_OfAnotherLengthAreIgnored()
        {
            using Panel panel = new Panel();
            using RemoteBase remote = Drivers.Start(RemoteType.RC100, panel);
            BlockingCollection<RemoteButtonEnum> downs = new BlockingCollection<RemoteButtonEnum>();
            remote.ButtonDown = downs.Add;

            // A 241-byte copy with bit 1 set. Were it decoded, the first event would be SWITCH_F2,
            // not the SWITCH_F1 of the 240-byte frame that follows.
            panel.Send(Frames.Buttons(1u << 1).Concat(new byte[1]).ToArray());
            panel.Send(Frames.Buttons(1u << 0));

            Assert.Equal(RemoteButtonEnum.SWITCH_F1, Drivers.Take(downs));
        }

        [Fact]
        public void Leds_ActivateLedLightsItsColourBanksAndHeartBeatComesAndGoes()
        {
            using Panel panel = new Panel();
            using RemoteBase remote = Drivers.Start(RemoteType.RC100, panel);
            int play = (int)RemoteButtonEnum.SWITCH_PLAY;
            int live = (int)RemoteButtonEnum.SWITCH_LIVE;

            // Light blue is the green and the blue bank; Yes blinks (0x11).
            remote.ActivateLed(RemoteButtonEnum.SWITCH_PLAY, RalmetroColorEnum.LightBlue, RalmetroBlinkEnum.Yes);
            // The is pattern also rejects null, and t[play] == 0 checks that the first bank stays
            // off for light blue.
            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d) is byte[] t && t[play] == 0 && t[play + 52] == 0x11 && t[play + 104] == 0x11));

            remote.SetHeartBeat(new List<RemoteButtonEnum> { RemoteButtonEnum.SWITCH_LIVE });
            // WaitFor takes frames in order, so the 0 must arrive after the 1. The heartbeat LED
            // is therefore seen lit and then dark.
            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d)?[live + 104] == 1));
            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d)?[live + 104] == 0));
        }

        [Fact]
        public void Leds_ActivateLedListClearsTheOthersWithOutClearKeepsThemAndStopClearsAll()
        {
            using Panel panel = new Panel();
            using RemoteBase remote = Drivers.Start(RemoteType.RC100, panel);
            int f1 = (int)RemoteButtonEnum.SWITCH_F1 + 52;
            int f2 = (int)RemoteButtonEnum.SWITCH_F2 + 52;
            int f3 = (int)RemoteButtonEnum.SWITCH_F3 + 52;

            remote.ActivateLed(RemoteButtonEnum.SWITCH_F1, RalmetroColorEnum.Green, RalmetroBlinkEnum.No);
            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d)?[f1] == 1));

            remote.ActivateLed(new List<RemoteButtonLedStatus> { new RemoteButtonLedStatus(RemoteButtonEnum.SWITCH_F2, RalmetroColorEnum.Green, RalmetroBlinkEnum.No) });
            // The list form replaced the lit set: F1 is now off, although only F2 was listed.
            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d) is byte[] t && t[f1] == 0 && t[f2] == 1));

            remote.ActivateLedWithOutClear(new List<RemoteButtonLedStatus> { new RemoteButtonLedStatus(RemoteButtonEnum.SWITCH_F3, RalmetroColorEnum.Green, RalmetroBlinkEnum.No) });
            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d) is byte[] t && t[f2] == 1 && t[f3] == 1));

            remote.ActivateStop();
            Assert.NotNull(panel.WaitFor(d => Frames.LedTable(d)?.All(b => b == 0) == true));
        }

        [Fact]
        public void Debounce_ASecondPressWithinTheSpanBouncesUnlessAnotherButtonCameBetween()
        {
            using Panel panel = new Panel();
            using RemoteBase remote = Drivers.Start(RemoteType.RC100, panel);
            // Both handlers feed one collection, so the order across normal and bounce presses is
            // checked.
            BlockingCollection<string> downs = new BlockingCollection<string>();
            remote.ButtonDown = button => downs.Add("down " + button);
            remote.ButtonBounceDown = button => downs.Add("bounce " + button);

            // Sent back to back, well within the 50 ms span.
            foreach (uint buttons in new uint[] { 1, 0, 1, 0, 2, 0, 1 })
            {
                panel.Send(Frames.Buttons(buttons));
            }

            // Trace: 1 gives down F1 and 0 releases it. The next 1, inside the span, bounces. 2
            // gives down F2, and the last 1 is a normal down because F2 came in between.
            Assert.Equal("down SWITCH_F1", Drivers.Take(downs));
            Assert.Equal("bounce SWITCH_F1", Drivers.Take(downs));
            Assert.Equal("down SWITCH_F2", Drivers.Take(downs));
            Assert.Equal("down SWITCH_F1", Drivers.Take(downs));
        }

        /// <summary>
        /// With Speed_100_100, a position of 1000, past the 916 travel, clamps to 600. With
        /// Speed0_100, the middle position 458 gives 300, half of 600.
        /// </summary>
        [Theory]
        [InlineData(SpeedEnum.Speed_100_100, 1000, 600)]
        [InlineData(SpeedEnum.Speed0_100, 458, 300)]
        public void Lever_ClampsToTheRangeAndSpeed0_100IsOneSided(SpeedEnum speedEnum, short position, int expected)
        {
            using Panel panel = new Panel();
            using RemoteBase remote = Drivers.Start(RemoteType.RC100, panel, speedEnum);
            BlockingCollection<int> speeds = new BlockingCollection<int>();
            remote.LeverMove = (speed, veryLow, veryHigh) => speeds.Add(speed);

            // The first status sets the lever baseline, so only the second position is reported.
            panel.Send(Frames.Status(0, 200));
            panel.Send(Frames.Status(0, position));

            Assert.Equal(expected, Drivers.Take(speeds));
        }

        [Theory]
        [InlineData(32700, 32750, -32700, true)]
        [InlineData(-32700, -32750, 32700, false)]
        public void Dial_WrapsAcrossThe16BitBoundaryAndDropsJumpsOver1000(short seed, short first, short wrapped, bool forward)
        {
            using Panel panel = new Panel();
            using RemoteBase remote = Drivers.Start(RemoteType.RC100, panel);
            BlockingCollection<bool> steps = new BlockingCollection<bool>();
            remote.DialStep = steps.Add;

            // Seed and first change set the baselines; the wrap is a step of 86. The jump to 0 is
            // dropped, so the next step is the 100 counts back from 0.
            foreach (short dial in new short[] { seed, first, wrapped, 0, (short)(forward ? -100 : 100) })
            {
                // The lever stays at 458, so only the dial changes across these frames.
                panel.Send(Frames.Status(dial, 458));
            }

            // The first step taken is the wrap, forward in the first row, and the second is the
            // 100-count step back. The dropped jump to 0 raises nothing.
            Assert.Equal(forward, Drivers.Take(steps));
            Assert.Equal(!forward, Drivers.Take(steps));
        }
    }
}
