/*
 * Requests the Modbus unit number of one indexed channel and parses the "$euians" answer. The
 * index is sent in the query and compared with the echoed index, so a reply for a different
 * channel returns false without changing the stored unit.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Modbus
{
    public class GetModbusUnitCommand : GetEthernetCommand
    {

        private int? unit = null;

        #region Public constructors

        public GetModbusUnitCommand(int index) : base(index)
        {
        }

        #endregion public constructors

        #region Public methods

        public override string Serialize()
        {
            return string.Format("$euiget,{0}\r\n", index);
        }

        public override bool Deserialize(string value)
        {
            if(string.IsNullOrEmpty(value))
                return false;
            if (!value.StartsWith("$euians,"))
                return false;
            string[] parts = value.Split(',');
            // The fields are prefix, index and unit, as in "$euians,1,5".
            if (parts.Length != 3)
                return false;
            int tindex;
            if (!int.TryParse(parts[1], out tindex))
                return false;
            if (tindex != index)
                return false;
            int r;
            if (!int.TryParse(parts[2], out r))
                return false;
            // Stored as received; a trailing \r\n is allowed by the integer parse.
            this.unit = r;
            
            return true;
        }

        #endregion Public Methods

        #region Public properties

        public override string Text =>
            unit.HasValue == true
                ? string.Format("Modbus {0} Unit = {1}", Index, unit.GetValueOrDefault())
                : string.Format("Get Modbus {0} Unit", Index);
        /// <summary>
        /// 0 until a reply has parsed.
        /// </summary>
        public int Unit => unit.GetValueOrDefault();

        #endregion Public properties

    }
}
