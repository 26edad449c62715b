/*
 * Reads back a serial port's custom-protocol header text. Deserialize stores it only after the
 * prefix, the three-field count and the port match, and Text then quotes it.
 */
using System;

namespace SELROVIA.Shared.Commands.Uart
{
    public class GetUartCustomProtocolHeaderCommand : GetUartCommand
    {
        private string header;

        public GetUartCustomProtocolHeaderCommand(int port) : base(port)
        {
        }

        public override string Serialize() => $"$cphget,{port}\r\n";

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;

            if (!value.StartsWith("$cphans,")) return false;

            var values = value.Split(',');

            if (values.Length != 3) return false;

            if (!int.TryParse(values[1], out var _port)) return false;

            if (_port != port) return false;

            // A header containing a comma splits into more than three fields and is rejected. An
            // empty third field stores "", which Text still treats as an answer.
            header = values[2];

            return true;
        }

        public override string Text => header != null ? $"COM{Port} Custom Protocol Header = '{header}'" : $"Get COM{Port} Custom Protocol Header";

        public string Header => header;
    }
}
