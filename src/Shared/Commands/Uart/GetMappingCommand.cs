/*
 * Asks which measurement point a serial port is mapped to and parses the integer answer.
 * Deserialize checks the prefix, the three-field count and the port. MeasurementPoint reads 0 and
 * Text keeps its query wording until an answer is stored.
 */
using SELROVIA.Input;
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Uart
{
    public class GetMappingCommand : GetUartCommand
    {
        private int? mp;

        public GetMappingCommand(int port) : base(port)
        {
        }

        public override string Serialize() => $"$ch2mpg,{port}\r\n";

        public override bool Deserialize(string value)
        {

            if (string.IsNullOrEmpty(value)) return false;

            if (!value.StartsWith("$ch2mpa,")) return false;

            var values = value.Split(',');

            if (values.Length != 3) return false;

            if (!int.TryParse(values[1], out var _port)) return false;

            if (_port != port) return false;

            // For port 2, "$ch2mpa,2,4" stores 4, while "$ch2mpa,3,4" is rejected as an answer for
            // another port.
            if (!int.TryParse(values[2], out var _mp)) return false;

            mp = _mp;

            return true;
        }

        public override string Text => mp != null? $"COM{Port} Mapping = {mp}" : $"Get COM{Port} Mapping";


        public int MeasurementPoint => mp.GetValueOrDefault();
    }
}
