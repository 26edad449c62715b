/*
 * Polls the external velocity input and parses the answer into a velocity and an age. Both are
 * parsed before either is stored, so a bad line leaves the previous pair intact. Velocity and Age
 * read 0 until the first good answer.
 */
using System.Globalization;

namespace SELROVIA.Shared.Commands.Inputs
{
    public class GetVelocityQueryCommand : GetCommand
    {
        private double? velocity;
        private double? age;
        private int? source;

        public override string Serialize() => "$velqry\r\n";

        public override bool Deserialize(string msg)
        {
            if (string.IsNullOrEmpty(msg)) return false;

            if (!msg.StartsWith("$velans,")) return false;

            var items = msg.Split(',');
            // The answer must hold exactly four comma fields; velocity and age come from the
            // second and third.
            if (items.Length != 4) return false;

            if (!double.TryParse(items[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var velocity)) return false;
            if (!double.TryParse(items[2], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var age)) return false;

            this.velocity = velocity;
            this.age = age;

            return true;
        }

        public override string Text
        {
            get
            {
                // Format 00.0 pads to two integer digits, so 3.5 shows as 03.5, while age uses
                // 0.0, so 1.5 stays 1.5.
                if (velocity != null) return $"External Input Velocity = {velocity:00.0}, Age = {age:0.0}";
                return "Get External Input Velocity";
            }
        }

        public double Velocity => velocity.GetValueOrDefault();

        public double Age => age.GetValueOrDefault();

    }
}
