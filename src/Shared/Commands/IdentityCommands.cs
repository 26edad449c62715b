/*
 * Builds and reads the get commands for the unit's identity: serial number, firmware version with
 * an optional build, hardware version, model and calibration date. Each one sends a fixed
 * "$<code>get" line and takes a "$<code>ans,<text>" answer. The text is stored as received without
 * parsing, except the build, which becomes a System.Version. A null text field means no answer yet
 * and keeps Text on the request wording.
 */
using System;

namespace SELROVIA.Shared.Commands
{
    public class GetSerialCommand : GetCommand
    {
        public GetSerialCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$snrget\r\n";
        }

        private string serial = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$snrans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            // Stored verbatim. "$snrans," stores an empty string, which still counts as answered.
            // A value containing a comma splits into extra chunks and is rejected above.
            serial = chunks[1];

            return true;
        }
        public override string Text
        {
            get
            {
                if (serial != null)
                    return string.Format("Serial Number = {0}", serial);
                else
                    return "Get Serial Number";
            }
        }

        public string Serial
        {
            get
            {
                return serial;
            }
        }
    }
    public class GetFirmwareVersionCommand : GetCommand
    {
        public GetFirmwareVersionCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$fwvget\r\n";
        }

        private string firmware = null;
        private Version build = new Version(0, 0, 0, 0);

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$fwvans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2 && chunks.Length != 3)
                return false;

            // The build version is optional: older firmware answers without it.
            var version = new Version(0, 0, 0, 0);
            // Version.TryParse needs two to four dot-separated numbers, so "1.4" passes, but "1"
            // or "abc" rejects the whole line. The result goes into a local variable, so a failure
            // leaves the stored firmware and build untouched.
            if (chunks.Length == 3 && !Version.TryParse(chunks[2], out version))
                return false;

            firmware = chunks[1];
            build = version;

            return true;
        }
        public override string Text
        {
            get
            {
                if (firmware != null)
                    return string.Format("Firmware Version = {0}, Build = {1}", firmware, build);
                else
                    return "Get Firmware Version";
            }
        }

        public string FirmwareVersion
        {
            get
            {
                return firmware;
            }
        }

        public Version BuildVersion
        {
            get
            {
                return build;
            }
        }
    }
    public class GetHardwareVersionCommand : GetCommand
    {
        public GetHardwareVersionCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$hwvget\r\n";
        }

        private string version = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$hwvans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            // Kept verbatim under the same rules as the serial number, so an empty field counts as
            // answered.
            version = chunks[1];

            return true;
        }
        public override string Text
        {
            get
            {
                if (version != null)
                    return string.Format("Hardware Version = {0}", version);
                else
                    return "Get Hardware Version";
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
    public class GetModelCommand : GetCommand
    {
        public GetModelCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$mdlget\r\n";
        }

        private string model = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$mdlans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            // Kept verbatim under the same rules as the serial number.
            model = chunks[1];

            return true;
        }
        public override string Text
        {
            get
            {
                if (model != null)
                    return string.Format("Model = {0}", model);
                else
                    return "Get Model";
            }
        }

        public string Model
        {
            get
            {
                return model;
            }
        }
    }
    public class GetCalibrationDateCommand : GetCommand
    {
        public GetCalibrationDateCommand() : base()
        {
        }

        public override string Serialize()
        {
            return "$cldget\r\n";
        }

        private string date = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$cldans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 2)
                return false;

            // The date stays as plain text. Nothing here parses it or checks its format.
            date = chunks[1];

            return true;
        }
        public override string Text
        {
            get
            {
                if (date != null)
                    return string.Format("Calibration Date = {0}", date);
                else
                    return "Get Calibration Date";
            }
        }

        public string Date
        {
            get
            {
                return date;
            }
        }
    }
}
