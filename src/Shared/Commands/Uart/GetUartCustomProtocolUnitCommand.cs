/*
 * Queries the custom-protocol unit flag of a serial port and turns the answer's integer into a
 * bool. The flag held is also written into each later query.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Uart
{
    public class GetUartCustomProtocolUnitCommand : GetUartCommand
    {
        private bool? unit;

        public GetUartCustomProtocolUnitCommand(int port) : base(port)
        {
        }

        /// <summary>
        /// The third field is "1" only once an answer of 1 has been stored, so a fresh command for
        /// port 1 sends "$cpuget,1,0".
        /// </summary>
        public override string Serialize() => $"$cpuget,{port},{(unit ?? false ? "1" : "0")}\r\n";

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;

            if (!value.StartsWith("$cpuans,")) return false;

            var values = value.Split(',');

            if (values.Length != 3) return false;

            if (!int.TryParse(values[1], out var _port)) return false;

            if (_port != port) return false;

            if (!int.TryParse(values[2], out var _unit)) return false;

            // Only 1 maps to true; 0, 2 or any other integer stores false.
            unit = _unit == 1;

            return true;
        }

        public override string Text => unit != null ? $"COM{Port} Custom Protocol Unit = {unit}" : $"Get COM{Port} Custom Protocol Unit";


        public bool Unit => unit.GetValueOrDefault();
    }
}
