using System;

namespace SELROVIA.Shared.Commands.Modbus
{ 
    public class SetARPPeriodCommand : SetEthernetCommand
    {
        #region Private members
        private readonly int period;
        #endregion Private members

        #region Public constructors

        /// <summary>Initializes a new instance of the <see cref="SetARPPeriodCommand"/> class.</summary>
        /// <param name="index">Index for the command.</param>
        /// <param name="period">ARP Period in seconds</param>
        public SetARPPeriodCommand(int index, int period)
            : base(index)
        {
            this.period = period;
        }

        #endregion Public constructors
        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public override string Serialize()
        {
            return string.Format("$eapset,{0},{1}\r\n", index, period*1000);
        }

        #region Public properties
        public override string Text =>
            string.Format("Set Modbus {0} ARP period = {1}s", index, period);
        #endregion //Public properties
    }
}
