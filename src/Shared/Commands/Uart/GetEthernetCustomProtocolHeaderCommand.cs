/*
 * Reads back one Ethernet output's custom-protocol header text. header stays null, and Text keeps
 * its query wording, until a matching answer arrives.
 */
using System;

namespace SELROVIA.Shared.Commands.Uart
{
    public class GetEthernetCustomProtocolHeaderCommand : GetEthernetCommand
    {
        private string header;

        public GetEthernetCustomProtocolHeaderCommand(int index) : base(index)
        {
        }

        public override string Serialize() => $"$echget,{index}\r\n";

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;

            if (!value.StartsWith("$echans,")) return false;

            var values = value.Split(',');

            if (values.Length != 3) return false;

            if (!int.TryParse(values[1], out var _index)) return false;

            if (_index != index) return false;

            // The header is taken as is. A header containing a comma splits into extra fields and
            // fails the count check, while an empty third field stores "" and still counts as an
            // answer.
            header = values[2];

            return true;
        }

        public override string Text => header != null ? $"Ethernet {index} Custom Protocol Header = '{header}'" : $"Get Ethernet {index} Custom Protocol Header";

        public string Header => header;
    }
}
