// Stands in for the sensor (a hardware device): what the unit remembers about the one client connected to it.
using System;
using System.Net.Sockets;

namespace SELROVIA.Device
{
    /// <summary>
    /// One TCP client. Replies and live frames are written from two threads, so every write goes
    /// through Write, under its own lock.
    /// </summary>
    public sealed class Session
    {
        private readonly NetworkStream stream;
        private readonly object writeSync = new object();

        public Session(NetworkStream stream, string localAddress, bool unlocked)
        {
            this.stream = stream;
            LocalAddress = localAddress;
            Unlocked = unlocked;
        }

        /// <summary>Address of this unit as the client reached it; the current IP under DHCP.</summary>
        public string LocalAddress { get; }

        /// <summary>False while the unit's password has not been given on this connection.</summary>
        public bool Unlocked { get; set; }

        /// <summary>Measurement point of the last live data poll, 0 before any.</summary>
        public int LivePoint { get; set; }

        /// <summary>Device clock reading of the last live data poll.</summary>
        public TimeSpan LastPoll { get; set; }

        public bool IsOpen { get; private set; } = true;

        /// <summary>Returns false, and marks the session closed, when the client has gone.</summary>
        public bool Write(byte[] data)
        {
            lock (writeSync)
            {
                if (!IsOpen)
                {
                    return false;
                }

                try
                {
                    stream.Write(data, 0, data.Length);
                    return true;
                }
                catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
                {
                    IsOpen = false;
                    return false;
                }
            }
        }

        public void Close()
        {
            lock (writeSync)
            {
                IsOpen = false;
            }
        }
    }
}
