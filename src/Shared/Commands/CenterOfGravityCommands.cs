/*
 * Reads and writes the three centre of gravity coordinates, X, Y and Z, one command per axis and
 * direction. A get command sends "$cg?get" and takes a reply of exactly two comma-separated fields
 * whose prefix names the same axis, parsing the number with the invariant culture. A set command
 * writes the coordinate in invariant form with at most six decimals. Text shows the request before
 * a reply and the value after.
 */
using System.Globalization;

namespace SELROVIA.Shared.Commands
{
    public class GetCenterOfGravityXCommand : GetCommand
    {
        public GetCenterOfGravityXCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$cgxget\r\n";
        }

        /// <summary>
        /// Null until a reply parses; a failed parse keeps the previous value.
        /// </summary>
        private double? x = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            // The axis letter is part of the prefix, so a Y or Z answer is never read as X.
            if (!value.StartsWith("$cgxans,"))
                return false;

            var chunks = value.Split(',');
            // A reply like "$cgxans,1,5" gives three fields and is rejected, not read as 1.5.
            if (chunks.Length != 2)
                return false;

            // NumberStyles.Float takes a sign, a decimal point, an exponent and surrounding white
            // space, but no thousands separators; "-1.5e-2" reads as -0.015.
            if (!double.TryParse(chunks[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dval))
                return false;

            x = dval;

            return true;
        }
        public override string Text
        {
            get
            {
                // string.Format here uses the current culture, so the value on screen may show a
                // decimal comma even though the wire form uses a point.
                if (x.HasValue)
                    return string.Format("Center Of Gravity X = {0}", x.Value);
                else
                    return "Get Center Of Gravity X";
            }
        }

        public double Value
        {
            get
            {
                // Returns 0 until a reply parses, the same as a real answer of zero, so callers
                // that need to tell them apart must check Text.
                return x.GetValueOrDefault();
            }
        }
    }
    public class GetCenterOfGravityYCommand : GetCommand
    {
        public GetCenterOfGravityYCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$cgyget\r\n";
        }

        private double? y = null;

        /// <summary>
        /// Parses the same way as the X command, keyed to the "$cgyans," prefix.
        /// </summary>
        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$cgyans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            if (!double.TryParse(chunks[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dval))
                return false;

            y = dval;

            return true;
        }
        public override string Text
        {
            get
            {
                if (y.HasValue)
                    return string.Format("Center Of Gravity Y = {0}", y.Value);
                else
                    return "Get Center Of Gravity Y";
            }
        }

        public double Value
        {
            get
            {
                return y.GetValueOrDefault();
            }
        }
    }
    public class GetCenterOfGravityZCommand : GetCommand
    {
        public GetCenterOfGravityZCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$cgzget\r\n";
        }

        private double? z = null;

        /// <summary>
        /// Parses the same way as the X command, keyed to the "$cgzans," prefix.
        /// </summary>
        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$cgzans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            if (!double.TryParse(chunks[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dval))
                return false;

            z = dval;

            return true;
        }
        public override string Text
        {
            get
            {
                if (z.HasValue)
                    return string.Format("Center Of Gravity Z = {0}", z.Value);
                else
                    return "Get Center Of Gravity Z";
            }
        }

        public double Value
        {
            get
            {
                return z.GetValueOrDefault();
            }
        }
    }
    public class SetCenterOfGravityXCommand : SetCommand
    {
        private readonly double x;

        public SetCenterOfGravityXCommand(double x) : base()
        {
            this.x = x;
        }

        public override string Serialize()
        {
            // The "0.######" format rounds to six decimals and drops trailing zeros: 1.23456789
            // goes out as "$cgxset,1.234568", 2.0 as "$cgxset,2" and 0.0000001 as "$cgxset,0",
            // each ending in CRLF.
            return string.Format(CultureInfo.InvariantCulture, "$cgxset,{0:0.######}\r\n", x);
        }

        public override string Text
        {
            get
            {
                // Uses the current culture and full precision, so this text can differ from what
                // Serialize sends.
                return string.Format("Set Center Of Gravity X = {0}", x);
            }
        }
    }
    public class SetCenterOfGravityYCommand : SetCommand
    {
        private readonly double y;

        public SetCenterOfGravityYCommand(double y) : base()
        {
            this.y = y;
        }

        public override string Serialize()
        {
            // The invariant culture keeps the decimal point a point, since a comma would split the
            // device's field list.
            return string.Format(CultureInfo.InvariantCulture, "$cgyset,{0:0.######}\r\n", y);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Center Of Gravity Y = {0}", y);
            }
        }
    }
    public class SetCenterOfGravityZCommand : SetCommand
    {
        private readonly double z;

        public SetCenterOfGravityZCommand(double z) : base()
        {
            this.z = z;
        }

        public override string Serialize()
        {
            // Uses the same six-decimal invariant format as the X and Y set commands.
            return string.Format(CultureInfo.InvariantCulture, "$cgzset,{0:0.######}\r\n", z);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Center Of Gravity Z = {0}", z);
            }
        }
    }
}
