/*
 * Builds the CRLF-terminated requests for the unit's time statistics and Unix time, parses their
 * replies, and builds the command that sets the unit's clock. Times travel as whole seconds
 * counted from Time.Epoch. Replies become DateTime values by adding those seconds to the epoch,
 * and SetUnixTimeCommand computes them from Time.Now. Each get command parses every field into
 * locals before assigning any, so a malformed reply returns false and keeps the previous answer.
 * Text reports the answer once one has been stored.
 */
using System;
using System.Globalization;

namespace SELROVIA.Shared.Commands
{
    /// <summary>Asks how the unit tracks time: sources, ages of the last PPS, GPS and RTC times (999999 = none), stability and the unit's UTC date.</summary>
    public class GetTimeStatisticsCommand : GetCommand
    {
        public GetTimeStatisticsCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$tstget\r\n";
        }

        /// <summary>
        /// Deserialize assigns all seven fields together, so a value in mode means the others have
        /// values too.
        /// </summary>
        private TimeTrackingMode? mode = null;
        private float? pps = null;
        private float? gps = null;
        private float? rtc = null;
        private bool? stable = null;
        private bool? issue = null;
        private DateTime? date = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$tstans,"))
                return false;

            var chunks = value.Split(',');
            // The prefix plus seven fields: mode, then the PPS, GPS and RTC ages, the stable flag,
            // the RTC issue flag and the seconds since the epoch.
            if (chunks.Length != 8)
                return false;

            if (!int.TryParse(chunks[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var m))
                return false;
            if (!float.TryParse(chunks[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var p))
                return false;
            if (!float.TryParse(chunks[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var g))
                return false;
            if (!float.TryParse(chunks[4], NumberStyles.Float, CultureInfo.InvariantCulture, out var r))
                return false;
            if (!int.TryParse(chunks[5], NumberStyles.Integer, CultureInfo.InvariantCulture, out var s))
                return false;
            if (!int.TryParse(chunks[6], NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
                return false;
            if (!long.TryParse(chunks[7], NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds))
                return false;

            mode = (TimeTrackingMode)m;
            pps = p;
            gps = g;
            rtc = r;
            // Only the value 1 counts as true; 0, 2 or any other integer gives false.
            stable = s == 1;
            issue = i == 1;
            // If the seconds put the result outside DateTime's range, AddSeconds throws
            // ArgumentOutOfRangeException instead of Deserialize returning false.
            date = Time.Epoch.AddSeconds(seconds).SetKind(DateTimeKind.Utc);

            return true;
        }
        public override string Text
        {
            get
            {
                if (mode.HasValue)
                    return string.Format("Time Statistics = {0}, PPS Age = {1}, GPS Age = {2}, RTC Age = {3}, Stable = {4}, RTC Issue = {5}, Date = {6}", mode.Value, pps, gps, rtc, stable, issue, date.Value.ToIsoString());
                else
                    return "Get Time Statistics";
            }
        }

        public TimeTrackingMode? TrackingMode => mode;

        public float? LastPPSTime => pps;

        public float? LastGPSTime => gps;

        public float? LastRTCTime => rtc;

        public bool? TimeIsStable => stable;

        /// <summary>
        /// Unlike the other properties, this falls back to false before an answer instead of giving
        /// null.
        /// </summary>
        public bool RTCStartupIssue => issue.GetValueOrDefault();

        public DateTime? Date => date;
    }
    public class GetUnixTimeCommand : GetCommand
    {
        public GetUnixTimeCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$utmget\r\n";
        }

        private DateTime? time = null;
        private bool? aiding = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$utmans,"))
                return false;

            var chunks = value.Split(',');
            // The prefix, the seconds since the epoch and the GPS aiding flag. For example,
            // "$utmans,120,1" gives the epoch plus two minutes, with aiding on.
            if (chunks.Length != 3)
                return false;

            if (!long.TryParse(chunks[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds))
                return false;
            if (!int.TryParse(chunks[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var ival))
                return false;

            time = Time.Epoch.AddSeconds(seconds).SetKind(DateTimeKind.Utc);
            aiding = ival == 1;

            return true;
        }
        public override string Text
        {
            get
            {
                // time is set alongside aiding, so its Value is present whenever this branch runs.
                if (aiding.HasValue)
                    return string.Format("Unix Time = {0}, GPS Aiding = {1}", time.Value.ToIsoString(), aiding.Value);
                else
                    return "Get Unix Time";
            }
        }

        public bool GPSAiding
        {
            get
            {
                return aiding.GetValueOrDefault();
            }
        }
    }
    /// <summary>Sets the unit's clock to the current UTC time, taken when the command is serialized, and the GPS aiding flag.</summary>
    public class SetUnixTimeCommand : SetCommand
    {
        private readonly bool aiding;

        public SetUnixTimeCommand(bool gpsAiding) : base()
        {
            aiding = gpsAiding;
        }

        public override string Serialize()
        {
            // The time is taken when Serialize runs, not at construction. The cast truncates, so
            // 12.9 s after the epoch is sent as 12.
            var seconds = (long)(Time.Now - Time.Epoch).TotalSeconds;
            // Invariant culture keeps the digits free of culture-specific formatting. The flag
            // goes as 1 or 0, the same encoding the replies are read with.
            return string.Format(CultureInfo.InvariantCulture, "$utmset,{0},{1}\r\n", seconds, aiding ? "1" : "0");
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Unix Time = UTC Now, GPS Aiding = {0}", aiding);
            }
        }
    }
}
