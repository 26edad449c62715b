/*
 * Builds and parses the text messages that read and write per-index Ethernet settings. Every
 * command is built for one index, which is passed to its base class. Serialize sends
 * "$xxxget,index" or "$xxxset,index,value" ending in CR LF, where each get and set pair shares one
 * three-letter code. Get commands parse the reply "$xxxans,index,value" in Deserialize, rejecting
 * any reply whose code or index differs. The value is kept in a nullable field, so Text can tell
 * an unanswered request from an answered one. Set commands write booleans as 1 or 0 and enums as
 * integers, the forms the getters read.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Ethernet
{
    /// <summary>
    /// Reads the custom protocol unit flag for one index. The reply must have exactly three fields:
    /// the prefix, the index and the flag.
    /// </summary>
    public class GetEthernetCustomProtocolUnitCommand : GetEthernetCommand
    {
        public GetEthernetCustomProtocolUnitCommand(int index) : base(index)
        {
        }

        public override string Serialize()
        {
            return string.Format("$ecuget,{0}\r\n", index);
        }

        /// <summary>
        /// Stays null until a reply parses, and Text uses it to choose between the request and
        /// reply wording.
        /// </summary>
        private bool? unit = null;

        /// <summary>
        /// Each getter in this file takes the same steps: reject null or empty text, check the
        /// reply prefix, require the exact field count, then require the echoed index to equal this
        /// command's index before reading the value. For example, "$ecuans,2,1" on a command for
        /// index 2 sets Unit to true, while "$ecuans,3,1" is rejected and leaves Unit unchanged.
        /// </summary>
        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$ecuans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 3)
                return false;

            if (!int.TryParse(chunks[1], out var idx))
                return false;
            if (idx != index)
                return false;

            if (!int.TryParse(chunks[2], out var ival))
                return false;

            // Only the integer 1 counts as true. A reply of 0, 2 or any other integer gives false
            // rather than a parse failure.
            unit = ival == 1;

            return true;
        }
        public override string Text
        {
            get
            {
                if (unit.HasValue)
                    return string.Format("Ethernet {0} Custom Protocol Unit = {1}", Index, unit.Value);
                else
                    return string.Format("Get Ethernet {0} Custom Protocol Unit", Index);
            }
        }

        /// <summary>
        /// Returns false until a reply has parsed, the same as an explicit 0 reply; Text is the way
        /// to tell the two apart.
        /// </summary>
        public bool Unit
        {
            get
            {
                return unit.GetValueOrDefault();
            }
        }
    }
    /// <summary>
    /// Reads whether the given index is enabled, using the same three-field reply shape as the
    /// other flag getters.
    /// </summary>
    public class GetEthernetEnabledCommand : GetEthernetCommand
    {
        public GetEthernetEnabledCommand(int index) : base(index)
        {
        }

        public override string Serialize()
        {
            return string.Format("$eenget,{0}\r\n", index);
        }

        private bool? enabled = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$eenans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 3)
                return false;

            if (!int.TryParse(chunks[1], out var idx))
                return false;
            if (idx != index)
                return false;

            if (!int.TryParse(chunks[2], out var ival))
                return false;

            // As with the other flags, only the value 1 means enabled.
            enabled = ival == 1;

            return true;
        }
        public override string Text
        {
            get
            {
                if (enabled.HasValue)
                    return string.Format("Ethernet {0} Enabled = {1}", Index, enabled.Value);
                else
                    return string.Format("Get Ethernet {0} Enabled", Index);
            }
        }

        public bool Enabled
        {
            get
            {
                return enabled.GetValueOrDefault();
            }
        }
    }
    /// <summary>
    /// Reads the measurement point number configured for one index.
    /// </summary>
    public class GetEthernetMeasurementPointCommand : GetEthernetCommand
    {
        public GetEthernetMeasurementPointCommand(int index) : base(index)
        {
        }

        public override string Serialize()
        {
            return string.Format("$empget,{0}\r\n", index);
        }

        private int? measurementpoint = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$empans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 3)
                return false;

            if (!int.TryParse(chunks[1], out var idx))
                return false;
            if (idx != index)
                return false;

            if (!int.TryParse(chunks[2], out var ival))
                return false;

            // Any integer is accepted as it stands, with no range check on the measurement point.
            measurementpoint = ival;

            return true;
        }
        public override string Text
        {
            get
            {
                if (measurementpoint.HasValue)
                    return string.Format("Ethernet {0} Measurement Point = {1}", Index, measurementpoint.Value);
                else
                    return string.Format("Get Ethernet {0} Measurement Point", Index);
            }
        }

        public int MeasurementPoint
        {
            get
            {
                return measurementpoint.GetValueOrDefault();
            }
        }
    }
    /// <summary>
    /// Reads the output rate for one index as a plain integer.
    /// </summary>
    public class GetEthernetOutputRateCommand : GetEthernetCommand
    {
        public GetEthernetOutputRateCommand(int index) : base(index)
        {
        }

        public override string Serialize()
        {
            return string.Format("$ertget,{0}\r\n", index);
        }

        private int? outputrate = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$ertans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 3)
                return false;

            if (!int.TryParse(chunks[1], out var idx))
                return false;
            if (idx != index)
                return false;

            if (!int.TryParse(chunks[2], out var ival))
                return false;

            // The rate is stored as received, with no unit conversion; only the setter's Text adds
            // an Hz label.
            outputrate = ival;

            return true;
        }
        public override string Text
        {
            get
            {
                if (outputrate.HasValue)
                    return string.Format("Ethernet {0} Output Rate = {1}", Index, outputrate.Value);
                else
                    return string.Format("Get Ethernet {0} Output Rate", Index);
            }
        }

        public int OutputRate
        {
            get
            {
                return outputrate.GetValueOrDefault();
            }
        }
    }
    /// <summary>
    /// Reads whether output is paused for one index. It uses the "eso" code, which the set command
    /// below shares.
    /// </summary>
    public class GetEthernetPauseCommand : GetEthernetCommand
    {
        public GetEthernetPauseCommand(int index) : base(index)
        {
        }

        public override string Serialize()
        {
            return string.Format("$esoget,{0}\r\n", index);
        }

        private bool? paused = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$esoans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 3)
                return false;

            if (!int.TryParse(chunks[1], out var idx))
                return false;
            if (idx != index)
                return false;

            if (!int.TryParse(chunks[2], out var ival))
                return false;

            // Only 1 means paused; any other integer means not paused.
            paused = ival == 1;

            return true;
        }
        public override string Text
        {
            get
            {
                if (paused.HasValue)
                    return string.Format("Ethernet {0} Paused = {1}", Index, paused);
                else
                    return string.Format("Get Ethernet {0} Pause", Index);
            }
        }

        public bool Paused
        {
            get
            {
                return paused.GetValueOrDefault();
            }
        }
    }
    /// <summary>
    /// Reads the protocol selected for one index.
    /// </summary>
    public class GetEthernetProtocolCommand : GetEthernetCommand
    {
        public GetEthernetProtocolCommand(int index) : base(index)
        {
        }

        public override string Serialize()
        {
            return string.Format("$eprget,{0}\r\n", index);
        }

        private Protocol? protocol = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$eprans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 3)
                return false;

            if (!int.TryParse(chunks[1], out var idx))
                return false;
            if (idx != index)
                return false;

            if (!int.TryParse(chunks[2], out var ival))
                return false;

            // The integer is cast to Protocol without checking that it names a defined member, so
            // an unknown code still parses successfully.
            protocol = (Protocol)ival;

            return true;
        }
        public override string Text
        {
            get
            {
                // The display name comes from UI.GetProtocolName rather than from the enum
                // member's own name.
                if (protocol.HasValue)
                    return string.Format("Ethernet {0} Protocol = {1}", Index, UI.GetProtocolName(protocol.Value));
                else
                    return string.Format("Get Ethernet {0} Protocol", Index);
            }
        }

        public Protocol Protocol
        {
            get
            {
                return protocol.GetValueOrDefault();
            }
        }
    }
    /// <summary>
    /// Reads the address and port for one index. This is the only getter here whose reply has four
    /// fields: the prefix, the index, the address text and the port.
    /// </summary>
    public class GetEthernetSocketCommand : GetEthernetCommand
    {
        public GetEthernetSocketCommand(int index) : base(index)
        {
        }

        public override string Serialize()
        {
            return string.Format("$eipget,{0}\r\n", index);
        }

        /// <summary>
        /// ip also serves as the answered marker, and Text switches to the reply form once it is
        /// non-null.
        /// </summary>
        private string ip = null;
        private int? port = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$eipans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 4)
                return false;

            if (!int.TryParse(chunks[1], out var idx))
                return false;
            if (idx != index)
                return false;

            // The port is parsed before anything is stored, so a bad port leaves both ip and port
            // unset and Text still shows the request form.
            if (!int.TryParse(chunks[3], out var p))
                return false;

            // The address is kept as the received text; it is not parsed or checked as an IP
            // address.
            ip = chunks[2];
            port = p;

            return true;
        }
        public override string Text
        {
            get
            {
                if (ip != null)
                    return string.Format("Ethernet {0} Address = {1}, Port = {2}", Index, ip, port);
                else
                    return string.Format("Get Ethernet {0} Address", Index);
            }
        }

        /// <summary>
        /// Returns null until a reply has parsed, unlike the other getters, which fall back to a
        /// default value.
        /// </summary>
        public string IP
        {
            get
            {
                return ip;
            }
        }
        public int Port
        {
            get
            {
                return port.GetValueOrDefault();
            }
        }
    }
    /// <summary>
    /// Reads the status of one index as an EthernetStatus value.
    /// </summary>
    public class GetEthernetStatusCommand : GetEthernetCommand
    {
        public GetEthernetStatusCommand(int index) : base(index)
        {
        }

        public override string Serialize()
        {
            return string.Format("$estget,{0}\r\n", index);
        }

        private EthernetStatus? status = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$estans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 3)
                return false;

            if (!int.TryParse(chunks[1], out var idx))
                return false;
            if (idx != index)
                return false;

            if (!int.TryParse(chunks[2], out var ival))
                return false;

            // The integer is cast without a range check, as with the protocol and type replies.
            status = (EthernetStatus)ival;

            return true;
        }
        public override string Text
        {
            get
            {
                if (status.HasValue)
                    return string.Format("Ethernet {0} Status = {1}", Index, status.Value);
                else
                    return string.Format("Get Ethernet {0} Status", Index);
            }
        }

        public EthernetStatus Status
        {
            get
            {
                return status.GetValueOrDefault();
            }
        }
    }
    /// <summary>
    /// Reads the type of one index as an EthernetType value.
    /// </summary>
    public class GetEthernetTypeCommand : GetEthernetCommand
    {
        public GetEthernetTypeCommand(int index) : base(index)
        {
        }

        public override string Serialize()
        {
            return string.Format("$etpget,{0}\r\n", index);
        }

        private EthernetType? type = null;

        public override bool Deserialize(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (!value.StartsWith("$etpans,"))
                return false;

            var chunks = value.Split(',');
            if (chunks.Length != 3)
                return false;

            if (!int.TryParse(chunks[1], out var idx))
                return false;
            if (idx != index)
                return false;

            if (!int.TryParse(chunks[2], out var ival))
                return false;

            // Any integer is cast to EthernetType, whether or not it names a defined member.
            type = (EthernetType)ival;

            return true;
        }
        public override string Text
        {
            get
            {
                if (type.HasValue)
                    return string.Format("Ethernet {0} Type = {1}", Index, type.Value);
                else
                    return string.Format("Get Ethernet {0} Type", Index);
            }
        }

        public EthernetType Type
        {
            get
            {
                return type.GetValueOrDefault();
            }
        }
    }

    /// <summary>
    /// Writes the custom protocol unit flag for one index as 1 or 0, the values
    /// GetEthernetCustomProtocolUnitCommand reads back.
    /// </summary>
    public class SetEthernetCustomProtocolUnitCommand : SetEthernetCommand
    {
        private readonly bool unit;

        public SetEthernetCustomProtocolUnitCommand(int index, bool unit) : base(index)
        {
            this.unit = unit;
        }

        public override string Serialize()
        {
            return string.Format("$ecuset,{0},{1}\r\n", index, unit ? "1" : "0");
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Ethernet {0} Custom Protocol Unit = {1}", index, unit);
            }
        }
    }
    /// <summary>
    /// Writes the enabled flag for one index; true goes out as 1 and false as 0.
    /// </summary>
    public class SetEthernetEnabledCommand : SetEthernetCommand
    {
        private readonly bool enabled;

        public SetEthernetEnabledCommand(int index, bool enabled) : base(index)
        {
            this.enabled = enabled;
        }

        public override string Serialize()
        {
            return string.Format("$eenset,{0},{1}\r\n", index, enabled ? "1" : "0");
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Ethernet {0} Enabled = {1}", index, enabled);
            }
        }
    }

    /// <summary>
    /// Writes the measurement point number for one index, unchanged and with no range check.
    /// </summary>
    public class SetEthernetMeasurementPointCommand : SetEthernetCommand
    {
        private readonly int measurementpoint;

        public SetEthernetMeasurementPointCommand(int index, int measurementpoint) : base(index)
        {
            this.measurementpoint = measurementpoint;
        }

        public override string Serialize()
        {
            return string.Format("$empset,{0},{1}\r\n", index, measurementpoint);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Ethernet {0} Measurement point = {1}", index, measurementpoint);
            }
        }
    }
    /// <summary>
    /// Writes the output rate for one index as an integer.
    /// </summary>
    public class SetEthernetOutputRateCommand : SetEthernetCommand
    {
        private readonly int rate;

        public SetEthernetOutputRateCommand(int index, int rate) : base(index)
        {
            this.rate = rate;
        }

        public override string Serialize()
        {
            return string.Format("$ertset,{0},{1}\r\n", index, rate);
        }

        public override string Text
        {
            get
            {
                // The Hz suffix appears only in this display text; the message itself carries just
                // the integer.
                return string.Format("Set Ethernet {0} Output Rate = {1}Hz", index, rate);
            }
        }
    }
    /// <summary>
    /// Writes the pause flag for one index as 1 or 0, under the same "eso" code that
    /// GetEthernetPauseCommand reads.
    /// </summary>
    public class SetEthernetPauseCommand : SetEthernetCommand
    {
        private readonly bool paused;

        public SetEthernetPauseCommand(int index, bool paused) : base(index)
        {
            this.paused = paused;
        }

        public override string Serialize()
        {
            return string.Format("$esoset,{0},{1}\r\n", index, paused ? "1" : "0");
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Ethernet {0} Paused = {1}", index, paused);
            }
        }
    }

    /// <summary>
    /// Writes the protocol for one index.
    /// </summary>
    public class SetEthernetProtocolCommand : SetEthernetCommand
    {
        private readonly Protocol protocol;

        public SetEthernetProtocolCommand(int index, Protocol protocol) : base(index)
        {
            this.protocol = protocol;
        }

        public override string Serialize()
        {
            // Sends the protocol's integer value, which GetEthernetProtocolCommand casts back to
            // Protocol.
            return string.Format("$eprset,{0},{1}\r\n", index, (int)protocol);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Ethernet {0} Protocol = {1}", index, UI.GetProtocolName(protocol));
            }
        }
    }
    /// <summary>
    /// Writes the address and port for one index.
    /// </summary>
    public class SetEthernetSocketCommand : SetEthernetCommand
    {
        private readonly string ip;
        private readonly int port;

        public SetEthernetSocketCommand(int index, string ip, int port) : base(index)
        {
            this.ip = ip;
            this.port = port;
        }

        public override string Serialize()
        {
            // The address is inserted as given between the index and the port, the same order
            // GetEthernetSocketCommand expects in its reply.
            return string.Format("$eipset,{0},{1},{2}\r\n", index, ip, port);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Ethernet {0} Address = {1}:{2}", index, ip, port);
            }
        }
    }
    /// <summary>
    /// Writes the type for one index.
    /// </summary>
    public class SetEthernetTypeCommand : SetEthernetCommand
    {
        private readonly EthernetType type;

        public SetEthernetTypeCommand(int index, EthernetType type) : base(index)
        {
            this.type = type;
        }

        public override string Serialize()
        {
            // The type goes out as its integer value, matching the cast in GetEthernetTypeCommand.
            return string.Format("$etpset,{0},{1}\r\n", index, (int)type);
        }

        public override string Text
        {
            get
            {
                return string.Format("Set Ethernet {0} Type = {1}", index, type);
            }
        }
    }
}
