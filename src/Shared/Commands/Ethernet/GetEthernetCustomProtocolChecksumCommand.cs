/*
 * Asks the device whether the custom-protocol checksum is on for one Ethernet output and reads the
 * answer back. Serialize builds the query for the index given to the constructor. Deserialize
 * accepts only an answer for that index and fills the nullable flag, which Text and Enabled then
 * report.
 */
using SELROVIA.Input;
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Ethernet
{
    public class GetEthernetCustomProtocolChecksumCommand : GetEthernetCommand
    {
        private bool ? enabled;

        public GetEthernetCustomProtocolChecksumCommand(int index) : base(index) { }

        public override string Serialize() => $"$eccget,{index}\r\n";

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;

            if (!value.StartsWith("$eccans,")) return false;

            var values = value.Split(',');

            if (values.Length != 3) return false;

            if (!int.TryParse(values[1], out var _index)) return false;

            if (_index != index) return false;

            // Only the exact text "1" means on; "0", "" or any other third field stores false
            // rather than rejecting the line.
            enabled = values[2] == "1";

            return true;
        }

        /// <summary>
        /// A unique text description of the command
        /// </summary>
        public override string Text => enabled != null? $"Ethernet {Index} Custom Protocol Checksum = {enabled.GetValueOrDefault()}" : $"Get Ethernet {Index} Custom Protocol Checksum";

        public bool Enabled => enabled.GetValueOrDefault();
    }
}
