/*
 * Asks one Modbus TCP output for its handshake process timeout, using "$ehtget,<index>". The
 * command stores the integer from an "$ehtans,<index>,<n>" answer whose index matches.
 */
using System;
using System.Globalization;

namespace SELROVIA.Shared.Commands.Modbus
{
    public class GetModbusTcpHandshakeTimeoutCommand : GetEthernetCommand
    {

        private int? timeout = null;

        #region Public constructors

        public GetModbusTcpHandshakeTimeoutCommand(int index) : base(index)
        {
        }

        #endregion public constructors

        #region Public methods

        public override string Serialize()
        {
            return string.Format("$ehtget,{0}\r\n", index);
        }

        public override bool Deserialize(string value)
        {
            if(string.IsNullOrEmpty(value))
                return false;
            if (!value.StartsWith("$ehtans,"))
                return false;
            string[] parts = value.Split(',');
            // The answer is the echoed index followed by the timeout, so "$ehtans,2,30" splits
            // into three chunks.
            if (parts.Length != 3)
                return false;
            int tindex;
            if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out tindex))
                return false;
            // An answer for a different output index is rejected before the stored timeout is
            // touched.
            if (tindex != index)
                return false;
            int r;
            if (!int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out r))
                return false;
            // Any integer is stored as given, with no range check. "$ehtans,2,30" stores 30, which
            // Text shows as "30s".
            this.timeout = r;
            
            return true;
        }

        #endregion Public Methods

        #region Public properties

        public override string Text =>
            timeout.HasValue == true
                ? string.Format("Modbus {0} TCP handshake process timeout = {1}s", Index, timeout.GetValueOrDefault())
                : string.Format("Get Modbus {0} TCP handshake process timeout", Index);
        /// <summary>
        /// Reads 0 until an answer has been taken.
        /// </summary>
        public int Timeout => timeout.GetValueOrDefault();

        #endregion Public properties

    }
}
