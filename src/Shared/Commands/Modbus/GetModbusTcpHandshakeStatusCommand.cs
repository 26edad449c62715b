/*
 * Asks one Modbus TCP output whether its handshake timeout is enabled, using "$eheget,<index>".
 * Only an "$eheans,<index>,<n>" answer for the same index is accepted, and the command stores
 * whether n is 1.
 */
using System;
using System.Globalization;

namespace SELROVIA.Shared.Commands.Modbus
{
    public class GetModbusTcpHandshakeStatusCommand : GetEthernetCommand
    {

        private bool? enabled = null;

        #region Public constructors

        public GetModbusTcpHandshakeStatusCommand(int index) : base(index)
        {
        }

        #endregion public constructors

        #region Public methods

        public override string Serialize()
        {
            return string.Format("$eheget,{0}\r\n", index);
        }

        public override bool Deserialize(string value)
        {
            if(string.IsNullOrEmpty(value))
                return false;
            if (!value.StartsWith("$eheans,"))
                return false;
            string[] parts = value.Split(',');
            // The answer echoes the index ahead of the value. For example, "$eheans,2,1" for index
            // 2 splits into three chunks and reads as enabled.
            if (parts.Length != 3)
                return false;
            int tindex;
            if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out tindex))
                return false;
            // A line carrying another output's index is rejected and leaves this command's state
            // unchanged.
            if (tindex != index)
                return false;
            int r;
            if (!int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out r))
                return false;
            // Only 1 means enabled. 0 or any other integer reads as disabled.
            this.enabled = r == 1;
            
            return true;
        }

        #endregion Public Methods

        #region Public properties

        public override string Text =>
            enabled.HasValue == true
                ? string.Format("Modbus {0} TCP handshake process timeout is enabled = {1}", Index, enabled.GetValueOrDefault())
                : string.Format("Get Modbus {0} TCP handshake process timeout status", Index);
        /// <summary>
        /// False until a matching answer has been taken. Text shows whether one has.
        /// </summary>
        public bool Enabled => enabled.GetValueOrDefault();

        #endregion Public properties

    }
}
