using System;

namespace SELROVIA.Shared.Commands.Modbus
{ 
    public class SetModbusFunctionCommand : SetEthernetCommand
    {
        #region Private members
        private readonly int func;
        #endregion Private members

        #region Public constructors

        /// <summary>Initializes a new instance of the <see cref="SetModbusFunctionCommand"/> class.</summary>
        /// <param name="index">Index for the command.</param>
        /// <param name="func">Function to set</param>
        public SetModbusFunctionCommand(int index, int func)
            : base(index)
        {
            this.func = func;
        }

        #endregion Public constructors
        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public override string Serialize()
        {
            return string.Format("$efcset,{0},{1}\r\n", index, func);
        }

        #region Public properties
        public override string Text =>
            string.Format("Set Modbus {0} Function Code = {1}", index, func);
        #endregion //Public properties
    }
}
