using System;

namespace SELROVIA.Shared.Commands.Modbus
{ 
    public class SetModbusUnitCommand : SetEthernetCommand
    {
        #region Private members
        private readonly int unit;
        #endregion Private members

        #region Public constructors

        /// <summary>Initializes a new instance of the <see cref="SetModbusUnitCommand"/> class.</summary>
        /// <param name="index">Index for the command.</param>
        /// <param name="unit">Unit to set</param>
        public SetModbusUnitCommand(int index, int unit)
            : base(index)
        {
            this.unit = unit;
        }

        #endregion Public constructors
        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public override string Serialize()
        {
            return string.Format("$euiset,{0},{1}\r\n", index, unit);
        }

        #region Public properties
        public override string Text =>
            string.Format("Set Modbus {0} Unit = {1}", index, unit);
        #endregion //Public properties
    }
}
