// Stands in for the sensor (a hardware device): its TCP port, serving one client at a time and sending live frames while they are polled.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SELROVIA.Device
{
    /// <summary>
    /// Accepts clients one after another: the next is taken once the current one has gone. Each
    /// line received (up to LF, a CR before it dropped) is answered by the Responder; a reply goes
    /// out with CRLF. A second thread per client sends the live frames.
    /// </summary>
    public sealed class Server
    {
        /// <summary>Ten live frames a second.</summary>
        private static readonly TimeSpan FramePeriod = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Frames stop when no live data poll has come for this long; the program polls about once
        /// a second while its live values are shown.
        /// </summary>
        private static readonly TimeSpan PollHold = TimeSpan.FromSeconds(3);

        private readonly DeviceState state;
        private readonly Responder responder;

        public Server(DeviceState state, Responder responder)
        {
            this.state = state;
            this.responder = responder;
        }

        public void Run(IPAddress address, int port)
        {
            var listener = new TcpListener(address, port);
            listener.Start();
            Console.WriteLine($"Listening on tcp://{address}:{port}");

            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    Serve(client);
                }
            }
        }

        private void Serve(TcpClient client)
        {
            client.NoDelay = true;
            var local = ((IPEndPoint)client.Client.LocalEndPoint).Address.ToString();
            Session session;
            lock (state.Sync)
            {
                // A protected unit locks every new connection until the password is given.
                session = new Session(client.GetStream(), local, string.IsNullOrEmpty(state.Password));
            }

            Console.WriteLine($"Client {client.Client.RemoteEndPoint} connected{(session.Unlocked ? "" : ", locked")}");

            var live = new Thread(() => SendLive(session)) { IsBackground = true, Name = "Live frames" };
            live.Start();

            try
            {
                var reader = new StreamReader(client.GetStream(), Encoding.Latin1);
                string line;
                while (session.IsOpen && (line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    var reply = responder.Handle(session, line);
                    Console.WriteLine(reply == null ? $"<- {line}" : $"<- {line}   -> {reply}");
                    if (reply != null)
                    {
                        session.Write(Encoding.Latin1.GetBytes(reply + "\r\n"));
                    }
                }
            }
            catch (IOException)
            {
                // The client reset the connection: it is gone like one that closed it.
            }

            session.Close();
            live.Join();
            Console.WriteLine("Client disconnected");
        }

        /// <summary>
        /// Every FramePeriod, while the last poll is recent, sends the polled point's values at
        /// this moment of the simulated motion. A late tick sends one frame, not a burst.
        /// </summary>
        private void SendLive(Session session)
        {
            var next = state.Clock.Elapsed;
            while (session.IsOpen)
            {
                next += FramePeriod;
                var wait = next - state.Clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
                else
                {
                    next = state.Clock.Elapsed;
                }

                byte[] frame = null;
                lock (state.Sync)
                {
                    var mp = session.LivePoint;
                    if (session.Unlocked && mp > 0 && state.Clock.Elapsed - session.LastPoll < PollHold)
                    {
                        frame = Motion.Frame(mp, Motion.Values(state.Uptime, state.Point(mp)));
                    }
                }

                if (frame != null)
                {
                    session.Write(frame);
                }
            }
        }
    }
}
