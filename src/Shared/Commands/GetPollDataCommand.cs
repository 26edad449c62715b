/*
 * Sends "$pldget,<mp>" for one measurement point and accepts only a "$pldans,<mp>" line that
 * echoes the same point number, which marks the poll as acknowledged.
 */
using System.Globalization;

namespace SELROVIA.Shared.Commands
{
    /// <summary>Asks the unit to keep sending live "$MP" frames of a measurement point. The unit acknowledges each poll with a text line.</summary>
    public class GetPollDataCommand : GetCommand
    {
        private readonly int mp;
        /// <summary>
        /// Null means no acknowledgement yet. A matching answer sets it to true, and nothing here
        /// resets it.
        /// </summary>
        private bool? acknowledged = null;

        #region Public constructors

        public GetPollDataCommand(int mp) : base()
        {
            this.mp = mp;
        }

        #endregion Public constructors

        #region Public methods

        public override string Serialize()
        {
            return string.Format("$pldget,{0}\r\n", mp);
        }

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            if (!value.StartsWith("$pldans,"))
                return false;
            string[] parts = value.Split(',');
            // The answer carries only the echoed point number, so "$pldans,3" splits into two
            // chunks.
            if (parts.Length != 2)
                return false;
            int tmp;
            if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out tmp))
                return false;
            // An acknowledgement for another point, such as "$pldans,2" for a poll of MP1, is
            // rejected and leaves this command unacknowledged.
            if (tmp != mp)
                return false;
            this.acknowledged = true;

            return true;
        }

        #endregion Public methods

        #region Public properties

        public override string Text =>
            acknowledged.HasValue == true
                ? string.Format("Poll Data MP{0} Acknowledged", mp)
                : string.Format("Get Poll Data MP{0}", mp);

        #endregion Public properties
    }
}
