/*
 * Queries the ARP reply timeout of one indexed channel and stores the value from an "$eatans"
 * reply whose echoed index matches. Unlike the period query, this one keeps the number as
 * received, and Text labels it in ms.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Modbus
{
    public class GetARPReplyTimeoutCommand : GetEthernetCommand
    {

        private int? timeout = null;

        #region Public constructors

        public GetARPReplyTimeoutCommand(int index) : base(index)
        {
        }

        #endregion public constructors

        #region Public methods

        public override string Serialize()
        {
            return string.Format("$eatget,{0}\r\n", index);
        }

        public override bool Deserialize(string value)
        {
            if(string.IsNullOrEmpty(value))
                return false;
            if (!value.StartsWith("$eatans,"))
                return false;
            string[] parts = value.Split(',');
            // The fields are prefix, index and value, as in "$eatans,1,500".
            if (parts.Length != 3)
                return false;
            int tindex;
            if (!int.TryParse(parts[1], out tindex))
                return false;
            // Stops a reply meant for another index from being taken.
            if (tindex != index)
                return false;
            int p;
            if (!int.TryParse(parts[2], out p))
                return false;
            this.timeout = p;

            return true;
        }

        #endregion Public Methods

        #region Public properties

        public override string Text =>
            timeout.HasValue == true
                ? string.Format("Modbus {0} ARP reply timeout = {1}ms", Index, timeout.GetValueOrDefault())
                : string.Format("Get Modbus {0} ARP reply timeout", Index);
        /// <summary>
        /// Returns 0 until a reply parses; only Text can tell this apart from a real 0.
        /// </summary>
        public int Timeout => timeout.GetValueOrDefault();

        #endregion Public properties

    }
}
