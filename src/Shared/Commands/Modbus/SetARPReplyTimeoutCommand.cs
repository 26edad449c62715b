using System;

namespace SELROVIA.Shared.Commands.Modbus
{ 
    public class SetARPReplyTimeoutCommand : SetEthernetCommand
    {
        #region Private members
        private readonly int timeout;
        #endregion Private members

        #region Public constructors

        /// <summary>Initializes a new instance of the <see cref="SetARPReplyTimeoutCommand"/> class.</summary>
        /// <param name="index">Index for the command.</param>
        /// <param name="timeout">ARP Reply timeout in ms.</param>
        public SetARPReplyTimeoutCommand(int index, int timeout)
            : base(index)
        {
            this.timeout = timeout;
        }

        #endregion Public constructors
        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public override string Serialize()
        {
            return string.Format("$eatset,{0},{1}\r\n", index, timeout);
        }

        #region Public properties
        public override string Text =>
            string.Format("Set Modbus {0} ARP reply timeout = {1}ms", index, timeout);
        #endregion //Public properties
    }
}
