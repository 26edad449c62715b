using System;

namespace SELROVIA.Shared.Commands.Modbus
{ 
    public class SetModbusTcpHandshakeTimeoutCommand : SetEthernetCommand
    {
        #region Private members
        private readonly int timeout;
        #endregion Private members

        #region Public constructors

        /// <summary>Initializes a new instance of the <see cref="SetModbusTcpHandshakeTimeoutCommand"/> class.</summary>
        /// <param name="index">Index for the command.</param>
        /// <param name="timeout">New TCP Handshake timeout.</param>
        public SetModbusTcpHandshakeTimeoutCommand(int index, int timeout)
            : base(index)
        {
            this.timeout = timeout;
        }

        #endregion Public constructors
        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public override string Serialize()
        {
            return string.Format("$ehtset,{0},{1}\r\n", index, timeout);
        }

        #region Public properties
        public override string Text =>
            string.Format("Set Modbus {0} TCP handshake process timeout = {1}s", index, timeout);
        #endregion //Public properties
    }
}
