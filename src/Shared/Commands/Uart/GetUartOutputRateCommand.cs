/*
 * Asks for a serial port's output rate and parses it as an integer. Rate reads 0 and Text keeps
 * its query wording until an answer for the same port is stored.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Uart
{
    public class GetUartOutputRateCommand : GetUartCommand
    {
        private int? rate;
        public GetUartOutputRateCommand(int port) : base(port)
        {
        }

        public override string Serialize() => $"$upiget,{port}\r\n";

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;

            if (!value.StartsWith("$upians,")) return false;

            var values = value.Split(',');

            if (values.Length != 3) return false;

            if (!int.TryParse(values[1], out var _port)) return false;

            if (_port != port) return false;

            // For example, for port 1, "$upians,1,10" stores 10, and Text then reports 10Hz.
            if (!int.TryParse(values[2], out var _rate)) return false;

            rate = _rate;

            return true;
        }

        public override string Text => rate != null ? $"COM{Port} Output Rate = {rate}Hz" : $"Get COM{Port} Output Rate";

        public int Rate => rate.GetValueOrDefault();
    }
}
