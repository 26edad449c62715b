// Stands in for the sensor (a hardware device): starts the stand-in, so mrucfg can be run and tried without the hardware.
using System;
using System.Net.Sockets;

namespace SELROVIA.Device
{
    /// <summary>
    /// Parses the options and exits with 2 on a bad line, starts answering discovery on a
    /// background thread, then runs the TCP server, exiting with 1 when it raises a socket error.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = Options.Parse(args);
            if (options == null)
            {
                Console.Error.WriteLine(Options.Usage);
                return 2;
            }

            var state = new DeviceState(options);
            var responder = new Responder(state);

            Console.WriteLine($"Sensor stand-in: serial {options.Serial}, hardware {options.Hardware}, firmware {options.Firmware}, build {options.Build}, model {options.Model}" +
                (options.Password.Length > 0 ? ", password protected" : ""));

            Discovery.Start(options.Address, state);
            try
            {
                new Server(state, responder).Run(options.Address, options.Port);
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine($"Cannot listen on tcp://{options.Address}:{options.Port}: {e.Message}");
                return 1;
            }

            return 0;
        }
    }
}
