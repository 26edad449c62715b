/*
 * Asks whether the custom-protocol checksum is on for a serial port and keeps the answer as a
 * nullable flag. Text and Enabled report it, and Enabled reads false until a matching answer is
 * parsed.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Uart
{
    public class GetUartCustomProtocolChecksumCommand : GetUartCommand
    {
        private bool ? enabled;

        public GetUartCustomProtocolChecksumCommand(int port) : base(port)
        {
        }

        public override string Serialize() => $"$cpcget,{port}\r\n";

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;

            if (!value.StartsWith("$cpcans,")) return false;

            var values = value.Split(',');

            if (values.Length != 3) return false;

            if (!int.TryParse(values[1], out var _port)) return false;

            if (_port != port) return false;

            // Only the exact text "1" stores true; any other third field stores false rather than
            // rejecting the line.
            enabled = values[2] == "1";

            return true;
        }

        public override string Text => enabled != null? $"COM{Port} Custom Protocol Checksum = {enabled}" : $"Get COM{Port} Custom Protocol Checksum";

        public bool Enabled => enabled.GetValueOrDefault();
    }
}
