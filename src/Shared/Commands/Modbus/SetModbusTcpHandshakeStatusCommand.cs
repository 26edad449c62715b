using System;

namespace SELROVIA.Shared.Commands.Modbus
{ 
    public class SetModbusTcpHandshakeStatusCommand : SetEthernetCommand
    {
        #region Private members
        private readonly bool enabled;
        #endregion Private members

        #region Public constructors

        /// <summary>Initializes a new instance of the <see cref="SetModbusTcpHandshakeStatusCommand"/> class.</summary>
        /// <param name="index">Index for the command.</param>
        /// <param name="enabled">New activation state.</param>
        public SetModbusTcpHandshakeStatusCommand(int index, bool enabled)
            : base(index)
        {
            this.enabled = enabled;
        }

        #endregion Public constructors
        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public override string Serialize()
        {
            return string.Format("$eheset,{0},{1}\r\n", index, enabled ? "1" : "0");
        }

        #region Public properties
        public override string Text =>
            string.Format("Set Modbus {0} TCP handshake process timeout is enabled = {1}", index, enabled);
        #endregion //Public properties
    }
}
