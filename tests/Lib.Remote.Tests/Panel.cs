using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The UDP drivers all bind port 11000, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lib.Remote.Tests
{
    // Inside the namespace, so that the drivers' Lib.Remote.Udp enums win over the Lib.Remote ones.
    using Lib.Remote.Udp;

    /// <summary>
    /// A loopback socket standing for the panel: it sends to the drivers' port 11000 and keeps
    /// every datagram the driver sends back.
    /// </summary>
    internal sealed class Panel : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly UdpClient m_UdpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly BlockingCollection<byte[]> m_Received = new BlockingCollection<byte[]>();

        /// <summary>
        /// Every datagram received, whether or not a wait has taken it.
        /// </summary>
        public readonly ConcurrentQueue<byte[]> All = new ConcurrentQueue<byte[]>();

        public Panel()
        {
            Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        byte[] data = (await m_UdpClient.ReceiveAsync()).Buffer;
                        All.Enqueue(data);
                        m_Received.Add(data);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (SocketException)
                {
                }
            });
        }

        public int Port => ((IPEndPoint)m_UdpClient.Client.LocalEndPoint).Port;

        public void Send(byte[] data)
        {
            m_UdpClient.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, 11000));
        }

        /// <summary>
        /// The next matching datagram that no wait has taken yet, or null when none comes in time.
        /// </summary>
        public byte[] WaitFor(Func<byte[], bool> match)
        {
            DateTime end = DateTime.Now + Timeout;
            while (m_Received.TryTake(out byte[] data, end - DateTime.Now > TimeSpan.Zero ? end - DateTime.Now : TimeSpan.Zero))
            {
                if (match(data))
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Streams the frame every 100 ms, as a panel does, until the driver answers with a
        /// matching datagram; null when it does not in time.
        /// </summary>
        public byte[] SendUntil(byte[] data, Func<byte[], bool> match)
        {
            DateTime end = DateTime.Now + Timeout;
            while (DateTime.Now < end)
            {
                Send(data);
                while (m_Received.TryTake(out byte[] reply, 100))
                {
                    if (match(reply))
                    {
                        return reply;
                    }
                }
            }
            return null;
        }

        public void Dispose()
        {
            m_UdpClient.Dispose();
        }
    }

    internal static class Drivers
    {
        /// <summary>
        /// Creates the driver through RemoteFactory, starts it against the panel and waits for the
        /// connect, seen in the startup frame of either driver: RC10 lights every LED red (0x98),
        /// RC100 the blue bank. The idle frame streamed meanwhile is an RC10 frame with no button,
        /// which RC100 drops for its length.
        /// </summary>
        public static RemoteBase Start(RemoteType type, Panel panel, SpeedEnum speed = SpeedEnum.Speed_100_100)
        {
            RemoteBase remote = RemoteFactory.CreateRemote(type);
            remote.UpdateParameters(40, 100, 100, speed, IPAddress.Loopback, panel.Port, 5);
            remote.StartWork();
            Assert.NotNull(panel.SendUntil(Frames.RC10(2, 0), d => Frames.RC10Led(d, 0x91, 0x00) == 0x98 || Frames.LedTable(d)?[104 + 16] == 1));
            return remote;
        }

        /// <summary>
        /// A DialMove handler that keeps the moves and leaves out the drivers' stop reports (0).
        /// </summary>
        public static Action<int> AddMoves(BlockingCollection<int> moves)
        {
            return move =>
            {
                if (move != 0)
                {
                    moves.Add(move);
                }
            };
        }

        public static T Take<T>(BlockingCollection<T> events)
        {
            Assert.True(events.TryTake(out T value, Panel.Timeout), "no event in time");
            return value;
        }
    }

    /// <summary>
    /// The panels' frames, laid out where the drivers' decoders read them.
    /// </summary>
    internal static class Frames
    {
        /// <summary>
        /// RC10: the 16-byte header (identity, function id, version 1; little-endian) and a
        /// 32-bit little-endian value at byte 16.
        /// </summary>
        public static byte[] RC10(ushort funcId, uint value)
        {
            byte[] data = new byte[24];
            BitConverter.GetBytes(0x5abcdef0u).CopyTo(data, 0);
            BitConverter.GetBytes(funcId).CopyTo(data, 8);
            data[13] = 0x01;
            BitConverter.GetBytes(value).CopyTo(data, 16);
            return data;
        }

        /// <summary>
        /// RC100 and UdpRalmetroRemote: 240 bytes, command 0x8083, the two button words
        /// little-endian at bytes 178 and 182.
        /// </summary>
        public static byte[] Buttons(uint lo, uint hi = 0)
        {
            byte[] data = new byte[240];
            data[32] = 0x80;
            data[33] = 0x83;
            BitConverter.GetBytes(lo).CopyTo(data, 178);
            BitConverter.GetBytes(hi).CopyTo(data, 182);
            return data;
        }

        /// <summary>
        /// RC100 and UdpRalmetroRemote: 1420 bytes, command 0x8082, the dial count and the lever
        /// position as big-endian Int16 at bytes 288 and 292.
        /// </summary>
        public static byte[] Status(short dial, short lever)
        {
            byte[] data = new byte[1420];
            data[32] = 0x80;
            data[33] = 0x82;
            data[288] = (byte)(dial >> 8);
            data[289] = (byte)dial;
            data[292] = (byte)(lever >> 8);
            data[293] = (byte)lever;
            return data;
        }

        public static ushort CommandId(byte[] data)
        {
            return data.Length > 33 ? (ushort)((data[32] << 8) | data[33]) : (ushort)0;
        }

        /// <summary>
        /// The 256-byte LED table of an RC100 or UdpRalmetroRemote 0x0226 message, else null.
        /// </summary>
        public static byte[] LedTable(byte[] data)
        {
            return data.Length == 412 && CommandId(data) == 0x0226 ? data[156..] : null;
        }

        /// <summary>
        /// The colour byte of one LED in an RC10 LED frame of that function, whose entries are
        /// LED index and colour after the header and, for LEDBLINKGROUP, four more bytes; null
        /// when the frame is another one.
        /// </summary>
        public static byte? RC10Led(byte[] data, ushort funcId, byte ledIndex)
        {
            int start = funcId == 0x93 ? 20 : 16;
            if (RC10FuncId(data) != funcId || data.Length != start + 32 * 2)
            {
                return null;
            }
            for (int i = start; i < data.Length; i += 2)
            {
                if (data[i] == ledIndex)
                {
                    return data[i + 1];
                }
            }
            return null;
        }

        public static ushort RC10FuncId(byte[] data)
        {
            return data.Length >= 16 && BitConverter.ToUInt32(data, 0) == 0x5abcdef0 ? BitConverter.ToUInt16(data, 8) : (ushort)0;
        }
    }
}
