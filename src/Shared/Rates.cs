using System.IO.Ports;

namespace SELROVIA.Shared
{
    /// <summary>
    ///     Provides helpful composite stream rate calculations.
    /// </summary>
    public static class Rates
    {
        /// <summary>
        ///     Validates that the recipient baudrate is enough to take in the any message.
        /// </summary>
        /// <param name="sentence">
        ///     The length of the biggest message expected to receive.
        /// </param>
        /// <param name="baudrate">
        ///     The size of the recipient per second buffer.
        /// </param>
        /// <param name="outputrate">
        ///     The number of messages per second the recipient receives.
        /// </param>
        public static bool Match(string sentence, int baudrate, int outputrate)
        {
            return Match(sentence.Length, baudrate, outputrate);
        }

        /// <summary>
        ///     Validates that the recipient baudrate is enough to take in the any message.
        /// </summary>
        /// <param name="sentence">
        ///     The length of the biggest message expected to receive.
        /// </param>
        /// <param name="baudrate">
        ///     The size of the recipient per second buffer.
        /// </param>
        /// <param name="outputrate">
        ///     The number of messages per second the recipient receives.
        /// </param>
        public static bool Match(int sentence, int baudrate, int outputrate)
        {
            return Match(sentence, baudrate, outputrate, StopBits.None, Parity.None);
        }

        /// <summary>
        ///     Validates that the recipient baudrate is enough to take in the any message.
        /// </summary>
        /// <param name="sentence">
        ///     The length of the biggest message expected to receive.
        /// </param>
        /// <param name="baudrate">
        ///     The size of the recipient per second buffer.
        /// </param>
        /// <param name="outputrate">
        ///     The number of messages per second the recipient receives.
        /// </param>
        public static bool Match(int sentence, int baudrate, int outputrate, StopBits stops, Parity parity)
        {
            var bits = 10;
            if (stops == StopBits.Two)
                bits++;
            if (parity != Parity.None)
                bits++;
            double rate = baudrate / bits;
            double have = sentence * outputrate;
            return rate * 0.99 >= have;
        }
    }
}
