using System;

namespace SELROVIA.Shared.Commands.Modbus
{ 
    public class SetModbusStartRegisterCommand : SetEthernetCommand
    {
        #region Private members
        private readonly int register;
        #endregion Private members

        #region Public constructors

        /// <summary>Initializes a new instance of the <see cref="SetModbusStartRegisterCommand"/> class.</summary>
        /// <param name="index">Index for the command.</param>
        /// <param name="register">Starting Register to set</param>
        public SetModbusStartRegisterCommand(int index, int register)
            : base(index)
        {
            this.register = register;
        }

        #endregion Public constructors
        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public override string Serialize()
        {
            return string.Format("$eraset,{0},{1}\r\n", index, register);
        }

        #region Public properties
        public override string Text =>
            string.Format("Set Modbus {0} Starting Register Address = {1}", index, register);
        #endregion //Public properties
    }
}
