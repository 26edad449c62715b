/*
 * Builds the CRLF-terminated ASCII request lines for the unit's serial port number and port
 * switch, and parses the matching "$spnans," and "$pswans," replies. A get command starts
 * unanswered, so Text shows its request label until Deserialize accepts a reply with exactly one
 * comma-separated integer field. After that, Text shows the answer. A rejected reply returns false
 * before any field is written, so an earlier answer stays in place. The set command sends the
 * switch as its integer value.
 */
using System.Globalization;

namespace SELROVIA.Shared.Commands
{
    /// <summary>Asks which UART port of the unit this link comes through; the answer becomes <see cref="GetCommand.Index"/>.</summary>
    public class GetSerialPortNumberCommand : GetCommand
    {
        public GetSerialPortNumberCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$spnget\r\n";
        }

        /// <summary>
        /// Stays null until a reply is accepted, so Text can tell a request that was only sent from
        /// one that was answered.
        /// </summary>
        private bool? answered = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$spnans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            // NumberStyles.Integer allows leading and trailing white space, so a CR LF left on the
            // field still parses.
            if (!int.TryParse(chunks[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var ival))
                return false;

            index = ival;
            answered = true;

            return true;
        }
        public override string Text
        {
            get
            {
                if (answered.HasValue)
                    return string.Format("Serial Port Number = {0}", index);
                else
                    return "Get Serial Port Number";
            }
        }
    }
    public class GetPortSwitchCommand : GetCommand
    {
        public GetPortSwitchCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$pswget\r\n";
        }

        private PortType? type = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$pswans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            if (!int.TryParse(chunks[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var ival))
                return false;

            // Example: "$pswans,1" splits into two chunks and stores (PortType)1. The cast accepts
            // any integer, whether or not it is a defined member.
            type = (PortType)ival;

            return true;
        }
        public override string Text
        {
            get
            {
                if (type.HasValue)
                    return string.Format("Port Switch = {0}", type.Value);
                else
                    return "Get Port Switch";
            }
        }

        public PortType Type
        {
            get
            {
                // Before an answer this gives PortType's zero value.
                return type.GetValueOrDefault();
            }
        }
    }
    public class SetPortSwitchCommand : SetCommand
    {
        private readonly PortType type;

        public SetPortSwitchCommand(PortType type) : base()
        {
            this.type = type;
        }

        public override string Serialize()
        {
            return string.Format("$pswset,{0}\r\n", (int)type);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Port Switch = {0}", type);
            }
        }
    }
}
