// Stands in for the sensor (a hardware device): its command set, answering every get from the unit's state and storing every set.
using System;
using System.Collections.Generic;
using System.Globalization;
using SELROVIA.Input;
using SELROVIA.Shared;
using SELROVIA.Shared.Commands;
using SELROVIA.Shared.Commands.Ethernet;
using SELROVIA.Shared.Commands.Inputs;
using SELROVIA.Shared.Commands.MeasurementPoint;

namespace SELROVIA.Device
{
    /// <summary>
    /// Turns one received line (without its CRLF) into the reply line, or null for none. A get is
    /// answered with its "$xxxans" line. A set changes the state and gets no reply: DeviceModel's
    /// save loop only waits for its own write to complete and never reads an answer to a set, and
    /// RunSave clears the queue before it starts. A line with an unknown mnemonic, the wrong number
    /// of fields, a field that does not parse or a number out of range is an unknown command.
    /// </summary>
    public sealed class Responder
    {
        public const string UnknownCommand = "$errans, unknown command";

        private const string Locked = "$elians,0";

        /// <summary>Time ages report when the source has never been seen.</summary>
        private const int NoTime = 999999;

        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>The point the sensor itself sits at: heading aiding and crane encoders follow its motion.</summary>
        private static readonly MeasurementPointSettings Sensor = new MeasurementPointSettings();

        private readonly DeviceState state;

        private readonly Dictionary<string, Func<Session, string[], string>> commands;

        public Responder(DeviceState state)
        {
            this.state = state;
            commands = new Dictionary<string, Func<Session, string[], string>>(StringComparer.Ordinal);
            AddIdentity();
            AddUnit();
            AddMeasurementPoints();
            AddUarts();
            AddEthernets();
            AddCrane();
            AddAnalog();
        }

        /// <summary>
        /// Answers a line under the state's lock. While the unit is locked every line gets
        /// "$elians,0" except "$eliqry,&lt;password&gt;" with the right password, which unlocks
        /// this connection and gets no answer: the program's load loop then resends the query it
        /// was held on, and the next line it reads is that query's answer.
        /// </summary>
        public string Handle(Session session, string line)
        {
            var chunks = line.Split(',');
            lock (state.Sync)
            {
                if (chunks[0] == "$eliqry" && chunks.Length == 2)
                {
                    session.Unlocked |= chunks[1] == state.Password;
                    return session.Unlocked ? null : Locked;
                }

                if (!session.Unlocked)
                {
                    return Locked;
                }

                if (!commands.TryGetValue(chunks[0], out var command))
                {
                    return UnknownCommand;
                }

                try
                {
                    return command(session, chunks);
                }
                catch (FormatException)
                {
                    return UnknownCommand;
                }
                catch (OverflowException)
                {
                    return UnknownCommand;
                }
            }
        }

        #region Identity, network, password

        private void AddIdentity()
        {
            Get("$snrget", 1, c => "$snrans," + state.Serial);
            Get("$fwvget", 1, c => "$fwvans," + state.Firmware + "," + state.Build);
            Get("$hwvget", 1, c => "$hwvans," + state.Hardware);
            Get("$mdlget", 1, c => "$mdlans," + state.Model);
            Get("$cldget", 1, c => "$cldans," + state.CalibrationDate);

            // Under DHCP the current address is the one the client reached; a static one is the
            // address the unit was given.
            commands["$ipaget"] = (s, c) =>
            {
                Expect(c, 1);
                return "$ipaans," + (state.Dhcp ? s.LocalAddress : state.StaticIP);
            };
            Get("$ncfget", 1, c => state.Dhcp ? "$ncfans,1" : Join("$ncfans", "0", state.StaticIP, state.StaticGateway, state.StaticDns));
            commands["$ncfset"] = (s, c) =>
            {
                if (c.Length == 2 && c[1] == "1")
                {
                    state.Dhcp = true;
                    return null;
                }

                Expect(c, 5);
                if (c[1] != "0")
                {
                    throw new FormatException();
                }

                state.Dhcp = false;
                state.StaticIP = c[2];
                state.StaticGateway = c[3];
                state.StaticDns = c[4];
                return null;
            };

            // An empty password removes the protection; a new one locks the next connection.
            Get("$pwdget", 1, c => "$pwdans," + state.Password);
            Set("$pwdset", 2, c => state.Password = c[1]);
        }

        #endregion

        #region Unit settings, time, aiding, live data

        private void AddUnit()
        {
            // The link is TCP, not one of the unit's UART ports.
            Get("$spnget", 1, c => "$spnans,0");
            Get("$pswget", 1, c => Join("$pswans", (int)state.PortSwitch));
            Set("$pswset", 2, c => state.PortSwitch = Choice<PortType>(c[1]));

            Real("$kaa", () => state.KalmanAngularAcceleration, v => state.KalmanAngularAcceleration = v);
            Real("$kav", () => state.KalmanAngularVelocity, v => state.KalmanAngularVelocity = v);
            Real("$hfd", () => state.HeaveDamping, v => state.HeaveDamping = v);
            Real("$mhp", () => state.MaxHeavePeriod, v => state.MaxHeavePeriod = v);
            Real("$rof", () => state.RollOffset, v => state.RollOffset = v);
            Real("$pof", () => state.PitchOffset, v => state.PitchOffset = v);
            Real("$yof", () => state.YawOffset, v => state.YawOffset = v);
            Real("$cgx", () => state.CenterOfGravityX, v => state.CenterOfGravityX = v);
            Real("$cgy", () => state.CenterOfGravityY, v => state.CenterOfGravityY = v);
            Real("$cgz", () => state.CenterOfGravityZ, v => state.CenterOfGravityZ = v);

            Get("$ahcget", 1, c => Join("$ahcans", Flag(state.ActiveHeaveCompensation)));
            Set("$ahcset", 2, c => state.ActiveHeaveCompensation = Bool(c[1]));

            // With GPS aiding the unit tracks PPS and GPS, each seen within the last second; the
            // RTC age counts from the last time its clock was set, and time is stable after 10 s.
            Get("$tstget", 1, c =>
            {
                var up = state.Uptime;
                var mode = state.GpsAiding ? TimeTrackingMode.PPS | TimeTrackingMode.GPS : TimeTrackingMode.None;
                var pps = state.GpsAiding ? Fraction(up) : NoTime;
                var gps = state.GpsAiding ? Fraction(up + 0.25) : NoTime;
                var rtc = (state.Clock.Elapsed - state.ClockSetAt).TotalSeconds;
                return Join("$tstans", (int)mode, Number(pps, "0.000"), Number(gps, "0.000"), Number(rtc, "0.0"),
                    Flag(state.GpsAiding && up >= 10), "0", UnixSeconds(state.UnitTime));
            });
            Get("$utmget", 1, c => Join("$utmans", UnixSeconds(state.UnitTime), Flag(state.GpsAiding)));
            Set("$utmset", 3, c =>
            {
                var seconds = long.Parse(c[1], NumberStyles.Integer, Invariant);
                state.ClockOffset = Time.Epoch.AddSeconds(seconds) - DateTime.UtcNow;
                state.ClockSetAt = state.Clock.Elapsed;
                state.GpsAiding = Bool(c[2]);
            });

            Get("$gphokg", 1, c => Join("$gphoka", (int)state.AidingSource));
            Set("$gphoks", 2, c => state.AidingSource = Choice<ExternalInputAiding>(c[1]));

            // External heading and speed as a gyrocompass and a GPS would feed them, once a
            // second: the heading follows the vessel's yaw, the speed drifts around six knots.
            Get("$hdgqry", 1, c =>
            {
                var up = state.Uptime;
                var heading = Motion.Values(up, Sensor)[2];
                return Join("$hdgans", Number(heading, "0.0"), Number(Fraction(up), "0.00"), (int)state.AidingSource);
            });
            Get("$velqry", 1, c =>
            {
                var up = state.Uptime;
                var speed = 6.0 + 0.5 * Math.Sin(2 * Math.PI * up / 60);
                return Join("$velans", Number(speed, "0.00"), Number(Fraction(up + 0.5), "0.00"), (int)state.AidingSource);
            });

            // Each poll acknowledges and (re)starts the live frames of that point; Server sends
            // them while polls keep coming.
            commands["$pldget"] = (s, c) =>
            {
                Expect(c, 2);
                var mp = Int(c[1]);
                DeviceState.CheckIndex(mp, DeviceState.MeasurementPoints);
                s.LivePoint = mp;
                s.LastPoll = state.Clock.Elapsed;
                return Join("$pldans", mp);
            };
        }

        #endregion

        #region Measurement points

        private void AddMeasurementPoints()
        {
            PointFlag("$rhfget", "$rhfans", "$rhfset", p => p.RemoteHeaveFilter, (p, v) => p.RemoteHeaveFilter = v);
            PointFlag("$acfget", "$acfans", "$acfset", p => p.AccelerationsFilter, (p, v) => p.AccelerationsFilter = v);
            PointFlag("$inrget", "$inrans", "$inrset", p => p.InvertRoll, (p, v) => p.InvertRoll = v);
            PointFlag("$inpget", "$inpans", "$inpset", p => p.InvertPitch, (p, v) => p.InvertPitch = v);
            PointFlag("$inyget", "$inyans", "$inyset", p => p.InvertYaw, (p, v) => p.InvertYaw = v);
            PointFlag("$insurg", "$insura", "$insurs", p => p.InvertSurge, (p, v) => p.InvertSurge = v);
            PointFlag("$inswag", "$inswaa", "$inswas", p => p.InvertSway, (p, v) => p.InvertSway = v);
            PointFlag("$inhget", "$inhans", "$inhset", p => p.InvertHeave, (p, v) => p.InvertHeave = v);

            Get("$cosysg", 2, c => Join("$cosysa", c[1], (int)Point(c[1]).SystemCoordinates));
            Set("$cosyss", 3, c => Point(c[1]).SystemCoordinates = Choice<SystemCoordinates>(c[2]));
            Get("$rosshg", 2, c => Join("$rossha", c[1], (int)Point(c[1]).TranslationCoordinates));
            Set("$rosshs", 3, c => Point(c[1]).TranslationCoordinates = Choice<TranslationCoordinates>(c[2]));

            // The distance vector carries its point in the mnemonic: "$mp2get", "$mp2set,x,y,z".
            for (var i = 1; i <= DeviceState.MeasurementPoints; ++i)
            {
                var point = state.Points[i - 1];
                var answer = $"$mp{i}ans";
                Get($"$mp{i}get", 1, c => Join(answer, Number(point.X, "0.0000"), Number(point.Y, "0.0000"), Number(point.Z, "0.0000")));
                Set($"$mp{i}set", 4, c =>
                {
                    var x = Double(c[1]);
                    var y = Double(c[2]);
                    var z = Double(c[3]);
                    point.X = x;
                    point.Y = y;
                    point.Z = z;
                });
            }
        }

        private void PointFlag(string get, string answer, string set, Func<MeasurementPointSettings, bool> read, Action<MeasurementPointSettings, bool> write)
        {
            Get(get, 2, c => Join(answer, c[1], Flag(read(Point(c[1])))));
            Set(set, 3, c => write(Point(c[1]), Bool(c[2])));
        }

        #endregion

        #region UART ports

        private void AddUarts()
        {
            Get("$upiget", 2, c => Join("$upians", c[1], Uart(c[1]).OutputRate));
            Set("$upiset", 3, c => Uart(c[1]).OutputRate = Int(c[2]));
            Get("$prtget", 2, c => Join("$prtans", c[1], (int)Uart(c[1]).Protocol));
            Set("$prtset", 3, c => Uart(c[1]).Protocol = Choice<Protocol>(c[2]));
            Get("$urtget", 2, c => Join("$urtans", c[1], Uart(c[1]).BaudRate, (int)Uart(c[1]).Parity));
            Set("$urtset", 4, c =>
            {
                var uart = Uart(c[1]);
                var baudrate = Int(c[2]);
                uart.Parity = Choice<Parity>(c[3]);
                uart.BaudRate = baudrate;
            });
            Get("$ch2mpg", 2, c => Join("$ch2mpa", c[1], Uart(c[1]).MeasurementPoint));
            Set("$ch2mps", 3, c => Uart(c[1]).MeasurementPoint = PointNumber(c[2]));

            // The unit get carries a trailing field of its own ("$cpuget,2,0"); only the port counts.
            Get("$cpuget", 3, c => Join("$cpuans", c[1], Flag(Uart(c[1]).Custom.Unit)));
            AddCustom("$cp", "$cpv", index => Uart(index).Custom);
        }

        #endregion

        #region Ethernet and Modbus outputs

        private void AddEthernets()
        {
            Get("$eenget", 2, c => Join("$eenans", c[1], Flag(Eth(c[1]).Enabled)));
            Set("$eenset", 3, c => Eth(c[1]).Enabled = Bool(c[2]));
            Get("$estget", 2, c => Join("$estans", c[1], (int)Status(Eth(c[1]))));
            Get("$esoget", 2, c => Join("$esoans", c[1], Flag(Eth(c[1]).Paused)));
            Set("$esoset", 3, c => Eth(c[1]).Paused = Bool(c[2]));
            Get("$eprget", 2, c => Join("$eprans", c[1], (int)Eth(c[1]).Protocol));
            Set("$eprset", 3, c => Eth(c[1]).Protocol = Choice<Protocol>(c[2]));
            Get("$ertget", 2, c => Join("$ertans", c[1], Eth(c[1]).OutputRate));
            Set("$ertset", 3, c => Eth(c[1]).OutputRate = Int(c[2]));
            Get("$etpget", 2, c => Join("$etpans", c[1], (int)Eth(c[1]).Type));
            Set("$etpset", 3, c => Eth(c[1]).Type = Choice<EthernetType>(c[2]));
            Get("$empget", 2, c => Join("$empans", c[1], Eth(c[1]).MeasurementPoint));
            Set("$empset", 3, c => Eth(c[1]).MeasurementPoint = PointNumber(c[2]));
            Get("$eipget", 2, c => Join("$eipans", c[1], Eth(c[1]).IP, Eth(c[1]).Port));
            Set("$eipset", 4, c =>
            {
                var eth = Eth(c[1]);
                var port = Int(c[3]);
                eth.IP = c[2];
                eth.Port = port;
            });
            Get("$ecuget", 2, c => Join("$ecuans", c[1], Flag(Eth(c[1]).Custom.Unit)));
            AddCustom("$ec", "$ecv", index => Eth(index).Custom);

            Get("$efcget", 2, c => Join("$efcans", c[1], Eth(c[1]).ModbusFunction));
            Set("$efcset", 3, c => Eth(c[1]).ModbusFunction = Int(c[2]));
            Get("$euiget", 2, c => Join("$euians", c[1], Eth(c[1]).ModbusUnit));
            Set("$euiset", 3, c => Eth(c[1]).ModbusUnit = Int(c[2]));
            Get("$eraget", 2, c => Join("$eraans", c[1], Eth(c[1]).ModbusRegister));
            Set("$eraset", 3, c => Eth(c[1]).ModbusRegister = Int(c[2]));
            Get("$eheget", 2, c => Join("$eheans", c[1], Flag(Eth(c[1]).HandshakeEnabled)));
            Set("$eheset", 3, c => Eth(c[1]).HandshakeEnabled = Bool(c[2]));
            Get("$ehtget", 2, c => Join("$ehtans", c[1], Eth(c[1]).HandshakeTimeout));
            Set("$ehtset", 3, c => Eth(c[1]).HandshakeTimeout = Int(c[2]));
            Get("$eapget", 2, c => Join("$eapans", c[1], Eth(c[1]).ArpPeriod));
            Set("$eapset", 3, c => Eth(c[1]).ArpPeriod = Int(c[2]));
            Get("$eatget", 2, c => Join("$eatans", c[1], Eth(c[1]).ArpReplyTimeout));
            Set("$eatset", 3, c => Eth(c[1]).ArpReplyTimeout = Int(c[2]));
        }

        /// <summary>
        /// Link state from the output's settings: a UDP sender and a TCP server (with its client)
        /// run, a TCP client keeps retrying a peer that is not there (connecting for 7 s, then an
        /// error for 3 s), and a Modbus server waits idle for its master.
        /// </summary>
        private EthernetStatus Status(EthernetChannel eth)
        {
            if (!eth.Enabled || eth.Paused)
            {
                return EthernetStatus.Idle;
            }

            switch (eth.Type)
            {
                case EthernetType.Udp:
                case EthernetType.TcpServer:
                    return EthernetStatus.Connected;
                case EthernetType.TcpClient:
                    return state.Uptime % 10 < 7 ? EthernetStatus.Connecting : EthernetStatus.Error;
                default:
                    return EthernetStatus.Idle;
            }
        }

        #endregion

        #region Custom protocols

        /// <summary>
        /// The custom protocol commands shared by UART ports ("$cp..") and Ethernet outputs
        /// ("$ec.."): settings (line count), checksum, header, unit set, and the lines
        /// ("$cpv..", "$ecv..").
        /// </summary>
        private void AddCustom(string prefix, string line, Func<int, CustomProtocol> custom)
        {
            Get(prefix + "sget", 2, c => Join(prefix + "sans", c[1], custom(Int(c[1])).Count));
            Set(prefix + "sset", 3, c =>
            {
                var protocol = custom(Int(c[1]));
                var count = Int(c[2]);
                if (count < 0 || count > CustomProtocol.MaxLines)
                {
                    throw new FormatException();
                }

                protocol.Count = count;
            });
            Get(prefix + "cget", 2, c => Join(prefix + "cans", c[1], Flag(custom(Int(c[1])).Checksum)));
            Set(prefix + "cset", 3, c => custom(Int(c[1])).Checksum = Bool(c[2]));
            Get(prefix + "hget", 2, c => Join(prefix + "hans", c[1], custom(Int(c[1])).Header));
            Set(prefix + "hset", 3, c => custom(Int(c[1])).Header = c[2]);
            Set(prefix + "uset", 3, c => custom(Int(c[1])).Unit = Bool(c[2]));

            Get(line + "get", 3, c =>
            {
                var l = DeviceState.Line(custom(Int(c[1])), Int(c[2]));
                return Join(line + "ans", c[1], c[2], (int)l.Reference, l.DecimalPlaces, l.ZeroPadding, Flag(l.PlusSign),
                    l.Scale.ToString(Invariant), l.Shift.ToString(Invariant));
            });
            Set(line + "set", 9, c =>
            {
                var l = DeviceState.Line(custom(Int(c[1])), Int(c[2]));
                var reference = Choice<ReferenceVariable>(c[3]);
                var decimals = Int(c[4]);
                var padding = Int(c[5]);
                var plus = Bool(c[6]);
                var scale = float.Parse(c[7], NumberStyles.Float, Invariant);
                var shift = float.Parse(c[8], NumberStyles.Float, Invariant);
                l.Reference = reference;
                l.DecimalPlaces = decimals;
                l.ZeroPadding = padding;
                l.PlusSign = plus;
                l.Scale = scale;
                l.Shift = shift;
            });
        }

        #endregion

        #region Crane

        private void AddCrane()
        {
            // "$crnans" answers both: the query with the encoders' age and five values, a node get
            // with the node number and its nine settings.
            Get("$crnqry", 1, c =>
            {
                var up = state.Uptime;
                var fields = new List<object> { Number(Fraction(up * 10) / 10, "0.00") };
                for (var i = 0; i < DeviceState.CraneNodes; ++i)
                {
                    fields.Add(Number(Encoder(state.Nodes[i], i, up), "0.000"));
                }

                return Join("$crnans", fields.ToArray());
            });
            Get("$crnget", 2, c =>
            {
                var n = Node(c[1]);
                return Join("$crnans", c[1], Number(n.Direction1, "0.000"), Number(n.Direction2, "0.000"), Number(n.Direction3, "0.000"),
                    Number(n.Offset, "0.000"), Number(n.Distance1, "0.000"), Number(n.Distance2, "0.000"), Number(n.Distance3, "0.000"), (int)n.Type);
            });
            Set("$crnset", 10, c =>
            {
                var n = Node(c[1]);
                var values = new double[7];
                for (var i = 0; i < 7; ++i)
                {
                    values[i] = Double(c[i + 2]);
                }

                n.Type = Choice<CraneNodeType>(c[9]);
                n.Direction1 = values[0];
                n.Direction2 = values[1];
                n.Direction3 = values[2];
                n.Offset = values[3];
                n.Distance1 = values[4];
                n.Distance2 = values[5];
                n.Distance3 = values[6];
            });
        }

        /// <summary>
        /// A rotator's encoder reads its angle, swinging about its offset; a slider's its
        /// extension, within its first distance. The vessel's roll rocks them a little.
        /// </summary>
        private static double Encoder(CraneNode node, int index, double up)
        {
            var swing = Math.Sin(2 * Math.PI * up / (40 + 7 * index) + index);
            var roll = Motion.Values(up, Sensor)[0];
            if (node.Type == CraneNodeType.Rotator)
            {
                return node.Offset + 20 * swing + 0.1 * roll;
            }

            return node.Distance1 * (0.5 + 0.4 * swing);
        }

        #endregion

        #region Analog outputs

        private void AddAnalog()
        {
            Get("$aotget", 1, c => Join("$aotans", Flag(state.AnalogFitted)));
            Get("$aovget", 1, c => "$aovans," + state.AnalogVersion);
            Get("$aomget", 2, c => Join("$aomans", c[1], (int)state.AnalogModes[DeviceState.CheckIndex(Int(c[1]), DeviceState.AnalogChannels)]));
            Set("$aomset", 3, c => state.AnalogModes[DeviceState.CheckIndex(Int(c[1]), DeviceState.AnalogChannels)] = Choice<AnalogOutputMode>(c[2]));
        }

        #endregion

        #region Helpers

        private void Get(string mnemonic, int fields, Func<string[], string> answer)
        {
            commands[mnemonic] = (s, c) =>
            {
                Expect(c, fields);
                return answer(c);
            };
        }

        private void Set(string mnemonic, int fields, Action<string[]> store)
        {
            commands[mnemonic] = (s, c) =>
            {
                Expect(c, fields);
                store(c);
                return null;
            };
        }

        /// <summary>"$xxxget" / "$xxxans,value" / "$xxxset,value" for one double setting.</summary>
        private void Real(string prefix, Func<double> read, Action<double> write)
        {
            Get(prefix + "get", 1, c => prefix + "ans," + read().ToString(Invariant));
            Set(prefix + "set", 2, c => write(Double(c[1])));
        }

        private static void Expect(string[] chunks, int count)
        {
            if (chunks.Length != count)
            {
                throw new FormatException();
            }
        }

        private static string Join(string mnemonic, params object[] fields)
        {
            var parts = new string[fields.Length + 1];
            parts[0] = mnemonic;
            for (var i = 0; i < fields.Length; ++i)
            {
                parts[i + 1] = Convert.ToString(fields[i], Invariant);
            }

            return string.Join(",", parts);
        }

        private static string Number(double value, string format) => value.ToString(format, Invariant);

        private static string Flag(bool value) => value ? "1" : "0";

        private static double Fraction(double value) => value - Math.Floor(value);

        private static long UnixSeconds(DateTime utc) => (long)(utc - Time.Epoch).TotalSeconds;

        private static int Int(string text) => int.Parse(text, NumberStyles.Integer, Invariant);

        private static double Double(string text) => double.Parse(text, NumberStyles.Float, Invariant);

        /// <summary>Sets carry flags as "1" or "0".</summary>
        private static bool Bool(string text)
        {
            switch (text)
            {
                case "1": return true;
                case "0": return false;
                default: throw new FormatException();
            }
        }

        /// <summary>An enum setting, by its number; numbers the enum does not name are refused.</summary>
        private static T Choice<T>(string text) where T : struct, Enum
        {
            var number = Int(text);
            var value = (T)Enum.ToObject(typeof(T), number);
            if (!Enum.IsDefined(value) || Convert.ToInt32(value, Invariant) != number)
            {
                throw new FormatException();
            }

            return value;
        }

        private static int PointNumber(string text)
        {
            var mp = Int(text);
            DeviceState.CheckIndex(mp, DeviceState.MeasurementPoints);
            return mp;
        }

        private MeasurementPointSettings Point(string text) => state.Point(Int(text));

        private UartPort Uart(string text) => state.Uart(Int(text));

        private UartPort Uart(int port) => state.Uart(port);

        private EthernetChannel Eth(string text) => state.Ethernet(Int(text));

        private EthernetChannel Eth(int index) => state.Ethernet(index);

        private CraneNode Node(string text) => state.Node(Int(text));

        #endregion
    }
}
