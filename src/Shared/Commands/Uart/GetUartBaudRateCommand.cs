/*
 * Queries a serial port's baud rate and parity and parses both from a four-field answer. Both
 * numbers must parse before either is stored, so a bad line leaves earlier values untouched.
 * BaudRate and Parity return defaults until then.
 */
using SELROVIA.Input;
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Uart
{
    /// <summary>
    /// Serial output Configuration
    /// </summary>
    public class GetUartBaudRateCommand : GetUartCommand
    {
        private int? baudrate;
        private Parity? parity;

        public GetUartBaudRateCommand(int port) : base(port)
        {
        }

        public override string Serialize() => $"$urtget,{port}\r\n";

        public override bool Deserialize(string value)
        {

            if (string.IsNullOrEmpty(value)) return false;

            if (!value.StartsWith("$urtans,")) return false;

            var values = value.Split(',');

            if (values.Length != 4) return false;

            if (!int.TryParse(values[1], out var _port)) return false;

            if (_port != port) return false;

            // For example, "$urtans,1,115200,0" for port 1 stores 115200 and Parity value 0.
            if (!int.TryParse(values[2], out var _baudrate)) return false;

            if (!int.TryParse(values[3], out var _parity)) return false;

            baudrate = _baudrate;

            // The parity integer is cast straight to Parity with no range check, so its meaning
            // depends on that enum's member values.
            parity = (Parity)_parity;

            return true;
        }

        public override string Text
        {
            get
            {
                if (baudrate != null ) return $"COM{Port} Baudrate = {baudrate}, Parity = {parity}";
                return $"COM{Port} Baudrate";
            }
        }


        public int BaudRate => baudrate.GetValueOrDefault();
        public Parity Parity => parity.GetValueOrDefault();
    }
}
