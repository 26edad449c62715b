/*
 * Queries how many custom-protocol variables one Ethernet output carries and parses the reply.
 * Deserialize checks the prefix, the field count and the index before storing the count. Until a
 * matching answer arrives, variables stays null, Text keeps its query wording and Variables reads
 * 0.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Ethernet
{
    /// <summary>
    /// Get custom protocol settings for ethernet output
    /// </summary>
    public class GetEthernetCustomProtocolSettingCommand : GetEthernetCommand
    {
        private int? variables;

        public GetEthernetCustomProtocolSettingCommand(int index) : base(index)
        {
        }

        public override string Serialize() => $"$ecsget,{index}\r\n";

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;

            if (!value.StartsWith("$ecsans,")) return false;

            var values = value.Split(',');

            if (values.Length != 3) return false;

            if (!int.TryParse(values[1], out var _index)) return false;

            if (_index != index) return false;

            // For example, "$ecsans,1,8" with index 1 splits into three fields and stores 8; a
            // non-numeric count rejects the line and keeps any earlier value.
            if (!int.TryParse(values[2], out var _variables)) return false;

            variables = _variables;

            return true;
        }

        public override string Text
        {
            get
            {
                if (variables != null) return $"Ethernet {Index} Custom Protocol Variables = {variables.GetValueOrDefault()}";

                return $"Get Ethernet {Index} Custom Protocol Variables";
            }
        }

        public int Variables => variables.GetValueOrDefault();
    }
}
