/*
 * Builds and parses the text messages for crane nodes and crane encoder readings. Serialize
 * produces a dollar-prefixed, comma-separated line ending in CR LF. Each get command then reads
 * the reply through Deserialize, which fills nullable fields. The public properties return zero or
 * the enum default until a reply has parsed. Both get commands accept the same "$crnans," prefix,
 * and only the field count separates a node reply (ten fields) from an encoder reply (two to
 * seven). SetCraneNodeCommand writes the same nine node values, in the same order, that
 * GetCraneNodeCommand reads back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SELROVIA.Shared.Commands.Crane
{
    /// <summary>
    /// Requests one node by number and holds that node's values from the reply. Node is fixed at
    /// construction, and a reply that names any other node is rejected.
    /// </summary>
    public class GetCraneNodeCommand : GetCommand
    {
        public readonly int Node;

        public GetCraneNodeCommand(int node) : base()
        {
            this.Node = node;
        }

        public override string Serialize()
        {
            return string.Format("$crnget,{0}\r\n", Node);
        }

        /// <summary>
        /// These stay null until a reply parses, and the properties below return 0 or the enum's
        /// default value while they are null.
        /// </summary>
        private double? direction1 = null;
        private double? direction2 = null;
        private double? direction3 = null;
        private double? offset = null;
        private double? distance1 = null;
        private double? distance2 = null;
        private double? distance3 = null;
        private CraneNodeType? type = null;

        /// <summary>
        /// Expects "$crnans,node,d1,d2,d3,offset,v1,v2,v3,type", exactly ten comma-separated
        /// fields. Each field is stored as soon as it parses, so a failure partway returns false
        /// after the earlier fields have already been updated. For example,
        /// "$crnans,4,0,90,180,12.5,1,2,3,1" on a command built for node 4 sets Offset to 12.5,
        /// Distance3 to 3 and Type to (CraneNodeType)1.
        /// </summary>
        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$crnans,"))
                return false;

            string[] chunks = value.Split(',');
            if (chunks.Length != 10)
                return false;

            if (!int.TryParse(chunks[1], out var node) || node != Node)
                return false;

            // Decimal values are parsed with the invariant format, so a dot is the decimal
            // separator whatever the machine's culture.
            if (!double.TryParse(chunks[2], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var d1))
                return false;
            direction1 = d1;

            if (!double.TryParse(chunks[3], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var d2))
                return false;
            direction2 = d2;

            if (!double.TryParse(chunks[4], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var d3))
                return false;
            direction3 = d3;

            if (!double.TryParse(chunks[5], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var o))
                return false;
            offset = o;

            if (!double.TryParse(chunks[6], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var v1))
                return false;
            distance1 = v1;

            if (!double.TryParse(chunks[7], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var v2))
                return false;
            distance2 = v2;

            if (!double.TryParse(chunks[8], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var v3))
                return false;
            distance3 = v3;

            // The integer is cast to CraneNodeType without a range check. Because type is assigned
            // last, Text switches to the reply form only once every field has parsed.
            if (!int.TryParse(chunks[9], out var ival))
                return false;
            type = (CraneNodeType)ival;

            return true;
        }

        public override string Text
        {
            get
            {
                // The reply form shows Offset under the label Angle and shows only Distance3 of
                // the three distances.
                if (type.HasValue)
                    return string.Format("Crane Node {0}, Angle = {1}, Distance = {2:0.000}, Type = {3}", Node, Offset, Distance3, Type);
                else
                    return string.Format("Get Crane Node {0} Type", Node);
            }
        }

        public CraneNodeType Type
        {
            get
            {
                return type.GetValueOrDefault();
            }
        }

        public double Direction1
        {
            get
            {
                return direction1.GetValueOrDefault();
            }
        }

        public double Direction2
        {
            get
            {
                return direction2.GetValueOrDefault();
            }
        }

        public double Direction3
        {
            get
            {
                return direction3.GetValueOrDefault();
            }
        }

        public double Offset
        {
            get
            {
                return offset.GetValueOrDefault();
            }
        }

        public double Distance1
        {
            get
            {
                return distance1.GetValueOrDefault();
            }
        }

        public double Distance2
        {
            get
            {
                return distance2.GetValueOrDefault();
            }
        }

        public double Distance3
        {
            get
            {
                return distance3.GetValueOrDefault();
            }
        }
    }
    /// <summary>
    /// Asks for the crane encoder values; the reply carries an age followed by up to five readings.
    /// </summary>
    public class GetCraneQueryCommand : GetCommand
    {
        public GetCraneQueryCommand() : base()
        {
            // The array has five slots, matching the five readings that Text always prints.
            values = new double[5];
        }

        public override string Serialize()
        {
            return "$crnqry\r\n";
        }

        private double? age = null;
        private readonly double[] values;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$crnans,"))
                return false;

            // Empty fields are dropped before counting, so ",," is not counted as a field and the
            // readings after it shift down one slot. Two to seven fields are allowed: the prefix,
            // the age and zero to five readings. This range keeps a ten-field node reply from
            // being accepted here.
            var chunks = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (chunks.Length > 7 || chunks.Length < 2)
                return false;

            if (!double.TryParse(chunks[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var ag))
                return false;

            age = ag;

            // Readings fill values from slot 0, and slots beyond the count received keep their
            // earlier contents (zero for a new command). For example, "$crnans,0.5,10,20" sets Age
            // to 0.5, values[0] to 10 and values[1] to 20, leaving slots 2 to 4 as they were.
            int j = 0;
            for (int i = 2; i < chunks.Length; i++)
            {
                if (!double.TryParse(chunks[i], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var v))
                    return false;

                values[j] = v;

                j++;
            }

            return true;
        }

        public override string Text
        {
            get
            {
                if (age.HasValue)
                    return string.Format("Get Crane Encoders, Age = {0}, Values = [{1:0.00},{2:0.00},{3:0.00},{4:0.00},{5:0.00}]", age, values[0], values[1], values[2], values[3], values[4]);
                else
                    return "Get Crane Encoder Values";
            }
        }

        public double Age
        {
            get
            {
                return age.GetValueOrDefault();
            }
        }
        /// <summary>
        /// Returns the internal array itself, so changes a caller makes to it show up in Text.
        /// </summary>
        public double[] Encoders
        {
            get
            {
                return values;
            }
        }
    }

    /// <summary>
    /// Carries all nine node values, fixed at construction, for writing to one node.
    /// </summary>
    public class SetCraneNodeCommand : SetCommand
    {
        public readonly int Node;
        public readonly double Direction1;
        public readonly double Direction2;
        public readonly double Direction3;
        public readonly double Offset;
        public readonly double Distance1;
        public readonly double Distance2;
        public readonly double Distance3;
        public readonly CraneNodeType Type;

        public SetCraneNodeCommand(int node, double direction1, double direction2, double direction3, double offset, double distance1, double distance2, double distance3, CraneNodeType type) : base()
        {
            Node = node;
            Direction1 = direction1;
            Direction2 = direction2;
            Direction3 = direction3;
            Offset = offset;
            Distance1 = distance1;
            Distance2 = distance2;
            Distance3 = distance3;
            Type = type;
        }

        public override string Serialize()
        {
            // Doubles are written with the invariant culture and rounded to three decimals, so
            // 1.23456 becomes 1.235. Type goes out as its integer value, the form
            // GetCraneNodeCommand.Deserialize reads back.
            return string.Format(CultureInfo.InvariantCulture, "$crnset,{0},{1:0.000},{2:0.000},{3:0.000},{4:0.000},{5:0.000},{6:0.000},{7:0.000},{8}\r\n", Node, Direction1, Direction2, Direction3, Offset, Distance1, Distance2, Distance3, (int)Type);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Crane Node {0}, Angle = {1}, Distance = {2:0.000}, Type = {3}", Node, Offset, Distance3, Type);
            }
        }
    }
}
