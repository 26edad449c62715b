/*
 * Builds the request lines for the analog output board's test, version and per-channel mode, and
 * reads the device's answers back. Each get command sends a fixed "$...get" line, and Deserialize
 * accepts a reply only when it starts with the matching "$...ans," prefix and splits on commas
 * into exactly the expected number of fields; the parsed value goes into a nullable field. Text
 * reads as the request until a reply parses and as the value after. The set command only
 * serializes.
 */
using System.Globalization;

namespace SELROVIA.Shared.Commands
{
    /// <summary>Asks whether the analog output board is fitted.</summary>
    public class GetAnalogTestCommand : GetCommand
    {
        public GetAnalogTestCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$aotget\r\n";
        }

        /// <summary>
        /// Stays null until a reply parses; a rejected reply leaves the last accepted answer in
        /// place.
        /// </summary>
        private bool? available = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            // Replies meant for other commands fail here, so the caller can offer the same line to
            // another command.
            if (!value.StartsWith("$aotans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            // The invariant culture keeps digit parsing the same on any system locale, and
            // NumberStyles.Integer allows a sign and surrounding white space.
            if (!int.TryParse(chunks[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var ival))
                return false;

            // Only 1 means fitted: "$aotans,1" gives true, while "$aotans,0" or "$aotans,2" gives
            // false.
            available = ival == 1;

            return true;
        }
        public override string Text
        {
            get
            {
                if (available.HasValue)
                    return string.Format("Analog Output Available = {0}", available.Value);
                else
                    return "Get Analog Output Test";
            }
        }

        public bool Available
        {
            get
            {
                // Reads false both before any answer and after a "not fitted" answer; the Text
                // property is what tells the two apart.
                return available.GetValueOrDefault();
            }
        }
    }
    public class GetAnalogVersionCommand : GetCommand
    {
        public GetAnalogVersionCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$aovget\r\n";
        }

        private string version = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$aovans,"))
                return false;

            var chunks = value.Split(',');
            // A version that itself holds a comma splits into more than two fields and is
            // rejected.
            if (chunks.Length != 2)
                return false;

            // Kept as the raw text after the comma, with no trimming or parsing.
            version = chunks[1];

            return true;
        }
        public override string Text
        {
            get
            {
                if (version != null)
                    return string.Format("Analog Output Version = {0}", version);
                else
                    return "Get Analog Output Version";
            }
        }

        public string Version
        {
            get
            {
                return version;
            }
        }
    }
    public class GetAnalogChannelModeCommand : GetCommand
    {
        private readonly int channel;

        public GetAnalogChannelModeCommand(int channel) : base()
        {
            this.channel = channel;
        }

        public override string Serialize()
        {
            // For channel 2 this sends "$aomget,2" followed by CRLF.
            return string.Format("$aomget,{0}\r\n", channel);
        }

        private AnalogOutputMode? mode = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$aomans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 3)
                return false;

            if (!int.TryParse(chunks[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var ch))
                return false;
            // An answer for a different channel is refused, so a late reply to another channel's
            // query can't fill in this one.
            if (ch != channel)
                return false;

            if (!int.TryParse(chunks[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var ival))
                return false;

            // The cast takes any integer, even one with no named AnalogOutputMode member, and Text
            // then shows the bare number.
            mode = (AnalogOutputMode)ival;

            return true;
        }
        public override string Text
        {
            get
            {
                if (mode.HasValue)
                    return string.Format("Analog Output {0} Mode = {1}", channel, mode.Value);
                else
                    return string.Format("Get Analog Output {0} Mode", channel);
            }
        }

        public int Channel
        {
            get
            {
                return channel;
            }
        }

        public AnalogOutputMode Mode
        {
            get
            {
                // Gives the enum's zero value until a reply parses.
                return mode.GetValueOrDefault();
            }
        }
    }
    public class SetAnalogChannelModeCommand : SetCommand
    {
        private readonly int channel;
        private readonly AnalogOutputMode mode;

        public SetAnalogChannelModeCommand(int channel, AnalogOutputMode mode) : base()
        {
            this.channel = channel;
            this.mode = mode;
        }

        public override string Serialize()
        {
            // The mode goes out as its integer value, the same form the get command casts back
            // from.
            return string.Format("$aomset,{0},{1}\r\n", channel, (int)mode);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Analog Output {0} Mode = {1}", channel, mode);
            }
        }
    }
}
