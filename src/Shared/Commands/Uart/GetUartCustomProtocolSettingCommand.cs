/*
 * Queries how many variables a serial port's custom protocol outputs and parses the count from the
 * answer. The count is stored only after the prefix, the field count, the port and the number all
 * check out, so variables stays null on any rejected line.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Uart
{
    /// <summary>
    /// Get custom protocol settings for uart port
    /// </summary>
    public class GetUartCustomProtocolSettingCommand : GetUartCommand
    {
        private int? variables;

        public GetUartCustomProtocolSettingCommand(int port) : base(port)
        {
        }

        public override string Serialize() => $"$cpsget,{port}\r\n";

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;

            if (!value.StartsWith("$cpsans,")) return false;

            var values = value.Split(',');

            if (values.Length != 3) return false;

            if (!int.TryParse(values[1], out var _port)) return false;

            if (_port != port) return false;

            // For example, for port 1, "$cpsans,1,6" stores 6, and Variables then reads 6 instead
            // of 0.
            if (!int.TryParse(values[2], out var _variables)) return false;

            variables = _variables;

            return true;
        }

        public override string Text
        {
            get
            {
                if (variables != null) return $"COM{Port} Custom Protocol Variables = {variables}";

                return $"Get COM{Port} Custom Protocol Variables";
            }
        }

        public int Variables => variables.GetValueOrDefault();
    }
}
