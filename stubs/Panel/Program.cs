// Stand-in for the panel device (an RC10 or RC100 control panel), which we don't have. It plays
// the panel over loopback UDP: every 100 ms it streams its button, dial and lever state to the
// drivers' port 11000, and it prints what the driver sends back. The rc100 frames also serve
// UdpRalmetroRemote, which speaks the same wire format.
//   dotnet run --project stubs/Panel -- <rc10|rc100> <port>
// Input lines change the state: buttons <hex> [<hex>], dial <n>, lever <n>.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

if (args.Length < 2 || (args[0] != "rc10" && args[0] != "rc100"))
{
    Console.WriteLine("usage: Panel <rc10|rc100> <port>");
    return 1;
}

bool rc10 = args[0] == "rc10";
UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(args[1])));
IPEndPoint driver = new IPEndPoint(IPAddress.Loopback, 11000);
object stateLock = new object();
uint buttonsLo = 0;
uint buttonsHi = 0;
int dial = 0;
int lever = 0;

// Sending runs on its own thread, so a driver that sends all the time cannot hold it up.
new Thread(() =>
{
    while (true)
    {
        List<byte[]> frames = new List<byte[]>();
        lock (stateLock)
        {
            if (rc10)
            {
                // 16-byte header (identity, function id, length, version 1; little-endian) and
                // the value at byte 16: button bits, dial count, lever position.
                foreach ((ushort function, uint value) in new[] { ((ushort)2, buttonsLo), ((ushort)3, (uint)dial), ((ushort)6, (uint)lever) })
                {
                    byte[] frame = new byte[24];
                    BinaryPrimitives.WriteUInt32LittleEndian(frame, 0x5abcdef0);
                    BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(8), function);
                    BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(10), 8);
                    frame[13] = 0x01;
                    BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(16), value);
                    frames.Add(frame);
                }
            }
            else
            {
                // Reply 0x8083: the two button words, little-endian, at bytes 178 and 182.
                byte[] buttons = new byte[240];
                BinaryPrimitives.WriteUInt16BigEndian(buttons.AsSpan(32), 0x8083);
                BinaryPrimitives.WriteUInt32LittleEndian(buttons.AsSpan(178), buttonsLo);
                BinaryPrimitives.WriteUInt32LittleEndian(buttons.AsSpan(182), buttonsHi);
                frames.Add(buttons);
                // Reply 0x8082: dial count and lever position, big-endian, at bytes 288 and 292.
                byte[] status = new byte[1420];
                BinaryPrimitives.WriteUInt16BigEndian(status.AsSpan(32), 0x8082);
                BinaryPrimitives.WriteInt16BigEndian(status.AsSpan(288), (short)dial);
                BinaryPrimitives.WriteInt16BigEndian(status.AsSpan(292), (short)lever);
                frames.Add(status);
            }
        }
        foreach (byte[] frame in frames)
        {
            udp.Send(frame, frame.Length, driver);
        }
        Thread.Sleep(100);
    }
}) { IsBackground = true }.Start();

// Receiving: each datagram is printed when it differs from the last one of the same id. An rc100
// LED table (0x0226, at byte 156) is applied to the panel's LEDs as the panel does, 0xFF
// leaving an LED as it is, and the LEDs that are on are printed as index=value.
new Thread(() =>
{
    byte[] leds = new byte[256];
    Dictionary<int, string> last = new Dictionary<int, string>();
    IPEndPoint from = null;
    while (true)
    {
        byte[] data = udp.Receive(ref from);
        int id;
        string text;
        if (rc10)
        {
            id = data.Length >= 16 ? BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(8)) : -1;
            text = "function 0x" + id.ToString("X2") + ": " + Convert.ToHexString(data, Math.Min(16, data.Length), Math.Max(0, data.Length - 16));
        }
        else
        {
            id = data.Length >= 34 ? BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(32)) : -1;
            text = "0x" + id.ToString("X4");
            if (id == 0x0226 && data.Length >= 156 + 256)
            {
                for (int i = 0; i < 256; i++)
                {
                    if (data[156 + i] != 0xFF)
                    {
                        leds[i] = data[156 + i];
                    }
                }
                string on = string.Concat(leds.Select((value, index) => value != 0 ? " " + index + "=" + value : ""));
                text += " LEDs on:" + (on.Length > 0 ? on : " none");
            }
        }
        if (!last.TryGetValue(id, out string previous) || previous != text)
        {
            last[id] = text;
            Console.WriteLine(text);
        }
    }
}) { IsBackground = true }.Start();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        lock (stateLock)
        {
            switch (words.FirstOrDefault())
            {
                case "buttons":
                    buttonsLo = Convert.ToUInt32(words[1], 16);
                    buttonsHi = words.Length > 2 ? Convert.ToUInt32(words[2], 16) : 0;
                    break;
                case "dial":
                    dial = int.Parse(words[1]);
                    break;
                case "lever":
                    lever = int.Parse(words[1]);
                    break;
                default:
                    Console.WriteLine("buttons <hex> [<hex>] | dial <n> | lever <n>");
                    break;
            }
        }
    }
    catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is OverflowException)
    {
        Console.WriteLine("buttons <hex> [<hex>] | dial <n> | lever <n>");
    }
}
return 0;
