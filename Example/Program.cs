// The caller's part: create a driver, give it the panel's address, start it and handle its
// events. Runs until standard input ends, then disposes the driver.
//   dotnet run --project Example -- <rc10|rc100|ralmetro|welvonor> [panel address] [panel port]
// For welvonor every input line is one 14-byte frame in hex, handed to VirtualDataPresent.
using System.Net;
using Lib.Remote;
using Lib.Remote.Serial;
using Lib.Remote.Udp;
// Lib.Remote declares these names too; the drivers take the Lib.Remote.Udp ones.
using SpeedEnum = Lib.Remote.Udp.SpeedEnum;
using RalmetroColorEnum = Lib.Remote.Udp.RalmetroColorEnum;
using RalmetroBlinkEnum = Lib.Remote.Udp.RalmetroBlinkEnum;

// With no argument, kind is empty and the switch falls through to the usage message.
string kind = args.Length > 0 ? args[0] : "";
// The address defaults to loopback and the port to 12000. IPAddress.Parse and int.Parse throw on
// bad text, and nothing here catches that.
IPAddress address = IPAddress.Parse(args.Length > 1 ? args[1] : "127.0.0.1");
int port = args.Length > 2 ? int.Parse(args[2]) : 12000;
IDisposable driver;
// This stays null unless kind is welvonor, and the input loop below takes that null to mean input
// lines are read and discarded.
WelvoNorRemote welvoNor = null;

switch (kind)
{
    case "rc10":
    case "rc100":
        RemoteBase remote = RemoteFactory.CreateRemote(kind == "rc10" ? RemoteType.RC10 : RemoteType.RC100);
        // Parameters are set before StartWork, as Drivers.Start in the tests also does.
        remote.UpdateParameters(40, 100, 100, SpeedEnum.Speed_100_100, address, port, 5);
        // The pressed button's LED turns green on ButtonDown and goes off again on ButtonUp, so
        // the panel shows which buttons are held.
        remote.ButtonDown = button =>
        {
            Console.WriteLine("ButtonDown " + button);
            remote.ActivateLed(button, RalmetroColorEnum.Green, RalmetroBlinkEnum.No);
        };
        remote.ButtonUp = button =>
        {
            Console.WriteLine("ButtonUp " + button);
            remote.DeActivateLed(button);
        };
        remote.StartWork();
        driver = remote;
        break;
    case "ralmetro":
        UdpRalmetroRemote ralmetro = new UdpRalmetroRemote();
        ralmetro.UpdateParameters(true, 100, 100, SpeedEnum.Speed_100_100, address, port);
        ralmetro.ConnectedChanged = connected => Console.WriteLine("ConnectedChanged " + connected);
        ralmetro.ButtonDown = button =>
        {
            Console.WriteLine("ButtonDown " + button);
            ralmetro.ActivateLed(button, RalmetroColorEnum.Green, RalmetroBlinkEnum.No);
        };
        ralmetro.ButtonUp = button =>
        {
            Console.WriteLine("ButtonUp " + button);
            ralmetro.DeActivateLed(button);
        };
        // Unlike the factory drivers, this one is also given the address and port when it is
        // started.
        ralmetro.StartWork(address, port);
        driver = ralmetro;
        break;
    case "welvonor":
        welvoNor = new WelvoNorRemote(true);
        // Each command is printed as hex, taking the first size bytes of data, in place of a
        // serial write.
        welvoNor.VirtualWriteData = (data, size) => Console.WriteLine("Command " + Convert.ToHexString(data, 0, size));
        welvoNor.ButtonDown = button =>
        {
            Console.WriteLine("ButtonDown " + button);
            welvoNor.ActivateLed(button, ColorEnum.Green, BlinkEnum.No);
        };
        welvoNor.Init(new SerialSettings { PortNb = 0, BaudRate = 38400, DataBits = 8 });
        welvoNor.VirtualSetIsConnected(true);
        driver = welvoNor;
        break;
    default:
        Console.WriteLine("usage: Example <rc10|rc100|ralmetro|welvonor> [panel address] [panel port]");
        // Exit code 1 for an unknown kind. No driver was created, so there is nothing to dispose.
        return 1;
}

string line;
// ReadLine returns null at end of input, which ends the loop and leads on to Dispose.
while ((line = Console.ReadLine()) != null)
{
    if (welvoNor != null && line.Trim().Length > 0)
    {
        try
        {
            // Spaces are removed first, so "0A 1B" gives the bytes 0x0A and 0x1B. Odd-length or
            // non-hex text throws the FormatException caught below.
            byte[] frame = Convert.FromHexString(line.Replace(" ", ""));
            welvoNor.VirtualDataPresent(frame, (uint)frame.Length);
        }
        catch (FormatException)
        {
            Console.WriteLine("not a hex frame: " + line);
        }
    }
}

driver.Dispose();
return 0;
