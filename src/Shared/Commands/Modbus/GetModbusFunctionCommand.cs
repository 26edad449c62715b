/*
 * Requests the Modbus function code configured for one indexed channel and parses the "$efcans"
 * reply. The index given to the base constructor is sent in the request and must be echoed back
 * before the code is stored for Text and Func.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Modbus
{
    public class GetModbusFunctionCommand : GetEthernetCommand
    {

        private int? func = null;

        #region Public constructors

        public GetModbusFunctionCommand(int index) : base(index)
        {
        }

        #endregion public constructors

        #region Public methods

        public override string Serialize()
        {
            return string.Format("$efcget,{0}\r\n", index);
        }

        public override bool Deserialize(string value)
        {
            if(string.IsNullOrEmpty(value))
                return false;
            if (!value.StartsWith("$efcans,"))
                return false;
            string[] parts = value.Split(',');
            // Exactly three comma-separated fields are allowed.
            if (parts.Length != 3)
                return false;
            int tindex;
            if (!int.TryParse(parts[1], out tindex))
                return false;
            // A mismatched index rejects the reply and leaves any earlier value in place.
            if (tindex != index)
                return false;
            int p;
            if (!int.TryParse(parts[2], out p))
                return false;
            // The number is stored as received, with no range check.
            this.func = p;
            
            return true;
        }

        #endregion Public Methods

        #region Public properties

        public override string Text =>
            func.HasValue == true
                ? string.Format("Modbus {0} Function = {1}", Index, func.GetValueOrDefault())
                : string.Format("Get Modbus {0} Function", Index);
        /// <summary>
        /// 0 before any reply has parsed.
        /// </summary>
        public int Func => func.GetValueOrDefault();

        #endregion Public properties

    }
}
