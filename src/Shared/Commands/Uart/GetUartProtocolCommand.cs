/*
 * Asks which output protocol a serial port uses and parses the answer's integer into the Protocol
 * enum. Deserialize checks the prefix, the three-field count and the port first. Text passes the
 * stored value to UI.GetProtocolName for display.
 */
using SELROVIA.Input;
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Uart
{
    public class GetUartProtocolCommand : GetUartCommand
    {
        private Protocol? protocol;

        public GetUartProtocolCommand(int port) : base(port)
        {
        }

        public override string Serialize() => $"$prtget,{port}\r\n"; 

        public override bool Deserialize(string value)
        {

            if (string.IsNullOrEmpty(value)) return false;

            if (!value.StartsWith("$prtans,")) return false;

            var values = value.Split(',');

            if (values.Length != 3) return false;

            if (!int.TryParse(values[1], out var _port)) return false;

            if (_port != port) return false;

            if (!int.TryParse(values[2], out var _protocol)) return false;

            // The cast does no range check, so an integer with no matching Protocol member is
            // stored as is.
            protocol = (Protocol)_protocol;

            return true;
        }

        public override string Text
        {
            get
            {
                if (protocol != null) return $"COM{Port} Protocol = {UI.GetProtocolName(protocol.Value)}";
                return $"Get COM{Port} Protocol";
            }
        }


        /// <summary>
        /// Returns the enum's default value until an answer has been stored.
        /// </summary>
        public Protocol Protocol => protocol.GetValueOrDefault();
    }
}
