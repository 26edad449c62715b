/*
 * Builds and reads the get and set lines for four filter settings: Kalman angular acceleration,
 * Kalman angular velocity, heave filter damping and max heave period. Each setting has its own
 * code, sent as "$<code>get" or "$<code>set,<value>" and answered as "$<code>ans,<value>". Each
 * get command parses the answer into a nullable field, which switches its Text from the request
 * wording to the answer and backs Value. Each set command writes the fixed value given to its
 * constructor. Numbers on the wire use invariant culture, so the decimal separator there is '.'.
 */
using System.Globalization;

namespace SELROVIA.Shared.Commands
{
    public class GetKalmanAngularAccelerationCommand : GetCommand
    {
        public GetKalmanAngularAccelerationCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$kaaget\r\n";
        }

        /// <summary>
        /// Null until a matching answer is taken. A rejected line returns false before this field
        /// is touched, so it never clears an earlier answer.
        /// </summary>
        private double? acceleration = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            // The prefix includes the comma, so a bare "$kaaans" fails here. "$kaaans," with an
            // empty field gets past this check but fails the parse below.
            if (!value.StartsWith("$kaaans,"))
                return false;

            // Only one field may follow the prefix. "$kaaans,0.5" splits into two chunks and
            // stores 0.5, while "$kaaans,0.5,1" gives three and is rejected.
            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            // NumberStyles.Float accepts a sign, surrounding spaces and an exponent, so "-1.5e-3"
            // parses. A comma decimal such as "0,5" has already split into three chunks above.
            if (!double.TryParse(chunks[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dval))
                return false;

            acceleration = dval;

            return true;
        }
        public override string Text
        {
            get
            {
                // Text formats with the current culture, so the displayed number can show a
                // decimal comma even though the wire form uses a point.
                if (acceleration.HasValue)
                    return string.Format("Kalman Angular Acceleration = {0}", acceleration.Value);
                else
                    return "Get Kalman Angular Acceleration";
            }
        }

        public double Value
        {
            get
            {
                // Gives 0 before any answer. Only Text shows whether an answer has actually
                // arrived.
                return acceleration.GetValueOrDefault();
            }
        }
    }
    public class GetKalmanAngularVelocityCommand : GetCommand
    {
        public GetKalmanAngularVelocityCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$kavget\r\n";
        }

        private double? velocity = null;

        /// <summary>
        /// Parses the same way as the acceleration command, with "$kavans," as the prefix.
        /// </summary>
        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$kavans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            if (!double.TryParse(chunks[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dval))
                return false;

            velocity = dval;

            return true;
        }
        public override string Text
        {
            get
            {
                if (velocity.HasValue)
                    return string.Format("Kalman Angular Velocity = {0}", velocity.Value);
                else
                    return "Get Kalman Angular Velocity";
            }
        }

        public double Value
        {
            get
            {
                return velocity.GetValueOrDefault();
            }
        }
    }
    public class GetHeaveFilterDampingCommand : GetCommand
    {
        public GetHeaveFilterDampingCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$hfdget\r\n";
        }

        private double? damping = null;

        /// <summary>
        /// Parses the same way as the acceleration command, with "$hfdans," as the prefix.
        /// </summary>
        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$hfdans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            if (!double.TryParse(chunks[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dval))
                return false;

            damping = dval;

            return true;
        }
        public override string Text
        {
            get
            {
                if (damping.HasValue)
                    return string.Format("Heave Filter Damping = {0}", damping.Value);
                else
                    return "Get Heave Filter Damping";
            }
        }

        public double Value
        {
            get
            {
                return damping.GetValueOrDefault();
            }
        }
    }
    public class GetMaxHeavePeriodCommand : GetCommand
    {
        public GetMaxHeavePeriodCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$mhpget\r\n";
        }

        private double? period = null;

        /// <summary>
        /// Parses the same way as the acceleration command, with "$mhpans," as the prefix.
        /// </summary>
        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$mhpans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            if (!double.TryParse(chunks[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dval))
                return false;

            period = dval;

            return true;
        }
        public override string Text
        {
            get
            {
                if (period.HasValue)
                    return string.Format("Max Heave Period = {0}", period.Value);
                else
                    return "Get Max Heave Period";
            }
        }

        public double Value
        {
            get
            {
                return period.GetValueOrDefault();
            }
        }
    }
    public class SetKalmanAngularAccelerationCommand : SetCommand
    {
        private readonly double acceleration;

        public SetKalmanAngularAccelerationCommand(double acceleration) : base()
        {
            this.acceleration = acceleration;
        }

        public override string Serialize()
        {
            // "0.######" writes at most six decimals, rounds the rest and drops trailing zeros.
            // For example, 0.1234567 becomes "$kaaset,0.123457" and 2.0 becomes "$kaaset,2".
            return string.Format(CultureInfo.InvariantCulture, "$kaaset,{0:0.######}\r\n", acceleration);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Kalman Angular Acceleration = {0}", acceleration);
            }
        }
    }
    public class SetKalmanAngularVelocityCommand : SetCommand
    {
        private readonly double velocity;

        public SetKalmanAngularVelocityCommand(double velocity) : base()
        {
            this.velocity = velocity;
        }

        public override string Serialize()
        {
            // Same six-decimal invariant format as the acceleration set line, under the "kav"
            // code.
            return string.Format(CultureInfo.InvariantCulture, "$kavset,{0:0.######}\r\n", velocity);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Kalman Angular Velocity = {0}", velocity);
            }
        }
    }
    public class SetHeaveFilterDampingCommand : SetCommand
    {
        private readonly double damping;

        public SetHeaveFilterDampingCommand(double damping) : base()
        {
            this.damping = damping;
        }

        public override string Serialize()
        {
            // Same six-decimal invariant format as the acceleration set line, under the "hfd"
            // code.
            return string.Format(CultureInfo.InvariantCulture, "$hfdset,{0:0.######}\r\n", damping);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Heave Filter Damping = {0}", damping);
            }
        }
    }
    public class SetMaxHeavePeriodCommand : SetCommand
    {
        private readonly double period;

        public SetMaxHeavePeriodCommand(double period) : base()
        {
            this.period = period;
        }

        public override string Serialize()
        {
            // Same six-decimal invariant format as the acceleration set line, under the "mhp"
            // code.
            return string.Format(CultureInfo.InvariantCulture, "$mhpset,{0:0.######}\r\n", period);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Max Heave Period = {0}", period);
            }
        }
    }
}
