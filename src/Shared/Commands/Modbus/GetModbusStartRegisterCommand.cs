/*
 * Queries the starting Modbus register for one indexed channel. Serialize sends "$eraget" with the
 * index; Deserialize needs an "$eraans" reply of three fields whose index matches before it stores
 * the register read by Text and Register.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Modbus
{
    public class GetModbusStartRegisterCommand : GetEthernetCommand
    {

        /// <summary>
        /// Null until a reply parses; Text uses this to choose between the answer and the request
        /// wording.
        /// </summary>
        private int? register = null;


        #region Public constructors

        public GetModbusStartRegisterCommand(int index) : base(index)
        {
        }

        #endregion public constructors

        #region Public methods

        public override string Serialize()
        {
            return string.Format("$eraget,{0}\r\n", index);
        }

        public override bool Deserialize(string value)
        {
            if(string.IsNullOrEmpty(value))
                return false;
            if (!value.StartsWith("$eraans,"))
                return false;
            string[] parts = value.Split(',');
            if (parts.Length != 3)
                return false;
            int tindex;
            if (!int.TryParse(parts[1], out tindex))
                return false;
            // For example, a command for index 1 rejects "$eraans,2,100".
            if (tindex != index)
                return false;
            int r;
            if (!int.TryParse(parts[2], out r))
                return false;
            // Kept as received; for "$eraans,1,100", Register becomes 100.
            this.register = r;

            return true;
        }

        #endregion Public Methods

        #region Public properties

        public override string Text =>
            register.HasValue == true
                ? string.Format("Modbus {0} Starting Register = {1}", Index, register.GetValueOrDefault())
                : string.Format("Get Modbus {0} Starting Register", Index);
        /// <summary>
        /// 0 before any reply.
        /// </summary>
        public int Register => register.GetValueOrDefault();

        #endregion Public properties

    }
}
