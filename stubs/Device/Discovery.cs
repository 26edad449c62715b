// Stands in for the sensor (a hardware device): its answer to the program's UDP search.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SELROVIA.Device
{
    /// <summary>
    /// Answers "$smcmru" on UDP port 8008 with "$smcmru,serial,hardware,firmware,build", sent back
    /// to the address and port the request came from; NetworkService lists the answer's sender as
    /// tcp://address:9500. The socket allows address reuse, so it can share the port with the
    /// program's own socket on the same machine.
    /// </summary>
    public static class Discovery
    {
        public static void Start(IPAddress address, DeviceState state)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try
            {
                socket.Bind(new IPEndPoint(address, Options.DiscoveryPort));
            }
            catch (SocketException e)
            {
                socket.Dispose();
                Console.WriteLine($"No discovery answers: UDP {address}:{Options.DiscoveryPort} cannot be bound ({e.Message})");
                return;
            }

            Console.WriteLine($"Answering discovery on udp://{address}:{Options.DiscoveryPort}");
            new Thread(() => Answer(socket, state)) { IsBackground = true, Name = "Discovery" }.Start();
        }

        private static void Answer(Socket socket, DeviceState state)
        {
            var buffer = new byte[256];
            while (true)
            {
                EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    var count = socket.ReceiveFrom(buffer, ref sender);
                    var text = Encoding.ASCII.GetString(buffer, 0, count).TrimEnd('\r', '\n');
                    if (text != "$smcmru")
                    {
                        continue;
                    }

                    string answer;
                    lock (state.Sync)
                    {
                        answer = $"$smcmru,{state.Serial},{state.Hardware},{state.Firmware},{state.Build}\r\n";
                    }

                    socket.SendTo(Encoding.ASCII.GetBytes(answer), sender);
                    Console.WriteLine($"Discovery request from {sender} answered");
                }
                catch (SocketException e)
                {
                    // A failed answer, or on Windows an ICMP "port unreachable" for an earlier
                    // one surfacing at the next receive, leaves the socket usable.
                    Console.WriteLine($"Discovery: {e.Message}");
                }
            }
        }
    }
}
