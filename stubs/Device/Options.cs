// Stands in for the sensor (a hardware device): the command line that chooses where the stand-in listens and which unit it plays.
using System;
using System.Globalization;
using System.Net;

namespace SELROVIA.Device
{
    /// <summary>
    /// Command line options, each "--name value". Defaults: this machine only (127.0.0.1), the
    /// program's TCP port, no password, and the identity of a new unit whose build is recent
    /// enough for the program to load time aiding, custom units and analog outputs.
    /// </summary>
    public sealed class Options
    {
        /// <summary>TCP port the program connects to (NetworkService.BuiltinPort in mrucfg).</summary>
        public const int BuiltinPort = 9500;

        /// <summary>UDP port the program broadcasts "$smcmru" to.</summary>
        public const int DiscoveryPort = 8008;

        public IPAddress Address { get; private set; } = IPAddress.Loopback;

        public int Port { get; private set; } = BuiltinPort;

        public string Serial { get; private set; } = "24017";

        public string Hardware { get; private set; } = "3.2";

        public string Firmware { get; private set; } = "2.7.1";

        public Version Build { get; private set; } = new Version(0, 1, 2, 0);

        public string Model { get; private set; } = "SELROVIA-012";

        /// <summary>Empty for an unprotected unit.</summary>
        public string Password { get; private set; } = "";

        public const string Usage =
            "Usage: dotnet run --project stubs/Device -- [options]\n" +
            "  --address IP      address to listen on, TCP and UDP (default 127.0.0.1)\n" +
            "  --port N          TCP port (default 9500); discovery is always UDP 8008\n" +
            "  --serial TEXT     serial number (default 24017)\n" +
            "  --hardware TEXT   hardware version (default 3.2)\n" +
            "  --firmware TEXT   firmware version (default 2.7.1)\n" +
            "  --build A.B.C.D   build version (default 0.1.2.0)\n" +
            "  --model TEXT      model (default SELROVIA-012)\n" +
            "  --password TEXT   lock the unit with this password (default none)";

        /// <summary>Returns null, after printing why, when the line cannot be used.</summary>
        public static Options Parse(string[] args)
        {
            var options = new Options();
            for (var i = 0; i < args.Length; i += 2)
            {
                if (i + 1 >= args.Length)
                {
                    Console.Error.WriteLine("Missing value for " + args[i]);
                    return null;
                }

                var value = args[i + 1];
                var ok = true;
                switch (args[i])
                {
                    case "--address":
                        ok = IPAddress.TryParse(value, out var address);
                        options.Address = address;
                        break;
                    case "--port":
                        ok = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var port) && port > 0 && port < 65536;
                        options.Port = port;
                        break;
                    case "--serial":
                        options.Serial = value;
                        break;
                    case "--hardware":
                        options.Hardware = value;
                        break;
                    case "--firmware":
                        options.Firmware = value;
                        break;
                    case "--build":
                        ok = Version.TryParse(value, out var build);
                        options.Build = build;
                        break;
                    case "--model":
                        options.Model = value;
                        break;
                    case "--password":
                        options.Password = value;
                        break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i]);
                        return null;
                }

                // Fields of the protocol are comma separated, so no text value may hold one.
                if (!ok || value.Contains(',') || value.Length == 0 && args[i] != "--password")
                {
                    Console.Error.WriteLine("Bad value for " + args[i] + ": " + value);
                    return null;
                }
            }

            return options;
        }
    }
}
