namespace SELROVIA.Shared
{
    /// <summary>Values the program shows or scans with.</summary>
    public static class UI
    {
        /// <summary>Baud rates a serial scan tries, most common first.</summary>
        public static readonly int[] ScanRates = { 115200, 9600, 38400, 57600, 19200, 4800 };

        /// <summary>Read and write timeout in ms for each of <see cref="ScanRates"/>.</summary>
        public static readonly int[] ScanTimeouts = { 100, 250, 150, 100, 200, 400 };

        /// <summary>Minimum time in ms to listen at each of <see cref="ScanRates"/>.</summary>
        public static readonly int[] ScanWait = { 500, 1000, 600, 500, 800, 1500 };

        /// <summary>Gives the display name of a protocol.</summary>
        public static string GetProtocolName(Protocol protocol)
        {
            switch (protocol)
            {
                case Protocol.Disabled: return "Disabled";
                case Protocol.Standard: return "Standard";
                case Protocol.Nmea: return "NMEA";
                case Protocol.Tss1: return "TSS1";
                case Protocol.Binary: return "Binary";
                case Protocol.Custom: return "Custom";
                default: return protocol.ToString();
            }
        }
    }
}
