/*
 * Polls the external heading input and parses the answer into a heading and an age. Both values
 * are stored only after both parse, so they change together or not at all. Text switches from
 * query wording to a report once a heading is held.
 */
using System;
using System.Globalization;

namespace SELROVIA.Shared.Commands.Inputs
{
    public class GetHeadingQueryCommand : GetCommand
    {
        private double? heading;
        private double? age;
        private int? source;

        public override string Serialize() => "$hdgqry\r\n";

        public override bool Deserialize(string msg)
        {
            if (string.IsNullOrEmpty(msg)) return false;

            if (!msg.StartsWith("$hdgans,")) return false;

            var items = msg.Split(',');
            if (items.Length != 4) return false;

            // Numbers are read with the invariant culture, so a dot is the decimal separator
            // whatever the machine's locale.
            if (!double.TryParse(items[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var heading)) return false;
            if (!double.TryParse(items[2], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var age)) return false;

            this.heading = heading;
            this.age = age;

            return true;
        }

        public override string Text
        {
            get
            {
                // Format 00.0 keeps at least two integer digits and one decimal, so a heading of
                // 7.5 shows as 07.5; interpolation uses the current culture.
                if (heading != null) return $"External Input Heading = {heading:00.0}, Age = {age:0.0}";
                return "Get External Input Heading";
            }
        }

        public double Heading => heading.GetValueOrDefault();

        public double Age => age.GetValueOrDefault();
    }
}
