using System.Collections.Concurrent;
using Xunit;

namespace Lib.Remote.Tests
{
    // Inside the namespace, so that the drivers' Lib.Remote.Udp enums win over the Lib.Remote ones.
    using Lib.Remote.Udp;

    public class RC10Tests
    {
        private const ushort BTNSTATE = 2;
        private const ushort JOG = 3;
        private const ushort TBAR = 6;
        private const ushort LEDSWITCH = 0x91;
        private const ushort LEDBLINKGROUP = 0x93;

        /// <summary>
        /// A LEDSWITCH frame with an index and colour pair for each of the 32 buttons, all of one
        /// colour.
        /// </summary>
        private static bool IsLightAll(byte[] data, byte color)
        {
            if (Frames.RC10FuncId(data) != LEDSWITCH || data.Length != 16 + 32 * 2)
            {
                return false;
            }
            for (int i = 16; i < data.Length; i += 2)
            {
                if (data[i] != (i - 16) / 2 || data[i + 1] != color)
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
            RemoteBase remote = Drivers.Start(RemoteType.RC10, panel);
            // A lit LED, so that the LED frames sent until Dispose are not all off.
            remote.ActivateLed(RemoteButtonEnum.SWITCH_ESC, RalmetroColorEnum.Green, RalmetroBlinkEnum.No);
            Assert.NotNull(panel.WaitFor(d => Frames.RC10Led(d, LEDSWITCH, 0x00) == 0x58));

            remote.Dispose();

            Assert.NotNull(panel.WaitFor(d => IsLightAll(d, 0x18)));
        }

        [Fact]
        public void Buttons_ABitSetRaisesButtonDownForItsButtonAndClearingItButtonUp()
        {
            using Panel panel = new Panel();
            using RemoteBase remote = Drivers.Start(RemoteType.RC10, panel);
            BlockingCollection<string> events = new BlockingCollection<string>();
            remote.ButtonDown = button => events.Add("down " + button);
            remote.ButtonUp = button => events.Add("up " + button);

            // Panel bits 0-15 land in the low word's upper half, 16-31 in the high word.
            panel.Send(Frames.RC10(BTNSTATE, 1u << 2));
            panel.Send(Frames.RC10(BTNSTATE, 0));
            panel.Send(Frames.RC10(BTNSTATE, 1u << 25));

            Assert.Equal("down SWITCH_1", Drivers.Take(events));
            Assert.Equal("up SWITCH_1", Drivers.Take(events));
            Assert.Equal("down SWITCH_PLAY", Drivers.Take(events));
        }

        [Fact]
        public void Frames_OfAnotherIdentityOrVersionAreIgnored()
        {
            using Panel panel = new Panel();
            using RemoteBase remote = Drivers.Start(RemoteType.RC10, panel);
            BlockingCollection<RemoteButtonEnum> downs = new BlockingCollection<RemoteButtonEnum>();
            remote.ButtonDown = downs.Add;
            byte[] otherIdentity = Frames.RC10(BTNSTATE, 1u << 1);
            otherIdentity[0] ^= 0xFF;
            byte[] otherVersion = Frames.RC10(BTNSTATE, 1u << 2);
            otherVersion[13] = 0x02;

            panel.Send(otherIdentity);
            panel.Send(otherVersion);
            panel.Send(Frames.RC10(BTNSTATE, 1u << 0));

            Assert.Equal(RemoteButtonEnum.SWITCH_ESC, Drivers.Take(downs));
        }

        [Fact]
        public void DialAndLever_RaiseDialStepDialMoveAndTheMappedLeverSpeed()
        {
            using Panel panel = new Panel();
            using RemoteBase remote = Drivers.Start(RemoteType.RC10, panel);
            BlockingCollection<bool> steps = new BlockingCollection<bool>();
            BlockingCollection<int> moves = new BlockingCollection<int>();
            BlockingCollection<int> speeds = new BlockingCollection<int>();
            remote.DialStep = steps.Add;
            remote.DialMove = Drivers.AddMoves(moves);
            remote.LeverMove = (speed, veryLow, veryHigh) => speeds.Add(speed);

            // The first dial position sets the baseline and the first change after a connect is
            // not counted; the lever's first position is its baseline.
            panel.Send(Frames.RC10(JOG, 100));
            panel.Send(Frames.RC10(JOG, 200));
            panel.Send(Frames.RC10(JOG, 300));
            panel.Send(Frames.RC10(TBAR, 509));
            panel.Send(Frames.RC10(TBAR, 229));

            Assert.True(Drivers.Take(steps));
            Assert.Equal(100, Drivers.Take(moves));
            // Travel 1018, zero zone 100: reverse runs over 0-459, so 229 is (229 - 459) * 600 / 459.
            Assert.Equal(-300, Drivers.Take(speeds));

            // A turn while DialStep is unset still moves the step baseline: the small turn after
            // it raises no step.
            remote.DialStep = null;
            panel.Send(Frames.RC10(JOG, 400));
            Assert.Equal(100, Drivers.Take(moves));
            remote.DialStep = steps.Add;
            panel.Send(Frames.RC10(JOG, 410));
            Assert.Equal(10, Drivers.Take(moves));
            Assert.Empty(steps);
        }

        [Fact]
        public void Leds_ActivateLedBlinkAndHeartBeatShowInTheLedFrames()
        {
            using Panel panel = new Panel();
            using RemoteBase remote = Drivers.Start(RemoteType.RC10, panel);

            remote.ActivateLed(RemoteButtonEnum.SWITCH_PLAY, RalmetroColorEnum.Green, RalmetroBlinkEnum.No);
            remote.ActivateLed(RemoteButtonEnum.SWITCH_IN, RalmetroColorEnum.Red, RalmetroBlinkEnum.Fast);
            Assert.NotNull(panel.WaitFor(d => Frames.RC10Led(d, LEDSWITCH, 0x19) == 0x58 && Frames.RC10Led(d, LEDSWITCH, 0x1D) == 0x18));
            Assert.NotNull(panel.WaitFor(d => Frames.RC10Led(d, LEDBLINKGROUP, 0x1D) == 0x80 && Frames.RC10Led(d, LEDBLINKGROUP, 0x19) == 0x00));

            remote.SetHeartBeat(new List<RemoteButtonEnum> { RemoteButtonEnum.SWITCH_LIVE });
            Assert.NotNull(panel.WaitFor(d => Frames.RC10Led(d, LEDSWITCH, 0x18) == 0xD8));
            Assert.NotNull(panel.WaitFor(d => Frames.RC10Led(d, LEDSWITCH, 0x18) == 0x18));
        }
    }
}
