/*
 * Builds and reads the get and set lines for the roll, pitch and yaw offsets, under the codes
 * "rof", "pof" and "yof". Each get command sends "$<code>get" and accepts only a
 * "$<code>ans,<value>" line with exactly one number. That number is parsed in invariant culture
 * into a nullable field, which switches Text to the answer and backs Offset. Each set command
 * sends its constructor's value as "$<code>set,<value>" with at most six decimals.
 */
using System.Globalization;

namespace SELROVIA.Shared.Commands
{
    public class GetRollOffsetCommand : GetCommand
    {
        public GetRollOffsetCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$rofget\r\n";
        }

        /// <summary>
        /// Null until a matching answer is taken. A rejected line returns false first, so it never
        /// changes this field.
        /// </summary>
        private double? offset = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$rofans,"))
                return false;

            // "$rofans,1.25" splits into two chunks and stores 1.25. Any extra field, as in
            // "$rofans,1,2", rejects the line.
            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            // Invariant culture makes '.' the only decimal separator. "1,25" has already split
            // into three chunks above, and "$rofans," fails here on its empty field.
            if (!double.TryParse(chunks[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dval))
                return false;

            offset = dval;

            return true;
        }
        public override string Text
        {
            get
            {
                // Text uses the current culture, so the displayed offset can show a decimal comma.
                if (offset.HasValue)
                    return string.Format("Roll Offset = {0}", offset.Value);
                else
                    return "Get Roll Offset";
            }
        }

        public double Offset
        {
            get
            {
                // Reads 0 before any answer. Only Text shows whether one has arrived.
                return offset.GetValueOrDefault();
            }
        }
    }
    public class GetPitchOffsetCommand : GetCommand
    {
        public GetPitchOffsetCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$pofget\r\n";
        }

        private double? offset = null;

        /// <summary>
        /// Parses the same way as the roll offset, with "$pofans," as the prefix.
        /// </summary>
        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$pofans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            if (!double.TryParse(chunks[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dval))
                return false;

            offset = dval;

            return true;
        }
        public override string Text
        {
            get
            {
                if (offset.HasValue)
                    return string.Format("Pitch Offset = {0}", offset.Value);
                else
                    return "Get Pitch Offset";
            }
        }

        public double Offset
        {
            get
            {
                return offset.GetValueOrDefault();
            }
        }
    }
    public class GetYawOffsetCommand : GetCommand
    {
        public GetYawOffsetCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$yofget\r\n";
        }

        private double? offset = null;

        /// <summary>
        /// Parses the same way as the roll offset, with "$yofans," as the prefix.
        /// </summary>
        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$yofans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            if (!double.TryParse(chunks[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dval))
                return false;

            offset = dval;

            return true;
        }
        public override string Text
        {
            get
            {
                if (offset.HasValue)
                    return string.Format("Yaw Offset = {0}", offset.Value);
                else
                    return "Get Yaw Offset";
            }
        }

        public double Offset
        {
            get
            {
                return offset.GetValueOrDefault();
            }
        }
    }
    public class SetRollOffsetCommand : SetCommand
    {
        private readonly double offset;

        public SetRollOffsetCommand(double offset) : base()
        {
            this.offset = offset;
        }

        public override string Serialize()
        {
            // "0.######" rounds to six decimals and drops trailing zeros. For example, 1.5 becomes
            // "$rofset,1.5" and 0.1234567 becomes "$rofset,0.123457".
            return string.Format(CultureInfo.InvariantCulture, "$rofset,{0:0.######}\r\n", offset);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Roll Offset = {0}", offset);
            }
        }
    }
    public class SetPitchOffsetCommand : SetCommand
    {
        private readonly double offset;

        public SetPitchOffsetCommand(double offset) : base()
        {
            this.offset = offset;
        }

        public override string Serialize()
        {
            // Same six-decimal invariant format as the roll offset, under the "pof" code.
            return string.Format(CultureInfo.InvariantCulture, "$pofset,{0:0.######}\r\n", offset);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Pitch Offset = {0}", offset);
            }
        }
    }
    public class SetYawOffsetCommand : SetCommand
    {
        private readonly double offset;

        public SetYawOffsetCommand(double offset) : base()
        {
            this.offset = offset;
        }

        public override string Serialize()
        {
            // Same six-decimal invariant format as the roll offset, under the "yof" code.
            return string.Format(CultureInfo.InvariantCulture, "$yofset,{0:0.######}\r\n", offset);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Yaw Offset = {0}", offset);
            }
        }
    }
}
