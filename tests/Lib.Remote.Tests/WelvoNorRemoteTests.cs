/*
 * Tests WelvoNorRemote without a serial port. Frames go in through VirtualDataPresent and outgoing
 * commands are captured through VirtualWriteData. Button and lever frames raise their events
 * straight from the frame. Dial frames are turned into DialMove by a dial loop, which is why the
 * dial test calls Init and VirtualSetIsConnected first and then waits on a blocking collection.
 */
using System.Collections.Concurrent;
using Lib.Remote.Serial;
using Xunit;

namespace Lib.Remote.Tests
{
    public class WelvoNorRemoteTests
    {
        /// <summary>
        /// A 14-byte frame: byte 5 the kind (1 buttons, 2 lever, 4 dial), bytes 12 and 13 the values.
        /// </summary>
        private static byte[] Frame(byte kind, byte byte12, byte byte13)
        {
            // All bytes other than 5, 12 and 13 stay zero.
            byte[] frame = new byte[14];
            frame[5] = kind;
            frame[12] = byte12;
            frame[13] = byte13;
            return frame;
        }

        private static void Present(WelvoNorRemote remote, byte[] frame)
        {
            remote.VirtualDataPresent(frame, (uint)frame.Length);
        }

        [Fact]
        public void Input_ButtonFrameRaisesItsFirstNewlySetButtonAndLeverFramePassesBytes12And13()
        {
            using WelvoNorRemote remote = new WelvoNorRemote(true);
            List<WelvoNorRemoteButtonEnum> downs = new List<WelvoNorRemoteButtonEnum>();
            List<(int, int)> levers = new List<(int, int)>();
            remote.ButtonDown = downs.Add;
            remote.LeverMove = (relative, absolute) => levers.Add((relative, absolute));

            // Thirteen bytes, one short, so nothing is decoded.
            Present(remote, Frame(0x01, 0x02, 0x00).Take(13).ToArray());
            Assert.Empty(downs);

            // Byte 12 bit 1 is Button0110; byte 7 bit 4, Button0901, comes later in the layout.
            byte[] buttons = Frame(0x01, 0x02, 0x00);
            // Two buttons are newly set together, yet only the first in the layout, Button0110, is
            // raised.
            buttons[7] = 0x10;
            Present(remote, buttons);
            Present(remote, Frame(0x02, 5, 128));
            // Held buttons raise nothing again and don't hide a new press of another.
            Present(remote, buttons);
            // This frame leaves only Button0110 held and so releases Button0901; the next frame
            // then sets it again and raises it.
            Present(remote, Frame(0x01, 0x02, 0x00));
            Present(remote, buttons);

            Assert.Equal(new[] { WelvoNorRemoteButtonEnum.Button0110, WelvoNorRemoteButtonEnum.Button0901 }, downs);
            // The lever frame passes byte 12 as relative and byte 13 as absolute.
            Assert.Equal(new[] { (5, 128) }, levers);
        }

        [Fact]
        public void Dial_RaisesDialMoveWithTheSummedStepsAcross255And0()
        {
            using WelvoNorRemote remote = new WelvoNorRemote(true);
            BlockingCollection<int> moves = new BlockingCollection<int>();
            remote.DialMove = (relative, absolute) => moves.Add(relative);
            // Port number 0 with a virtual connected flag puts the remote in the state where its
            // dial loop runs.
            remote.Init(new SerialSettings { PortNb = 0, BaudRate = 38400, DataBits = 8 });
            remote.VirtualSetIsConnected(true);

            // 250 sets the baseline; 5 is 11 forward over 255 and 0, 250 is 11 back.
            foreach (byte position in new byte[] { 250, 5, 250, 5 })
            {
                Present(remote, Frame(0x04, 0, position));
            }

            // The dial loop is paced slowly while no port is connected: up to two 5 s waits.
            int sum = 0;
            DateTime end = DateTime.Now.AddSeconds(20);
            // The timeout shrinks to zero once the 20 s deadline passes. The moves are summed
            // because the loop may split the steps over several callbacks.
            while (sum != 11 && moves.TryTake(out int move, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
            {
                sum += move;
            }
            // 250 to 5 is +11 (6 up to 256, then 5), 5 to 250 is -11 and 250 to 5 is +11 again, so
            // the total is 11.
            Assert.Equal(11, sum);
        }

        [Fact]
        public void Commands_ActivateDeActivateAndStopDialSendTheir9ByteCommands()
        {
            using WelvoNorRemote remote = new WelvoNorRemote(true);
            List<string> commands = new List<string>();
            // Only the first size bytes of each write are turned to hex.
            remote.VirtualWriteData = (data, size) => commands.Add(Convert.ToHexString(data, 0, size));

            remote.ActivateLed(WelvoNorRemoteButtonEnum.Button0102, ColorEnum.Green, BlinkEnum.No);
            remote.ActivateLed(WelvoNorRemoteButtonEnum.Button0102, ColorEnum.Red, BlinkEnum.Yes);
            remote.DeActivateLed(WelvoNorRemoteButtonEnum.Button0905);
            remote.StopDial();

            // One 9-byte command per call, in the order the calls were made.
            Assert.Equal(new[] { "040000000000000002", "080000000000000002", "010100000000000000", "200000000000000001" }, commands);
        }
    }
}
