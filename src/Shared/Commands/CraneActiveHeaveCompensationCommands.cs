/*
 * Builds and reads the text lines for the crane active heave compensation switch. The get command
 * sends "$ahcget" and stores a "$ahcans,<n>" answer in a nullable flag. The set command sends
 * "$ahcset" with 1 or 0.
 */
using System.Globalization;

namespace SELROVIA.Shared.Commands
{
    public class GetCraneActiveHeaveCompensationCommand : GetCommand
    {
        public GetCraneActiveHeaveCompensationCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$ahcget\r\n";
        }

        /// <summary>
        /// Stays null until a matching answer is taken, and Text uses that to switch from the
        /// request wording to the answer.
        /// </summary>
        private bool? enabled = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$ahcans,"))
                return false;

            var chunks = value.Split(',');
            // Exactly one field may follow the prefix. "$ahcans,1" splits into two chunks, while
            // "$ahcans,1,0" gives three and is rejected.
            if (chunks.Length != 2)
                return false;

            // Only the integer 1 reads as enabled, so "$ahcans,2" stores false. A non-integer
            // field such as "$ahcans,on" is rejected and leaves any earlier answer in place.
            if (!int.TryParse(chunks[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var ival))
                return false;

            enabled = ival == 1;

            return true;
        }
        public override string Text
        {
            get
            {
                if (enabled.HasValue)
                    return string.Format("Crane Active Heave Compensation = {0}", enabled.Value);
                else
                    return "Get Crane Active Heave Compensation";
            }
        }

        public bool Value
        {
            get
            {
                // Reads false until an answer has been taken.
                return enabled.GetValueOrDefault();
            }
        }
    }
    public class SetCraneActiveHeaveCompensationCommand : SetCommand
    {
        private readonly bool enabled;

        public SetCraneActiveHeaveCompensationCommand(bool enabled) : base()
        {
            this.enabled = enabled;
        }

        public override string Serialize()
        {
            return string.Format("$ahcset,{0}\r\n", enabled ? "1" : "0");
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Crane Active Heave Compensation = {0}", enabled);
            }
        }
    }
}
