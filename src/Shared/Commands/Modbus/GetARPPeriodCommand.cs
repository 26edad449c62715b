/*
 * Requests the ARP period for one indexed channel and parses the answer. The index is passed to
 * the base constructor; it is sent in "$eapget" and checked against the index echoed in the reply.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Modbus
{
    public class GetARPPeriodCommand : GetEthernetCommand
    {

        private int? period = null;

        #region Public constructors

        public GetARPPeriodCommand(int index) : base(index)
        {
        }

        #endregion public constructors

        #region Public methods

        public override string Serialize()
        {
            return string.Format("$eapget,{0}\r\n", index);
        }

        public override bool Deserialize(string value)
        {
            if(string.IsNullOrEmpty(value))
                return false;
            if (!value.StartsWith("$eapans,"))
                return false;
            string[] parts = value.Split(',');
            if (parts.Length != 3)
                return false;
            int tindex;
            if (!int.TryParse(parts[1], out tindex))
                return false;
            // A reply for another index returns false and keeps any earlier period.
            if (tindex != index)
                return false;
            int p;
            if (!int.TryParse(parts[2], out p))
                return false;
            // Divides the received value by 1000 to get the seconds shown in Text; integer
            // division drops the remainder, so 2500 gives 2 and 999 gives 0.
            this.period = p / 1000;

            return true;
        }

        #endregion Public Methods

        #region Public properties

        public override string Text =>
            period.HasValue == true
                ? string.Format("Modbus {0} ARP period = {1}s", Index, period.GetValueOrDefault())
                : string.Format("Get Modbus {0} ARP period", Index);
        /// <summary>
        /// Whole seconds, or 0 before a reply parses.
        /// </summary>
        public int Period => period.GetValueOrDefault();

        #endregion Public properties

    }
}
