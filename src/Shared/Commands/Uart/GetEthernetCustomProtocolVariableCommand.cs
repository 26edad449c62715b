/*
 * Queries the formatting settings of one custom-protocol variable, addressed by a port and a
 * variable number. It parses the nine-field reply into a reference, decimal places, zero padding,
 * plus sign, scale and shift. Deserialize checks the prefix, then checks that both port and
 * variable match the request, and stores each field as soon as it parses. Text reports the
 * reference once one is held, and each accessor returns its type's default until then.
 */
using System;
using System.Globalization;

namespace SELROVIA.Shared.Commands.Uart
{
    /// <summary>
    /// Get custom protocol variable settings for uart port
    /// </summary>
    public class GetEthernetCustomProtocolVariableCommand : GetUartCommand
    {
        private readonly int variable;
        private ReferenceVariable? reference;
        private int? decimalPlaces;
        private int? zeroPadding;
        private bool? plusSign;
        private float? scale;
        private float? shift;

        public GetEthernetCustomProtocolVariableCommand(int port, int variable) : base(port)
        {
            this.variable = variable;
        }

        public override string Serialize() => $"$ecvget,{port},{variable}\r\n";

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;

            if (!value.StartsWith("$ecvans,")) return false;

            var values = value.Split(',');

            // A valid answer looks like "$ecvans,1,3,5,2,0,1,1.5,-0.25": port 1, variable 3,
            // reference 5, two decimals, no padding, plus sign on, scale 1.5 and shift -0.25.
            if (values.Length != 9) return false;

            if (!int.TryParse(values[1], out var _port)) return false;

            if (_port != port) return false;

            if (!int.TryParse(values[2], out var _var)) return false;

            if (_var != variable) return false;

            if (!int.TryParse(values[3], out var _reference)) return false;

            // The integer is cast to ReferenceVariable without a range check, so an undefined
            // value is kept as is.
            reference = (ReferenceVariable)_reference;

            if (!int.TryParse(values[4], out var _decimalPlaces)) return false;

            decimalPlaces = _decimalPlaces;

            if (!int.TryParse(values[5], out var _zeroPadding)) return false;

            zeroPadding = _zeroPadding;

            plusSign = values[6] == "1";

            if (!float.TryParse(values[7], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var _scale)) return false;

            scale = _scale;

            if (!float.TryParse(values[8], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var _shift)) return false;

            // Because fields are stored one by one, a failure on a later field returns false with
            // the earlier fields already updated.
            shift = _shift;

            return true;
        }

        public override string Text
        {
            get
            {
                if (reference != null) return $"COM{Port} Custom Protocol Variable {variable} Ref {reference}";

                return $"Get COM{Port} Custom Protocol Variable {variable}";
            }
        }

        public int Variable => variable;

        public ReferenceVariable Reference => reference.GetValueOrDefault();

        public int DecimalPlaces => decimalPlaces.GetValueOrDefault();

        public int ZeroPadding => zeroPadding.GetValueOrDefault();

        public bool PlusSign => plusSign.GetValueOrDefault();

        public float Scale => scale.GetValueOrDefault();
        public float Shift => shift.GetValueOrDefault();
    }
}
