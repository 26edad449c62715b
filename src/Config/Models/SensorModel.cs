/*
 * Mirrors the configuration and live status of one connected unit as bindable properties: four
 * serial ports, twenty Ethernet slots paired with twenty Modbus slots, four analog outputs, three
 * measurement points, five crane nodes and many scalar settings. Replies come in through
 * ParseCommands, which passes each completed command to ParseCommand to copy its values onto the
 * matching property or sub-model. Edits go back out through GetChangeSet, which walks the changed
 * names and yields Set commands, merging values the device takes together. The OnPropertyChanged
 * override keeps the active slot lists in step, rebuilds custom protocol lines and raises
 * dependent display properties.
 */
using SELROVIA.Config.Data;
using SELROVIA.Shared;
using SELROVIA.Shared.Commands;
using SELROVIA.Shared.Commands.Crane;
using SELROVIA.Shared.Commands.Ethernet;
using SELROVIA.Shared.Commands.Inputs;
using SELROVIA.Shared.Commands.MeasurementPoint;
using SELROVIA.Shared.Commands.Modbus;
using SELROVIA.Shared.Commands.Uart;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows.Media;
using Wpf.Ui.Common;

namespace SELROVIA.Config.Models
{
    /// <summary>
    /// Most settings go through the inherited GetText, GetBool, GetInteger and GetDouble accessors,
    /// each keyed by the property name. These are the same nameof strings that GetChangeSet matches
    /// changes against. Values shown only for display sit in fields or auto-properties instead, and
    /// are announced by hand.
    /// </summary>
    public class SensorModel : DataStore
    {

        public const int MAX_RH_LEN = 50;

        public static readonly Version FeatureCustomProtocolUnit = new Version(0, 1, 1, 0);

        public static readonly Version FeatureAiding = new Version(0, 0, 10, 12);

        public static readonly Version FeatureAnalog = new Version(0, 0, 19, 1);

        /// <summary>
        /// Sub-model arrays are filled once in the constructor and never replaced. Index 0 holds
        /// the model numbered 1, and GetUart, GetEth and the other helpers turn a 1-based device
        /// number into that index.
        /// </summary>
        private readonly UartModel[] uarts;

        private readonly EthernetModel[] eths;

        /// <summary>
        /// modbus[i] and eths[i] stand for the same numbered slot. OnPropertyChanged picks both
        /// with one index, and a GetEthernetStatusCommand writes its status into both.
        /// </summary>
        private readonly ModbusModel[] modbus;

        private readonly AnalogOutputModel[] analogs;

        private readonly MeasurementPointModel[] mps;

        private readonly CraneNodeModel[] cranenodes;

        /// <summary>
        /// Display panels for the three measurement points. After the constructor this class
        /// reaches them only through Values, and they take no part in parsing or change sets here.
        /// </summary>
        private readonly ValuesPanelModel[] values;

        /// <summary>
        /// timeModel, analogAvailable, analogAllSame, timeUTC and ip are plain fields rather than
        /// store entries, so the setters of their properties raise the change notifications
        /// themselves.
        /// </summary>
        private TimeModel timeModel;

        private bool analogAvailable;

        private bool analogAllSame;

        private string timeUTC;
        private string ip;

        /// <summary>
        /// Bindable lists of the slots that are currently enabled, split by type. An enabled slot
        /// whose Type is TcpModbus is listed through its ModbusModel in activeModbuses; any other
        /// enabled slot is listed through its EthernetModel in activeEthernets. Only
        /// OnPropertyChanged adds to them, and ParseCommands empties both before replaying replies.
        /// </summary>
        private readonly ObservableCollection<EthernetModel> activeEthernets;

        private readonly ObservableCollection<ModbusModel> activeModbuses;

        /// <summary>
        /// Builds every sub-model with a 1-based number and a reference back to this model. These
        /// counts fix the valid ranges for all Get helpers: ports 1 to 4, analog channels 1 to 4,
        /// crane nodes 1 to 5, measurement points 1 to 3, and Ethernet and Modbus slots 1 to 20.
        /// </summary>
        public SensorModel()
        {
            uarts = [new UartModel(1, this), new UartModel(2, this), new UartModel(3, this), new UartModel(4, this)];
            analogs = [new AnalogOutputModel(1, this), new AnalogOutputModel(2, this), new AnalogOutputModel(3, this), new AnalogOutputModel(4, this)];
            cranenodes = [new CraneNodeModel(1, this), new CraneNodeModel(2, this), new CraneNodeModel(3, this), new CraneNodeModel(4, this), new CraneNodeModel(5, this)];
            mps = [new MeasurementPointModel(1, this), new MeasurementPointModel(2, this), new MeasurementPointModel(3, this)];

            eths = new EthernetModel[20];
            modbus = new ModbusModel[20];

            // One loop creates both slot arrays, so Modbus slot n and Ethernet slot n carry the
            // same number n = x + 1. CanAddEthernets uses the same 20 as its limit.
            for (var x = 0; x < 20; x++)
            {
                modbus[x] = new ModbusModel(x + 1, this);
                eths[x] = new EthernetModel(x + 1, this);
            }

            values =
            [
                new ValuesPanelModel(1),
                new ValuesPanelModel(2),
                new ValuesPanelModel(3),
            ];

            // Panel expansion is restored from application settings at construction. The titles
            // are fixed strings, one per measurement point.
            values[0].IsExpanded = App.Settings.IsMP1Expanded;
            values[1].IsExpanded = App.Settings.IsMP2Expanded;
            values[2].IsExpanded = App.Settings.IsMP3Expanded;
            values[0].Title = $"MP - 1";
            values[1].Title = $"MP - 2";
            values[2].Title = $"MP - 3";

            activeEthernets = [];
            activeModbuses = [];
        }


        /// <summary>
        /// Intercepts every notification before passing it on to the base. Names beginning Uart_ or
        /// Ethernet_ carry a 1-based slot number as their second underscore-separated part; it is
        /// used to update the active lists or rebuild custom protocol lines. Several other names
        /// fan out into notifications for properties computed from them. Those dependent names go
        /// through base.OnPropertyChanged, which skips this dispatch. A call to
        /// this.OnPropertyChanged recurses once and falls through to the base.
        /// </summary>
        protected override void OnPropertyChanged(string p = null)
        {
            if (!string.IsNullOrEmpty(p))
            {
                // The name is split on underscores and its second part parsed as a 1-based slot,
                // so a name such as Ethernet_3_Enabled selects index 2. A prefixed name whose
                // second part is not a number makes int.Parse throw. A number outside 1 to 20, or
                // 1 to 4 for serial ports, makes the array access throw.
                var isethernet = p.StartsWith("Ethernet_");
                var isserial = p.StartsWith("Uart_");

                var ss = p.Split('_');
                var uart = 0;
                var eth = 0;

                if (isserial) uart = int.Parse(ss[1]) - 1;
                if (isethernet) eth = int.Parse(ss[1]) - 1;

                if (isethernet)
                {
                    // Both models of the slot are fetched because the slot's Type decides which of
                    // the two lists represents it.
                    var ethModel = eths[eth];
                    var modbusModel = modbus[eth];
                    // When Enabled changes, the slot joins or leaves the list chosen by its
                    // current Type. The Contains guards keep a repeated notification from adding
                    // the same model twice. Removing a model that is not listed just returns false
                    // in ObservableCollection. Example: enabling slot 5 with Type TcpModbus adds
                    // modbus[4] to activeModbuses and leaves activeEthernets alone.
                    if (p == ethModel.NameOfEnabled)
                    {
                        if (ethModel.Enabled)
                        {
                            if (ethModel.Type == EthernetType.TcpModbus)
                            {
                                if (!activeModbuses.Contains(modbusModel)) activeModbuses.Add(modbusModel);
                            }
                            else
                            {
                                if (!activeEthernets.Contains(ethModel))
                                {
                                    activeEthernets.Add(ethModel);
                                }
                            }
                        }
                        else
                        {
                            if (ethModel.Type == EthernetType.TcpModbus)
                            {
                                activeModbuses.Remove(modbusModel);
                            }
                            else
                            {
                                activeEthernets.Remove(ethModel);
                            }
                        }
                        // The combined count of the two lists may have changed, so the slot limit
                        // exposed by CanAddEthernets must be re-read.
                        OnPropertyChanged(nameof(CanAddEthernets));
                    }
                    else if (p == ethModel.NameOfType)
                    {
                        // A Type change moves an enabled slot from one list to the other. Changing
                        // from TcpModbus to another type adds ethModel to activeEthernets and
                        // drops modbusModel from activeModbuses. A disabled slot is in neither
                        // list, so its Type changes need no move.
                        if (ethModel.Enabled)
                        {
                            if (ethModel.Type == EthernetType.TcpModbus)
                            {
                                if (!activeModbuses.Contains(modbusModel)) activeModbuses.Add(modbusModel);
                                activeEthernets.Remove(ethModel);
                            }
                            else
                            {
                                if (!activeEthernets.Contains(ethModel)) activeEthernets.Add(ethModel);
                                activeModbuses.Remove(modbusModel);
                            }
                        }
                    }
                }

                // When a serial port's custom protocol Count no longer matches the number of lines
                // held in Variables, the line list is rebuilt from scratch. If the two already
                // agree nothing is touched, so the existing lines and their values stay.
                if (isserial && p == uarts[uart].CustomProtocol.NameOfCount)
                {
                    if (uarts[uart].CustomProtocol.Count != uarts[uart].CustomProtocol.Variables.Count)
                    {
                        uarts[uart].CustomProtocol.Variables.RaiseListChangedEvents = false;

                        uarts[uart].CustomProtocol.Variables.Clear();

                        for (var x = 0; x < uarts[uart].CustomProtocol.Count; x++)
                        {
                            uarts[uart].CustomProtocol.GetLine(x + 1);
                        }

                        uarts[uart].CustomProtocol.Variables.RaiseListChangedEvents = true;

                        uarts[uart].CustomProtocol.Variables.ResetBindings();
                    }
                }

                // The same rebuild for an Ethernet slot's custom protocol, indexed by the number
                // parsed from the Ethernet_ name.
                if (isethernet && p == eths[eth].CustomProtocol.NameOfCount)
                {
                    if (eths[eth].CustomProtocol.Count != eths[eth].CustomProtocol.Variables.Count)
                    {
                        eths[eth].CustomProtocol.Variables.RaiseListChangedEvents = false;

                        eths[eth].CustomProtocol.Variables.Clear();

                        for (var x = 0; x < eths[eth].CustomProtocol.Count; x++)
                        {
                            eths[eth].CustomProtocol.GetLine(x + 1);
                        }

                        eths[eth].CustomProtocol.Variables.RaiseListChangedEvents = true;

                        eths[eth].CustomProtocol.Variables.ResetBindings();
                    }
                }

                // Switching to DHCP calls the store's Remove for the three static address entries.
                // It then raises HasChanges and HasActiveChanges so views re-read them after the
                // removal. Turning DHCP off removes nothing.
                if (p == "IsDHCP" && IsDHCP)
                {
                    Remove("NetworkIP");
                    Remove("NetworkGateway");
                    Remove("NetworkDNS");

                    base.OnPropertyChanged("HasChanges");
                    base.OnPropertyChanged("HasActiveChanges");
                }
            }

            // Each centre of gravity axis is shown as a magnitude plus a pair of direction flags,
            // all computed from the one signed value. A change to that value is therefore fanned
            // out to all four names.
            if (p == nameof(CenterOfGravityX))
            {
                base.OnPropertyChanged(nameof(CenterOfGravityX));
                base.OnPropertyChanged(nameof(UICenterOfGravityX));
                base.OnPropertyChanged(nameof(IsCenterOfGravityXForward));
                base.OnPropertyChanged(nameof(IsCenterOfGravityXAft));
            }
            else if (p == nameof(CenterOfGravityY))
            {
                base.OnPropertyChanged(nameof(CenterOfGravityY));
                base.OnPropertyChanged(nameof(UICenterOfGravityY));
                base.OnPropertyChanged(nameof(IsCenterOfGravityYRight));
                base.OnPropertyChanged(nameof(IsCenterOfGravityYLeft));
            }
            else if (p == nameof(CenterOfGravityZ))
            {
                base.OnPropertyChanged(nameof(CenterOfGravityZ));
                base.OnPropertyChanged(nameof(UICenterOfGravityZ));
                base.OnPropertyChanged(nameof(IsCenterOfGravityZUp));
                base.OnPropertyChanged(nameof(IsCenterOfGravityZDown));
            }

            // The same fan-out for the three attitude offsets: the signed value, its magnitude for
            // display and its two direction flags.
            if (p == nameof(RollOffset))
            {
                base.OnPropertyChanged(nameof(RollOffset));
                base.OnPropertyChanged(nameof(UIRollOffset));
                base.OnPropertyChanged(nameof(IsRollOffsetStarboardUp));
                base.OnPropertyChanged(nameof(IsRollOffsetStarboardDown));
            }
            else if (p == nameof(PitchOffset))
            {
                base.OnPropertyChanged(nameof(PitchOffset));
                base.OnPropertyChanged(nameof(UIPitchOffset));
                base.OnPropertyChanged(nameof(IsPitchOffsetBowUp));
                base.OnPropertyChanged(nameof(IsPitchOffsetBowDown));
            }
            else if (p == nameof(YawOffset))
            {
                base.OnPropertyChanged(nameof(YawOffset));
                base.OnPropertyChanged(nameof(UIYawOffset));
                base.OnPropertyChanged(nameof(IsYawOffsetClockwise));
                base.OnPropertyChanged(nameof(IsYawOffsetCounterclockwise));
            }

            // HasValidNetworkInputs depends on exactly these three values; NetworkDNS plays no
            // part in the check.
            if (p == nameof(NetworkIP) || p == nameof(NetworkGateway) || p == nameof(IsDHCP))
            {
                base.OnPropertyChanged(nameof(HasValidNetworkInputs));
            }


            // HasBuildVersion is computed from BuildVersion, so it is re-raised whenever the
            // stored build text changes.
            if (p == nameof(BuildVersion))
            {
                base.OnPropertyChanged(nameof(HasBuildVersion));
            }

            // A mode change on any one of the four analog channels can change each aggregate flag,
            // so all of them are raised together.
            if (p == analogs[0].NameOfMode || p == analogs[1].NameOfMode || p == analogs[2].NameOfMode || p == analogs[3].NameOfMode)
            {
                base.OnPropertyChanged(nameof(AnalogAllSame));
                base.OnPropertyChanged(nameof(AnalogAllNotSame));
                base.OnPropertyChanged(nameof(AnalogAllDisabled));
                base.OnPropertyChanged(nameof(AnalogAllCurrent0_20));
                base.OnPropertyChanged(nameof(AnalogAllCurrent4_20));
                base.OnPropertyChanged(nameof(AnalogAllVoltage10));
                base.OnPropertyChanged(nameof(AnalogAllVoltage12));
            }

            // Invoke base implementation
            base.OnPropertyChanged(p);
        }

        /// <summary>
        /// Copies one reply onto this model. The command's runtime type picks the branch; branches
        /// are tested in order, only the first match is applied, and an unrecognised command
        /// changes nothing. Replies for ports, slots, channels, measurement points and crane nodes
        /// carry 1-based numbers that go through the Get helpers. A number outside the constructed
        /// range throws IndexOutOfRangeException.
        /// </summary>
        public void ParseCommand(Command cmd)
        {
            if (cmd is GetFirmwareVersionCommand version)
            {
                FirmwareVersion = version.FirmwareVersion;
                // Storing BuildVersion also feeds HasBuildVersion and the feature checks built on
                // it.
                BuildVersion = version.BuildVersion;
            }
            else if (cmd is GetHardwareVersionCommand hardware)
            {
                HardwareVersion = hardware.Version;
            }
            else if (cmd is GetModelCommand model)
            {
                // HasRTCTime is computed from Model, so it is raised by hand after the model name
                // arrives.
                Model = model.Model;

                OnPropertyChanged(nameof(HasRTCTime));
            }
            else if (cmd is GetSerialCommand serialcmd)
            {
                // Serial is assigned only when it differs from the reply, so an identical reply
                // leaves the store untouched.
                if (Serial != serialcmd.Serial)
                {
                    Serial = serialcmd.Serial;
                }
            }
            else if (cmd is GetCalibrationDateCommand calibration)
            {
                CalibrationDate = calibration.Date;
            }
            else if (cmd is GetIPCommand ipAddress)
            {
                IP = ipAddress.IP;
            }
            else if (cmd is GetSerialPortNumberCommand port)
            {
                PortNumber = port.Index;
            }
            else if (cmd is GetPortSwitchCommand portSwitch)
            {
                PortSwitch = portSwitch.Type;
            }
            else if (cmd is GetPasswordCommand password)
            {
                Password = password.Password;
            }
            else if (cmd is GetNetworkConfigCommand conf)
            {
                // The static address, gateway and DNS are copied only when the reply says DHCP is
                // off. With DHCP on, whatever static values are held stay as they are.
                IsDHCP = conf.IsDHCP;
                if (!conf.IsDHCP)
                {
                    NetworkIP = conf.IP;
                    NetworkGateway = conf.Gateway;
                    NetworkDNS = conf.DNS;
                }
            }
            else if (cmd is GetTimeStatisticsCommand time)
            {
                // The TimeModel is built from the whole reply. A reply without a date passes the
                // default value to ToIsoString through GetValueOrDefault rather than throwing.
                TimeAiding = new TimeModel(time);
                TimeUTC = Time.ToIsoString(time.Date.GetValueOrDefault());
            }
            else if (cmd is GetUnixTimeCommand unixTime)
            {
                GPSAiding = unixTime.GPSAiding;
            }
            else if (cmd is GetKalmanAngularAccelerationCommand kalmanAngularAcceleration)
            {
                KalmanAngularAcceleration = kalmanAngularAcceleration.Value;
            }
            else if (cmd is GetKalmanAngularVelocityCommand kalmanAngularVelocity)
            {
                KalmanAngularVelocity = kalmanAngularVelocity.Value;
            }
            else if (cmd is GetHeaveFilterDampingCommand heaveFilterDamping)
            {
                HeaveDamping = heaveFilterDamping.Value;
            }
            else if (cmd is GetMaxHeavePeriodCommand maxHeavePeriod)
            {
                MaxHeavePeriod = maxHeavePeriod.Value;
            }
            else if (cmd is GetRollOffsetCommand rollOffset)
            {
                RollOffset = rollOffset.Offset;
            }
            else if (cmd is GetPitchOffsetCommand pitchOffset)
            {
                PitchOffset = pitchOffset.Offset;
            }
            else if (cmd is GetYawOffsetCommand yawOffset)
            {
                YawOffset = yawOffset.Offset;
            }
            else if (cmd is GetCenterOfGravityXCommand centerOfGravityX)
            {
                CenterOfGravityX = centerOfGravityX.Value;
            }
            else if (cmd is GetCenterOfGravityYCommand centerOfGravityY)
            {
                CenterOfGravityY = centerOfGravityY.Value;
            }
            else if (cmd is GetCenterOfGravityZCommand centerOfGravityZ)
            {
                CenterOfGravityZ = centerOfGravityZ.Value;
            }
            else if (cmd is GetCraneActiveHeaveCompensationCommand activeHeaveCompensation)
            {
                ActiveHeaveCompensation = activeHeaveCompensation.Value;
            }
            else if (cmd is GetTranslationalCoordinatesCommand tco)
            {
                // Measurement point replies select their target with GetMP, so MeasurementPoint
                // must be 1 to 3.
                GetMP(tco.MeasurementPoint).TranslationalCoordinates = tco.Coordinates;
            }
            else if (cmd is GetSystemCoordinatesCommand syco)
            {
                GetMP(syco.MeasurementPoint).SystemCoordinates = syco.Coordinates;
            }
            else if (cmd is GetAidingInputSourceCommand ai)
            {
                AidingSource = ai.Aiding;
            }
            else if (cmd is GetHeadingQueryCommand heading)
            {
                // HeadingValue and HeadingAge are auto-properties with no notification of their
                // own. The reply therefore raises them, and the four display properties derived
                // from them, explicitly.
                HeadingValue = heading.Heading;
                HeadingAge = heading.Age;

                OnPropertyChanged(nameof(HeadingAge));
                OnPropertyChanged(nameof(HeadingValue));

                OnPropertyChanged(nameof(UIHeadingAge));
                OnPropertyChanged(nameof(UIHeadingValue));
                OnPropertyChanged(nameof(UIHeadingIcon));
                OnPropertyChanged(nameof(UIHeadingColor));
            }
            else if (cmd is GetVelocityQueryCommand velocity)
            {
                VelocityValue = velocity.Velocity;
                VelocityAge = velocity.Age;


                OnPropertyChanged(nameof(VelocityValue));
                OnPropertyChanged(nameof(VelocityAge));

                OnPropertyChanged(nameof(UIVelocityValue));
                OnPropertyChanged(nameof(UIVelocityAge));

                OnPropertyChanged(nameof(UIVelocityIcon));
                OnPropertyChanged(nameof(UIVelocityColor));
            }
            else if (cmd is GetAccelerationsFilterCommand filter)
            {
                GetMP(filter.MeasurementPoint).AccelerationsFilter = filter.Enabled;
            }
            else if (cmd is GetRemoteHeaveFilterCommand rfilter)
            {
                GetMP(rfilter.MeasurementPoint).RemoteHeaveFilter = rfilter.Enabled;
            }
            else if (cmd is GetInvertRollCommand invertRoll)
            {
                GetMP(invertRoll.MeasurementPoint).RollInversion = invertRoll.Inverted;
            }
            else if (cmd is GetInvertPitchCommand invertPitch)
            {
                GetMP(invertPitch.MeasurementPoint).PitchInversion = invertPitch.Inverted;
            }
            else if (cmd is GetInvertYawCommand invertYaw)
            {
                GetMP(invertYaw.MeasurementPoint).YawInversion = invertYaw.Inverted;
            }
            else if (cmd is GetInvertSurgeCommand invertSurge)
            {
                GetMP(invertSurge.MeasurementPoint).SurgeInversion = invertSurge.Inverted;
            }
            else if (cmd is GetInvertSwayCommand invertSway)
            {
                GetMP(invertSway.MeasurementPoint).SwayInversion = invertSway.Inverted;
            }
            else if (cmd is GetInvertHeaveCommand invertHeave)
            {
                GetMP(invertHeave.MeasurementPoint).HeaveInversion = invertHeave.Inverted;
            }
            else if (cmd is GetMeasurementPointDistanceVectorCommand distanceVector)
            {
                GetMP(distanceVector.MeasurementPoint).DistanceVectorX = distanceVector.X;
                GetMP(distanceVector.MeasurementPoint).DistanceVectorY = distanceVector.Y;
                GetMP(distanceVector.MeasurementPoint).DistanceVectorZ = distanceVector.Z;
            }
            else if (cmd is GetCraneNodeCommand node)
            {
                // Every field of a crane node arrives in one reply; Node must be 1 to 5.
                GetCraneNode(node.Node).Direction1 = node.Direction1;
                GetCraneNode(node.Node).Direction2 = node.Direction2;
                GetCraneNode(node.Node).Direction3 = node.Direction3;
                GetCraneNode(node.Node).Distance1 = node.Distance1;
                GetCraneNode(node.Node).Distance2 = node.Distance2;
                GetCraneNode(node.Node).Distance3 = node.Distance3;
                GetCraneNode(node.Node).Offset = node.Offset;
                GetCraneNode(node.Node).Type = node.Type;
            }
            else if (cmd is GetCraneQueryCommand query)
            {
                // CraneAge is an auto-property and is announced by hand. The same age is handed to
                // every node along with its encoder.
                CraneAge = query.Age;
                OnPropertyChanged(nameof(CraneAge));

                // Encoder x goes to node x + 1. A reply with more than five encoders throws when
                // GetCraneNode reaches node 6; one with fewer leaves the remaining nodes
                // unchanged.
                for (var x = 0; x < query.Encoders.Length; x++)
                {
                    GetCraneNode(x + 1).SetEncoder(query.Encoders[x], query.Age);
                }
            }
            else if (cmd is GetUartProtocolCommand protocol)
            {
                GetUart(protocol.Port).Protocol = protocol.Protocol;
            }
            else if (cmd is GetUartOutputRateCommand rate)
            {
                GetUart(rate.Port).OutputRate = rate.Rate;
            }
            else if (cmd is GetUartBaudRateCommand brate)
            {
                // Baud rate and parity arrive in one reply, just as GetChangeSet always sends them
                // together.
                GetUart(brate.Port).BaudRate = brate.BaudRate;
                GetUart(brate.Port).Parity = brate.Parity;
            }
            else if (cmd is GetMappingCommand map)
            {
                GetUart(map.Port).MeasurementPoint = map.MeasurementPoint;
            }
            else if (cmd is Shared.Commands.Uart.GetUartCustomProtocolSettingCommand uartSetting)
            {
                GetUart(uartSetting.Port).CustomProtocol.Count = uartSetting.Variables;
            }
            else if (cmd is Shared.Commands.Uart.GetUartCustomProtocolVariableCommand uartVariable)
            {
                // The reply's variable number picks the line through GetLine, and every formatting
                // field is copied onto that line, including the Variable number itself.
                var line = GetUart(uartVariable.Port).CustomProtocol.GetLine(uartVariable.Variable);
                line.Variable = uartVariable.Variable;
                line.Reference = uartVariable.Reference;
                line.ZeroPadding = uartVariable.ZeroPadding;
                line.DecimalPlaces = uartVariable.DecimalPlaces;
                line.Scale = uartVariable.Scale;
                line.Shift = uartVariable.Shift;
                line.PlusSign = uartVariable.PlusSign;
            }
            else if (cmd is Shared.Commands.Uart.GetUartCustomProtocolHeaderCommand uartHeader)
            {
                GetUart(uartHeader.Port).CustomProtocol.Header = uartHeader.Header;
            }
            else if (cmd is Shared.Commands.Uart.GetUartCustomProtocolChecksumCommand uartChecksum)
            {
                GetUart(uartChecksum.Port).CustomProtocol.Checksum = uartChecksum.Enabled;
            }
            else if (cmd is Shared.Commands.Uart.GetUartCustomProtocolUnitCommand uartUnit)
            {
                GetUart(uartUnit.Port).CustomProtocol.Unit = uartUnit.Unit;
            }
            else if (cmd is GetEthernetEnabledCommand enabled)
            {
                // This method never touches the active lists itself; they are changed only inside
                // OnPropertyChanged.
                GetEth(enabled.Index).Enabled = enabled.Enabled;
            }
            else if (cmd is GetEthernetStatusCommand estatus)
            {
                // A status reply for slot n is written to both Ethernet slot n and Modbus slot n,
                // and each is told to notify, because the slot appears in whichever active list
                // its Type selects.
                GetEth(estatus.Index).Status = estatus.Status;
                GetEth(estatus.Index).NotifyStatusChange();

                GetModbus(estatus.Index).Status = estatus.Status;
                GetModbus(estatus.Index).NotifyStatusChange();
            }
            else if (cmd is GetEthernetPauseCommand pause)
            {
                GetEth(pause.Index).Paused = pause.Paused;
            }
            else if (cmd is GetEthernetProtocolCommand eprotocol)
            {
                GetEth(eprotocol.Index).Protocol = eprotocol.Protocol;
            }
            else if (cmd is GetEthernetTypeCommand type)
            {
                GetEth(type.Index).Type = type.Type;
            }
            else if (cmd is GetEthernetOutputRateCommand erate)
            {
                GetEth(erate.Index).OutputRate = erate.OutputRate;
            }
            else if (cmd is GetEthernetMeasurementPointCommand emap)
            {
                GetEth(emap.Index).MeasurementPoint = emap.MeasurementPoint;
            }
            else if (cmd is GetEthernetSocketCommand socket)
            {
                GetEth(socket.Index).IP = socket.IP;
                GetEth(socket.Index).Port = socket.Port;
            }
            else if (cmd is GetModbusFunctionCommand func)
            {
                GetModbus(func.Index).Function = func.Func;
            }
            else if (cmd is GetModbusUnitCommand unit)
            {
                GetModbus(unit.Index).Unit = unit.Unit;
            }
            else if (cmd is GetModbusStartRegisterCommand reg)
            {
                GetModbus(reg.Index).Register = reg.Register;
            }
            else if (cmd is GetARPPeriodCommand arpPeriod)
            {
                GetModbus(arpPeriod.Index).ArpPeriod = arpPeriod.Period;
            }
            else if (cmd is GetARPReplyTimeoutCommand arpTo)
            {
                GetModbus(arpTo.Index).ArpReplyTimeout = arpTo.Timeout;
            }
            else if (cmd is GetModbusTcpHandshakeStatusCommand tcpHs)
            {
                GetModbus(tcpHs.Index).TcpHandshakeEnabled = tcpHs.Enabled;
            }
            else if (cmd is GetModbusTcpHandshakeTimeoutCommand tcpHsTo)
            {
                GetModbus(tcpHsTo.Index).TcpHandshakeTimeout = tcpHsTo.Timeout;
            }
            else if (cmd is GetEthernetCustomProtocolSettingCommand ethSetting)
            {
                GetEth(ethSetting.Index).CustomProtocol.Count = ethSetting.Variables;
            }
            else if (cmd is Shared.Commands.Uart.GetEthernetCustomProtocolVariableCommand ethVariable)
            {
                var line = GetEth(ethVariable.Port).CustomProtocol.GetLine(ethVariable.Variable);
                line.Variable = ethVariable.Variable;
                line.Reference = ethVariable.Reference;
                line.ZeroPadding = ethVariable.ZeroPadding;
                line.DecimalPlaces = ethVariable.DecimalPlaces;
                line.Scale = ethVariable.Scale;
                line.Shift = ethVariable.Shift;
                line.PlusSign = ethVariable.PlusSign;
            }
            else if (cmd is Shared.Commands.Uart.GetEthernetCustomProtocolHeaderCommand ethHeader)
            {
                GetEth(ethHeader.Index).CustomProtocol.Header = ethHeader.Header;
            }
            else if (cmd is GetEthernetCustomProtocolChecksumCommand ethChecksum)
            {
                GetEth(ethChecksum.Index).CustomProtocol.Checksum = ethChecksum.Enabled;
            }
            else if (cmd is GetEthernetCustomProtocolUnitCommand ethUnit)
            {
                GetEth(ethUnit.Index).CustomProtocol.Unit = ethUnit.Unit;
            }
            else if (cmd is GetAnalogTestCommand testAnalog)
            {
                // AnalogAvailable raises its own notification through its setter. AnalogVersion is
                // an auto-property and is raised by hand.
                AnalogAvailable = testAnalog.Available;
                OnPropertyChanged(nameof(AnalogVersion));
            }
            else if (cmd is GetAnalogChannelModeCommand chMode)
            {
                // Channel goes through GetAnalog, so it must be 1 to 4.
                GetAnalog(chMode.Channel).Mode = chMode.Mode;
            }
            else if (cmd is GetAnalogVersionCommand anaVer)
            {
                // AnalogVersion has no notifying setter, hence the explicit raise after the
                // assignment.
                AnalogVersion = anaVer.Version;
                OnPropertyChanged(nameof(AnalogVersion));
            }
        }

        /// <summary>
        /// Loads a full batch of replies. Both active lists are emptied first, then only commands
        /// whose State is Done are parsed, in the order given, so a later reply for the same
        /// setting overwrites an earlier one. Afterwards the analog sameness flag is recomputed
        /// from the parsed modes, and the slot limit is re-raised.
        /// </summary>
        public void ParseCommands(IEnumerable<Command> commands)
        {
            activeEthernets.Clear();
            activeModbuses.Clear();
            foreach (var cmd in commands)
            {
                // Commands in any other state are skipped without notice.
                if (cmd.State == CommandState.Done) ParseCommand(cmd);
            }

            // True when all four analog channels report the same mode, worked out from the parsed
            // modes; the field is set, as the setter's reset of every channel is for the user's tick.
            analogAllSame = analogs[0].Mode == analogs[1].Mode &&
                            analogs[0].Mode == analogs[2].Mode &&
                            analogs[0].Mode == analogs[3].Mode;
            // Both halves of the pair are raised because AnalogAllNotSame is only the negation of
            // the field just written.
            OnPropertyChanged(nameof(AnalogAllSame));
            OnPropertyChanged(nameof(AnalogAllNotSame));

            // The active lists may have been rebuilt during parsing, so the slot limit is re-read
            // once at the end.
            OnPropertyChanged(nameof(CanAddEthernets));
        }

        /// <summary>
        /// Convenience overload that passes null as the name to Changes.
        /// </summary>
        public IEnumerable<SetCommand> GetChangeSet() => GetChangeSet(null);

        /// <summary>
        /// Lazily turns each changed setting into a Set command. Names are matched against
        /// top-level property names, or against the NameOf strings of the sub-model that the prefix
        /// points to. Settings the device takes as a group are sent once with all current values:
        /// network config, distance vector, crane node, baud rate with parity, socket IP with port,
        /// and one custom protocol line. Their sibling names go on the ignore list. Values are read
        /// during enumeration, not when the method is called.
        /// </summary>
        public IEnumerable<SetCommand> GetChangeSet(string name)
        {
            // The ignore list belongs to one enumeration, so enumerating the result a second time
            // starts fresh and yields grouped commands again.
            var ignore = new List<string>();
            foreach (var change in Changes(name))
            {
                // Each prefix selects one kind of sub-model, and the second underscore part is
                // parsed as its 1-based number. Indexes for prefixes that do not match stay 0, so
                // lookups such as mps[mpindex] then read the first model and match only if the
                // change equals that model's name.
                var isuart = change.StartsWith("Uart_");
                var iseth = change.StartsWith("Ethernet_");
                var ismod = change.StartsWith("Modbus_");
                var ismp = change.StartsWith("MP_");
                var iscrn = change.StartsWith("CraneNode_");
                var isana = change.StartsWith("Analog_");

                var ss = change.Split('_');
                var uartindex = 0;
                var ethindex = 0;
                var mpindex = 0;
                var modindex = 0;
                var crnindex = 0;
                var anaindex = 0;
                // A custom protocol line name has five underscore parts, with CustomProtocol third
                // and the 1-based line number fourth. For example, Uart_2_CustomProtocol_3_Scale
                // gives uartindex 1 and customvariable 2.
                var iscustom = ss.Length == 5 && ss[2] == "CustomProtocol";
                var customvariable = 0;
                if (isuart) uartindex = int.Parse(ss[1]) - 1;
                if (iseth) ethindex = int.Parse(ss[1]) - 1;
                if (ismp) mpindex = int.Parse(ss[1]) - 1;
                if (ismod) modindex = int.Parse(ss[1]) - 1;
                if (iscrn) crnindex = int.Parse(ss[1]) - 1;
                if (isana) anaindex = int.Parse(ss[1]) - 1;
                if (iscustom) customvariable = int.Parse(ss[3]) - 1;

                // A name already covered by an earlier grouped command is skipped entirely; the
                // first name of a group to arrive is the one that sends it.
                if (!ignore.Contains(change))
                {
                    // Turning DHCP on sends the argument-free network command. Turning it off
                    // sends the full static set only when the inputs are valid, and then marks the
                    // three static names as handled. With invalid static inputs, no network
                    // command is produced at all.
                    if (change == nameof(IsDHCP))
                    {
                        if (IsDHCP)
                        {
                            yield return new SetNetworkConfigCommand();
                        }
                        else
                        {
                            if (HasValidNetworkInputs)
                            {
                                yield return new SetNetworkConfigCommand(NetworkIP, NetworkGateway, NetworkDNS);
                                ignore.Add(nameof(NetworkIP));
                                ignore.Add(nameof(NetworkGateway));
                                ignore.Add(nameof(NetworkDNS));
                            }
                        }
                    }
                    else if (change == nameof(NetworkIP))
                    {
                        // A changed static field sends the whole static set, but only while DHCP
                        // is off and every input is valid. The other static names and IsDHCP are
                        // then ignored, so the set goes out once. Example: IP and gateway both
                        // changed with DHCP off yields a single SetNetworkConfigCommand.
                        if (HasValidNetworkInputs)
                        {
                            if (!IsDHCP)
                            {
                                ignore.Add(nameof(IsDHCP));
                                ignore.Add(nameof(NetworkGateway));
                                ignore.Add(nameof(NetworkDNS));
                                yield return new SetNetworkConfigCommand(NetworkIP, NetworkGateway, NetworkDNS);
                            }
                        }
                    }
                    else if (change == nameof(NetworkGateway))
                    {
                        if (HasValidNetworkInputs)
                        {
                            if (!IsDHCP)
                            {
                                ignore.Add(nameof(IsDHCP));
                                ignore.Add(nameof(NetworkIP));
                                ignore.Add(nameof(NetworkDNS));
                                yield return new SetNetworkConfigCommand(NetworkIP, NetworkGateway, NetworkDNS);
                            }
                        }
                    }
                    else if (change == nameof(NetworkDNS))
                    {
                        if (HasValidNetworkInputs)
                        {
                            if (!IsDHCP)
                            {
                                ignore.Add(nameof(IsDHCP));
                                ignore.Add(nameof(NetworkIP));
                                ignore.Add(nameof(NetworkGateway));
                                yield return new SetNetworkConfigCommand(NetworkIP, NetworkGateway, NetworkDNS);
                            }
                        }
                    }
                    else if (change == nameof(Password))
                    {
                        yield return new SetPasswordCommand(Password);
                    }
                    else if (change == nameof(KalmanAngularAcceleration))
                    {
                        yield return new SetKalmanAngularAccelerationCommand(KalmanAngularAcceleration);
                    }
                    else if (change == nameof(KalmanAngularVelocity))
                    {
                        yield return new SetKalmanAngularVelocityCommand(KalmanAngularVelocity);
                    }

                    // A new if chain starts here, independent of the one above, so every change is
                    // also tested against these branches, including a change that already matched
                    // above.
                    if (change == nameof(HeaveDamping))
                    {
                        yield return new SetHeaveFilterDampingCommand(HeaveDamping);
                    }
                    else if (change == nameof(MaxHeavePeriod))
                    {
                        yield return new SetMaxHeavePeriodCommand(MaxHeavePeriod);
                    }
                    else if (change == nameof(RollOffset))
                    {
                        yield return new SetRollOffsetCommand(RollOffset);
                    }
                    else if (change == nameof(PitchOffset))
                    {
                        yield return new SetPitchOffsetCommand(PitchOffset);
                    }
                    else if (change == nameof(YawOffset))
                    {
                        yield return new SetYawOffsetCommand(YawOffset);
                    }
                    else if (change == nameof(AidingSource))
                    {
                        yield return new SetAidingInputSourceCommand(AidingSource);
                    }
                    else if (change == nameof(GPSAiding))
                    {
                        yield return new SetUnixTimeCommand(GPSAiding);
                    }
                    else if (change == nameof(CenterOfGravityX))
                    {
                        yield return new SetCenterOfGravityXCommand(CenterOfGravityX);
                    }
                    else if (change == nameof(CenterOfGravityY))
                    {
                        yield return new SetCenterOfGravityYCommand(CenterOfGravityY);
                    }
                    else if (change == nameof(CenterOfGravityZ))
                    {
                        yield return new SetCenterOfGravityZCommand(CenterOfGravityZ);
                    }
                    else if (change == nameof(ActiveHeaveCompensation))
                    {
                        yield return new SetCraneActiveHeaveCompensationCommand(ActiveHeaveCompensation);
                    }
                    else if (change == nameof(PortSwitch))
                    {
                        yield return new SetPortSwitchCommand(PortSwitch);
                    }
                    else if (change == mps[mpindex].NameOfAccelerationsFilter)
                    {
                        // Measurement point settings are sent one per point, addressed by that
                        // model's Index.
                        yield return new SetAccelerationsFilterCommand(mps[mpindex].Index, mps[mpindex].AccelerationsFilter);
                    }
                    else if (change == mps[mpindex].NameOfRemoteHeaveFilter)
                    {
                        yield return new SetRemoteHeaveFilterCommand(mps[mpindex].Index, mps[mpindex].RemoteHeaveFilter);
                    }
                    else if (change == mps[mpindex].NameOfTranslationalCoordinates)
                    {
                        yield return new SetTranslationalCoordinatesCommand(mps[mpindex].Index, mps[mpindex].TranslationalCoordinates);
                    }
                    else if (change == mps[mpindex].NameOfSystemCoordinates)
                    {
                        yield return new SetSystemCoordinatesCommand(mps[mpindex].Index, mps[mpindex].SystemCoordinates);
                    }
                    else if (change == mps[mpindex].NameOfRollInversion)
                    {
                        yield return new SetInvertRollCommand(mps[mpindex].Index, mps[mpindex].RollInversion);
                    }
                    else if (change == mps[mpindex].NameOfPitchInversion)
                    {
                        yield return new SetInvertPitchCommand(mps[mpindex].Index, mps[mpindex].PitchInversion);
                    }
                    else if (change == mps[mpindex].NameOfYawInversion)
                    {
                        yield return new SetInvertYawCommand(mps[mpindex].Index, mps[mpindex].YawInversion);
                    }
                    else if (change == mps[mpindex].NameOfSurgeInversion)
                    {
                        yield return new SetInvertSurgeCommand(mps[mpindex].Index, mps[mpindex].SurgeInversion);
                    }
                    else if (change == mps[mpindex].NameOfSwayInversion)
                    {
                        yield return new SetInvertSwayCommand(mps[mpindex].Index, mps[mpindex].SwayInversion);
                    }
                    else if (change == mps[mpindex].NameOfHeaveInversion)
                    {
                        yield return new SetInvertHeaveCommand(mps[mpindex].Index, mps[mpindex].HeaveInversion);
                    }
                    else if (change == mps[mpindex].NameOfDistanceVectorX)
                    {
                        // The distance vector is always sent with all three components, so
                        // changing only Y still sends the current X and Z. The other two names are
                        // ignored once one of them has been handled.
                        yield return new SetMeasurementPointDistanceVector(mps[mpindex].Index, mps[mpindex].DistanceVectorX, mps[mpindex].DistanceVectorY, mps[mpindex].DistanceVectorZ);
                        ignore.Add(mps[mpindex].NameOfDistanceVectorY);
                        ignore.Add(mps[mpindex].NameOfDistanceVectorZ);
                    }
                    else if (change == mps[mpindex].NameOfDistanceVectorY)
                    {
                        yield return new SetMeasurementPointDistanceVector(mps[mpindex].Index, mps[mpindex].DistanceVectorX, mps[mpindex].DistanceVectorY, mps[mpindex].DistanceVectorZ);
                        ignore.Add(mps[mpindex].NameOfDistanceVectorX);
                        ignore.Add(mps[mpindex].NameOfDistanceVectorZ);
                    }
                    else if (change == mps[mpindex].NameOfDistanceVectorZ)
                    {
                        yield return new SetMeasurementPointDistanceVector(mps[mpindex].Index, mps[mpindex].DistanceVectorX, mps[mpindex].DistanceVectorY, mps[mpindex].DistanceVectorZ);
                        ignore.Add(mps[mpindex].NameOfDistanceVectorX);
                        ignore.Add(mps[mpindex].NameOfDistanceVectorY);
                    }
                    else if (change == cranenodes[crnindex].NameOfDirection1 ||
                        change == cranenodes[crnindex].NameOfDirection2 || change == cranenodes[crnindex].NameOfDirection3 ||
                        change == cranenodes[crnindex].NameOfDistance1 || change == cranenodes[crnindex].NameOfDistance2 ||
                        change == cranenodes[crnindex].NameOfDistance3 || change == cranenodes[crnindex].NameOfOffset ||
                        change == cranenodes[crnindex].NameOfType)
                    {
                        // A change to any of a node's eight fields sends the whole node, with
                        // Offset placed before the three distances in the argument order. All
                        // eight names are then ignored, so a node with several edits goes out
                        // once.
                        yield return new SetCraneNodeCommand(
                            cranenodes[crnindex].Node,
                            cranenodes[crnindex].Direction1,
                            cranenodes[crnindex].Direction2,
                            cranenodes[crnindex].Direction3,
                            cranenodes[crnindex].Offset,
                            cranenodes[crnindex].Distance1,
                            cranenodes[crnindex].Distance2,
                            cranenodes[crnindex].Distance3,
                            cranenodes[crnindex].Type);
                        ignore.Add(cranenodes[crnindex].NameOfDirection1);
                        ignore.Add(cranenodes[crnindex].NameOfDirection2);
                        ignore.Add(cranenodes[crnindex].NameOfDirection3);
                        ignore.Add(cranenodes[crnindex].NameOfDistance1);
                        ignore.Add(cranenodes[crnindex].NameOfDistance2);
                        ignore.Add(cranenodes[crnindex].NameOfDistance3);
                        ignore.Add(cranenodes[crnindex].NameOfOffset);
                        ignore.Add(cranenodes[crnindex].NameOfType);
                    }
                    else if (change == uarts[uartindex].NameOfProtocol)
                    {
                        yield return new SetUartProtocolCommand(uarts[uartindex].Port, uarts[uartindex].Protocol);
                    }
                    else if (change == uarts[uartindex].NameOfOutputRate)
                    {
                        yield return new SetUartOutputRateCommand(uarts[uartindex].Port, uarts[uartindex].OutputRate);
                    }
                    else if (change == uarts[uartindex].NameOfBaudrate)
                    {
                        // Baud rate and parity form one command; whichever name comes first puts
                        // the other on the ignore list.
                        ignore.Add(uarts[uartindex].NameOfParity);
                        yield return new SetUartBaudRateCommand(uarts[uartindex].Port, uarts[uartindex].BaudRate, uarts[uartindex].Parity);
                    }
                    else if (change == uarts[uartindex].NameOfParity)
                    {
                        ignore.Add(uarts[uartindex].NameOfBaudrate);
                        yield return new SetUartBaudRateCommand(uarts[uartindex].Port, uarts[uartindex].BaudRate, uarts[uartindex].Parity);
                    }
                    else if (change == uarts[uartindex].NameOfMeasurementPoint)
                    {
                        yield return new SetMappingCommand(uarts[uartindex].Port, uarts[uartindex].MeasurementPoint);
                    }
                    else if (isuart & iscustom)
                    {
                        if (uarts[uartindex].CustomProtocol.Variables.Count > customvariable &&
                            (change == uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfVariable ||
                            change == uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfReference ||
                            change == uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfDecimalPlaces ||
                            change == uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfZeroPadding ||
                            change == uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfPlusSign ||
                            change == uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfScale ||
                            change == uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfShift))
                        {
                            ignore.Add(uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfVariable);
                            ignore.Add(uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfReference);
                            ignore.Add(uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfDecimalPlaces);
                            ignore.Add(uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfZeroPadding);
                            ignore.Add(uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfPlusSign);
                            ignore.Add(uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfScale);
                            ignore.Add(uarts[uartindex].CustomProtocol.Variables[customvariable].NameOfShift);
                            // Scale and Shift are narrowed to float for the command, so any
                            // precision beyond float is lost in what is sent.
                            yield return new Shared.Commands.Uart.SetUartCustomProtocolVariableCommand(
                                uarts[uartindex].Port,
                                 uarts[uartindex].CustomProtocol.Variables[customvariable].Variable,
                                 uarts[uartindex].CustomProtocol.Variables[customvariable].Reference,
                                 uarts[uartindex].CustomProtocol.Variables[customvariable].DecimalPlaces,
                                 uarts[uartindex].CustomProtocol.Variables[customvariable].ZeroPadding,
                                 uarts[uartindex].CustomProtocol.Variables[customvariable].PlusSign,
                                 (float)uarts[uartindex].CustomProtocol.Variables[customvariable].Scale,
                                 (float)uarts[uartindex].CustomProtocol.Variables[customvariable].Shift);
                        }
                    }
                    else if (isuart && change == uarts[uartindex].CustomProtocol.NameOfCount)
                    {
                        // Count, Checksum, Header and Unit of a serial custom protocol each go as
                        // their own command, addressed by Port.
                        yield return new Shared.Commands.Uart.SetUartCustomProtocolSettingCommand(
                          uarts[uartindex].Port,
                           uarts[uartindex].CustomProtocol.Count);
                    }
                    else if (isuart && change == uarts[uartindex].CustomProtocol.NameOfChecksum)
                    {
                        yield return new Shared.Commands.Uart.SetUartCustomProtocolChecksumCommand(
                          uarts[uartindex].Port,
                          uarts[uartindex].CustomProtocol.Checksum);
                    }
                    else if (isuart && change == uarts[uartindex].CustomProtocol.NameOfHeader)
                    {
                        yield return new Shared.Commands.Uart.SetUartCustomProtocolHeaderCommand(
                          uarts[uartindex].Port,
                          uarts[uartindex].CustomProtocol.Header);
                    }
                    else if (isuart && change == uarts[uartindex].CustomProtocol.NameOfUnit)
                    {
                        yield return new Shared.Commands.Uart.SetUartCustomProtocolUnitCommand(
                          uarts[uartindex].Port,
                          uarts[uartindex].CustomProtocol.Unit);
                    }
                    else if (change == eths[ethindex].NameOfType)
                    {
                        // Ethernet slot settings follow the serial pattern but are addressed by
                        // the slot's Index.
                        yield return new SetEthernetTypeCommand(eths[ethindex].Index, eths[ethindex].Type);
                    }
                    else if (change == eths[ethindex].NameOfOutputRate)
                    {
                        yield return new SetEthernetOutputRateCommand(eths[ethindex].Index, eths[ethindex].OutputRate);
                    }
                    else if (change == eths[ethindex].NameOfProtocol)
                    {
                        yield return new SetEthernetProtocolCommand(eths[ethindex].Index, eths[ethindex].Protocol);
                    }
                    else if (change == eths[ethindex].NameOfMeasurementPoint)
                    {
                        yield return new SetEthernetMeasurementPointCommand(eths[ethindex].Index, eths[ethindex].MeasurementPoint);
                    }
                    else if (change == eths[ethindex].NameOfEnabled)
                    {
                        yield return new SetEthernetEnabledCommand(eths[ethindex].Index, eths[ethindex].Enabled);
                    }
                    else if (change == eths[ethindex].NameOfPaused)
                    {
                        yield return new SetEthernetPauseCommand(eths[ethindex].Index, eths[ethindex].Paused);
                    }
                    else if (change == eths[ethindex].NameOfIP)
                    {
                        // The IP and port of a slot form one socket command, grouped the same way
                        // as baud rate and parity.
                        ignore.Add(eths[ethindex].NameOfPort);
                        yield return new SetEthernetSocketCommand(eths[ethindex].Index, eths[ethindex].IP, eths[ethindex].Port);
                    }
                    else if (change == eths[ethindex].NameOfPort)
                    {
                        ignore.Add(eths[ethindex].NameOfIP);
                        yield return new SetEthernetSocketCommand(eths[ethindex].Index, eths[ethindex].IP, eths[ethindex].Port);
                    }
                    else if (iseth & iscustom)
                    {
                        // The same bounds check and seven-name grouping as the serial protocol
                        // lines.
                        if (eths[ethindex].CustomProtocol.Variables.Count > customvariable &&
                          (change == eths[ethindex].CustomProtocol.Variables[customvariable].NameOfVariable ||
                          change == eths[ethindex].CustomProtocol.Variables[customvariable].NameOfReference ||
                          change == eths[ethindex].CustomProtocol.Variables[customvariable].NameOfDecimalPlaces ||
                          change == eths[ethindex].CustomProtocol.Variables[customvariable].NameOfZeroPadding ||
                          change == eths[ethindex].CustomProtocol.Variables[customvariable].NameOfPlusSign ||
                          change == eths[ethindex].CustomProtocol.Variables[customvariable].NameOfScale ||
                          change == eths[ethindex].CustomProtocol.Variables[customvariable].NameOfShift))
                        {
                            ignore.Add(eths[ethindex].CustomProtocol.Variables[customvariable].NameOfVariable);
                            ignore.Add(eths[ethindex].CustomProtocol.Variables[customvariable].NameOfReference);
                            ignore.Add(eths[ethindex].CustomProtocol.Variables[customvariable].NameOfDecimalPlaces);
                            ignore.Add(eths[ethindex].CustomProtocol.Variables[customvariable].NameOfZeroPadding);
                            ignore.Add(eths[ethindex].CustomProtocol.Variables[customvariable].NameOfPlusSign);
                            ignore.Add(eths[ethindex].CustomProtocol.Variables[customvariable].NameOfScale);
                            ignore.Add(eths[ethindex].CustomProtocol.Variables[customvariable].NameOfShift);
                            yield return new Shared.Commands.Uart.SetEthernetCustomProtocolVariableCommand(
                                eths[ethindex].Index,
                                 eths[ethindex].CustomProtocol.Variables[customvariable].Variable,
                                 eths[ethindex].CustomProtocol.Variables[customvariable].Reference,
                                 eths[ethindex].CustomProtocol.Variables[customvariable].DecimalPlaces,
                                 eths[ethindex].CustomProtocol.Variables[customvariable].ZeroPadding,
                                 eths[ethindex].CustomProtocol.Variables[customvariable].PlusSign,
                                 (float)eths[ethindex].CustomProtocol.Variables[customvariable].Scale,
                                 (float)eths[ethindex].CustomProtocol.Variables[customvariable].Shift);
                        }
                    }
                    else if (iseth && change == eths[ethindex].CustomProtocol.NameOfCount)
                    {
                        yield return new Shared.Commands.Uart.SetEthernetCustomProtocolSettingCommand(
                          eths[ethindex].Index,
                           eths[ethindex].CustomProtocol.Count);
                    }
                    else if (iseth && change == eths[ethindex].CustomProtocol.NameOfChecksum)
                    {
                        yield return new Shared.Commands.Uart.SetEthernetCustomProtocolChecksumCommand(
                          eths[ethindex].Index,
                          eths[ethindex].CustomProtocol.Checksum);
                    }
                    else if (iseth && change == eths[ethindex].CustomProtocol.NameOfHeader)
                    {
                        yield return new Shared.Commands.Uart.SetEthernetCustomProtocolHeaderCommand(
                          eths[ethindex].Index,
                          eths[ethindex].CustomProtocol.Header);
                    }
                    else if (iseth && change == eths[ethindex].CustomProtocol.NameOfUnit)
                    {
                        yield return new SetEthernetCustomProtocolUnitCommand(
                          eths[ethindex].Index,
                          eths[ethindex].CustomProtocol.Unit);
                    }
                    else if (change == modbus[modindex].NameOfFunction)
                    {
                        // Modbus settings are addressed by the Modbus slot's Index, and each goes
                        // as its own command.
                        yield return new SetModbusFunctionCommand(modbus[modindex].Index, modbus[modindex].Function);
                    }
                    else if (change == modbus[modindex].NameOfUnit)
                    {
                        yield return new SetModbusUnitCommand(modbus[modindex].Index, modbus[modindex].Unit);
                    }
                    else if (change == modbus[modindex].NameOfRegister)
                    {
                        yield return new SetModbusStartRegisterCommand(modbus[modindex].Index, modbus[modindex].Register);
                    }
                    else if (change == modbus[modindex].NameOfArpPeriod)
                    {
                        yield return new SetARPPeriodCommand(modbus[modindex].Index, modbus[modindex].ArpPeriod);
                    }
                    else if (change == modbus[modindex].NameOfArpReplyTimeout)
                    {
                        yield return new SetARPReplyTimeoutCommand(modbus[modindex].Index, modbus[modindex].ArpReplyTimeout);
                    }
                    else if (change == modbus[modindex].NameOfTcpHandshakeEnabled)
                    {
                        yield return new SetModbusTcpHandshakeStatusCommand(modbus[modindex].Index, modbus[modindex].TcpHandshakeEnabled);
                    }
                    else if (change == modbus[modindex].NameOfTcpHandshakeTimeout)
                    {
                        yield return new SetModbusTcpHandshakeTimeoutCommand(modbus[modindex].Index, modbus[modindex].TcpHandshakeTimeout);
                    }
                    else if (change == analogs[anaindex].NameOfMode)
                    {
                        // Each analog channel's mode is sent separately, so setting all four
                        // through an AnalogAll property yields four commands.
                        yield return new SetAnalogChannelModeCommand(analogs[anaindex].Index, analogs[anaindex].Mode);
                    }



                }
            }
        }

        /// <summary>
        /// Model feeds HasRTCTime, which ParseCommand raises after storing a new model name.
        /// </summary>
        public string Model { get => GetText(nameof(Model), ""); set => SetText(nameof(Model), value); }

        /// <summary>
        /// Gets or sets the firmware version of the SELROVIA unit.
        /// </summary>
        public string FirmwareVersion { get => GetText(nameof(FirmwareVersion), ""); set => SetText(nameof(FirmwareVersion), value); }


        /// <summary>
        /// Gets or sets the hardware version of the SELROVIA unit.
        /// </summary>
        public string HardwareVersion { get => GetText(nameof(HardwareVersion), ""); set => SetText(nameof(HardwareVersion), value); }

        public Version BuildVersion
        {
            get => Version.TryParse(GetText(nameof(BuildVersion), "0.0.0.0"), out var v) ? v : new Version(0, 0, 0, 0);
            set => SetText(nameof(BuildVersion), value.ToString());
        }

        public bool HasBuildVersion => BuildVersion.Major != 0 || BuildVersion.Minor != 0 || BuildVersion.Build != 0 || BuildVersion.Revision != 0;


        /// <summary>
        /// Auto-property, so code that changes it must raise the notification itself, as
        /// ParseCommand does.
        /// </summary>
        public string AnalogVersion { get; set; }

        /// <summary>
        /// Held in a field and announced by its own setter; the analog test reply sets it.
        /// </summary>
        public bool AnalogAvailable
        {
            get => analogAvailable;
            set
            {
                analogAvailable = value;
                OnPropertyChanged(nameof(AnalogAvailable));
            }
        }

        /// <summary>
        /// Setting true puts all four channels into Disabled before storing the flag, so a common
        /// mode starts from a known state. Setting false leaves the channels as they are.
        /// </summary>
        public bool AnalogAllSame
        {
            get => analogAllSame;
            set
            {
                if (value)
                {
                    analogs[0].Mode = AnalogOutputMode.Disabled;
                    analogs[1].Mode = AnalogOutputMode.Disabled;
                    analogs[2].Mode = AnalogOutputMode.Disabled;
                    analogs[3].Mode = AnalogOutputMode.Disabled;
                }
                analogAllSame = value;
                OnPropertyChanged(nameof(AnalogAllSame));
                OnPropertyChanged(nameof(AnalogAllNotSame));
            }
        }

        /// <summary>
        /// Inverse view of AnalogAllSame for a second radio button; writing true here sets
        /// AnalogAllSame to false.
        /// </summary>
        public bool AnalogAllNotSame
        {
            get => !AnalogAllSame;
            set => AnalogAllSame = !value;
        }

        /// <summary>
        /// True only when every channel is Disabled. Writing false is ignored, so only the checked
        /// radio button acts; writing true sets all four channels.
        /// </summary>
        public bool AnalogAllDisabled
        {
            get => (analogs[0].Mode == AnalogOutputMode.Disabled && analogs[1].Mode == AnalogOutputMode.Disabled && analogs[2].Mode == AnalogOutputMode.Disabled && analogs[3].Mode == AnalogOutputMode.Disabled);
            set
            {
                if (!value) return;
                analogs[0].Mode = AnalogOutputMode.Disabled;
                analogs[1].Mode = AnalogOutputMode.Disabled;
                analogs[2].Mode = AnalogOutputMode.Disabled;
                analogs[3].Mode = AnalogOutputMode.Disabled;
            }
        }

        /// <summary>
        /// The same all-or-none pattern for Current4_20, and likewise for the three properties
        /// below. For example, modes Current4_20, Current4_20, Voltage10, Current4_20 read false.
        /// </summary>
        public bool AnalogAllCurrent4_20
        {
            get => (analogs[0].Mode == AnalogOutputMode.Current4_20 && analogs[1].Mode == AnalogOutputMode.Current4_20 && analogs[2].Mode == AnalogOutputMode.Current4_20 && analogs[3].Mode == AnalogOutputMode.Current4_20);
            set
            {
                if (!value) return;
                analogs[0].Mode = AnalogOutputMode.Current4_20;
                analogs[1].Mode = AnalogOutputMode.Current4_20;
                analogs[2].Mode = AnalogOutputMode.Current4_20;
                analogs[3].Mode = AnalogOutputMode.Current4_20;
            }
        }

        public bool AnalogAllCurrent0_20
        {
            get => (analogs[0].Mode == AnalogOutputMode.Current0_20 && analogs[1].Mode == AnalogOutputMode.Current0_20 && analogs[2].Mode == AnalogOutputMode.Current0_20 && analogs[3].Mode == AnalogOutputMode.Current0_20);
            set
            {
                if (!value) return;
                analogs[0].Mode = AnalogOutputMode.Current0_20;
                analogs[1].Mode = AnalogOutputMode.Current0_20;
                analogs[2].Mode = AnalogOutputMode.Current0_20;
                analogs[3].Mode = AnalogOutputMode.Current0_20;
            }
        }

        public bool AnalogAllVoltage10
        {
            get => (analogs[0].Mode == AnalogOutputMode.Voltage10 && analogs[1].Mode == AnalogOutputMode.Voltage10 && analogs[2].Mode == AnalogOutputMode.Voltage10 && analogs[3].Mode == AnalogOutputMode.Voltage10);
            set
            {
                if (!value) return;
                analogs[0].Mode = AnalogOutputMode.Voltage10;
                analogs[1].Mode = AnalogOutputMode.Voltage10;
                analogs[2].Mode = AnalogOutputMode.Voltage10;
                analogs[3].Mode = AnalogOutputMode.Voltage10;
            }
        }

        public bool AnalogAllVoltage12
        {
            get => (analogs[0].Mode == AnalogOutputMode.Voltage12 && analogs[1].Mode == AnalogOutputMode.Voltage12 && analogs[2].Mode == AnalogOutputMode.Voltage12 && analogs[3].Mode == AnalogOutputMode.Voltage12);
            set
            {
                if (!value) return;
                analogs[0].Mode = AnalogOutputMode.Voltage12;
                analogs[1].Mode = AnalogOutputMode.Voltage12;
                analogs[2].Mode = AnalogOutputMode.Voltage12;
                analogs[3].Mode = AnalogOutputMode.Voltage12;
            }
        }

        public bool HasCustomUnitFeature => HasBuildVersion && BuildVersion >= FeatureCustomProtocolUnit;

        public bool HasTimeAiding => HasBuildVersion && BuildVersion >= FeatureAiding;

        /// <summary>
        /// Held in a field and replaced as a whole by each time statistics reply.
        /// </summary>
        public TimeModel TimeAiding
        {
            get => timeModel;
            set
            {
                timeModel = value;
                OnPropertyChanged(nameof(TimeAiding));
            }
        }

        /// <summary>
        /// Gets or sets a value representing whether GPS time should be enabled as the time source for the SELROVIA when set to UTC mode.
        /// </summary>
        public bool GPSAiding { get => GetBool(nameof(GPSAiding), false); set => SetBool(nameof(GPSAiding), value); }

        /// <summary>
        /// False when the build lacks time aiding. Otherwise true, unless the model name's second
        /// dash-separated part equals one of the four listed strings. Names that are empty, contain
        /// no dash, or give fewer than two non-empty parts count as having the clock.
        /// </summary>
        public bool HasRTCTime
        {
            get
            {
                if (!HasTimeAiding) return false;
                var model = Model;

                if (string.IsNullOrEmpty(model)) return true;
                if (!model.Contains("-")) return true;

                // Empty parts are dropped. A name like -008 gives the single part 008 and stays
                // true, while A-008-B gives 008 as its second part and returns false.
                var parts = model.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2) return true;
                var number = parts[1];
                if (number == "008" || number == "007" || number == "028" || number == "027") return false;
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the serial number of the SELROVIA unit.
        /// </summary>
        public string Serial { get => GetText(nameof(Serial), ""); set => SetText(nameof(Serial), value); }

        /// <summary>
        /// Held in a field as text already formatted by ParseCommand.
        /// </summary>
        public string TimeUTC
        {
            get => timeUTC;
            set
            {
                timeUTC = value;
                OnPropertyChanged(nameof(TimeUTC));
            }
        }

        /// <summary>
        /// Null and empty mean different things here: null marks an unprotected system, and an
        /// empty string a protected one with no password text.
        /// </summary>
        public string Password { get => GetText(nameof(Password), null); set => SetText(nameof(Password), value); }

        /// <summary>
        /// Reads -1 while no port number is held.
        /// </summary>
        public int PortNumber { get => GetInteger(nameof(PortNumber), -1); set => SetInteger(nameof(PortNumber), value); }

        public PortType PortSwitch { get => (PortType)GetInteger(nameof(PortSwitch), 0); set => SetInteger(nameof(PortSwitch), (int)value); }

        /// <summary>
        /// Derived from Password alone. Turning protection on replaces any held password with an
        /// empty string, and turning it off sets null; both radio properties are then raised.
        /// </summary>
        public bool IsProtectedSystem
        {
            get => Password != null;
            set
            {
                if (value) Password = "";
                else Password = null;

                OnPropertyChanged(nameof(IsProtectedSystem));
                OnPropertyChanged(nameof(IsUnprotectedSystem));
            }
        }

        /// <summary>
        /// False for both null and empty, so it is false right after protection is switched on.
        /// </summary>
        public bool HasPassword
        {
            get
            {
                if (string.IsNullOrEmpty(Password)) return false;
                return true;
            }
        }

        public bool IsUnprotectedSystem { get => !IsProtectedSystem; set => IsProtectedSystem = !value; }

        /// <summary>
        /// The setter also raises the two static-mode properties derived from this flag.
        /// </summary>
        public bool IsDHCP
        {
            get => GetBool(nameof(IsDHCP), false);
            set
            {
                SetBool(nameof(IsDHCP), value);
                OnPropertyChanged(nameof(IsStaticNetwork));
                OnPropertyChanged(nameof(IsStaticEnabled));
            }
        }

        /// <summary>
        /// Inverse of IsDHCP for a second radio button; writing it writes IsDHCP.
        /// </summary>
        public bool IsStaticNetwork { get => !IsDHCP; set => IsDHCP = !value; }

        public bool IsStaticEnabled => !IsDHCP;

        /// <summary>
        /// The address reported by the IP reply, held outside the store; NetworkIP is the separate
        /// static setting that gets sent.
        /// </summary>
        public string IP
        {
            get => ip;
            set
            {
                ip = value;
                OnPropertyChanged(nameof(IP));
            }
        }

        public string NetworkIP { get => GetText(nameof(NetworkIP), ""); set => SetText(nameof(NetworkIP), value); }

        public string NetworkGateway { get => GetText(nameof(NetworkGateway), ""); set => SetText(nameof(NetworkGateway), value); }

        public bool HasValidNetworkInputs
        {
            get
            {
                if (IsDHCP) return true;
                if (string.IsNullOrEmpty(NetworkIP) || string.IsNullOrEmpty(NetworkGateway)) return false;
                var ips = NetworkIP.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                var gws = NetworkGateway.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                if (ips.Length != 4 || gws.Length != 4) return false;
                if (!IPAddress.TryParse(NetworkIP, out var _) || !IPAddress.TryParse(NetworkGateway, out var _)) return false;
                return true;
            }
        }

        /// <summary>
        /// Sent along with the static address, but not checked by HasValidNetworkInputs.
        /// </summary>
        public string NetworkDNS { get => GetText(nameof(NetworkDNS), ""); set => SetText(nameof(NetworkDNS), value); }

        public string CalibrationDate { get => GetText(nameof(CalibrationDate), ""); set => SetText(nameof(CalibrationDate), value); }

        /// <summary>
        /// Values beyond plus or minus 50 are clamped before storing, so 70 becomes 50 and -75
        /// becomes -50. The name is raised at once on clamping so that a view still holding the
        /// typed value re-reads it.
        /// </summary>
        public double RollOffset
        {
            get => GetDouble(nameof(RollOffset), 0);
            set
            {
                if (value > 50)
                {
                    value = 50;
                    base.OnPropertyChanged(nameof(RollOffset));
                }
                else if (value < -50)
                {
                    value = -50;
                    base.OnPropertyChanged(nameof(RollOffset));
                }
                SetDouble(nameof(RollOffset), value);
            }
        }

        public double PitchOffset
        {
            get => GetDouble(nameof(PitchOffset), 0);
            set
            {
                if (value > 50)
                {
                    value = 50;
                    base.OnPropertyChanged(nameof(PitchOffset));
                }
                else if (value < -50)
                {
                    value = -50;
                    base.OnPropertyChanged(nameof(PitchOffset));
                }
                SetDouble(nameof(PitchOffset), value);
            }
        }

        /// <summary>
        /// Clamped the same way, but to plus or minus 360.
        /// </summary>
        public double YawOffset
        {
            get => GetDouble(nameof(YawOffset), 0);
            set
            {
                if (value > 360)
                {
                    value = 360;
                    base.OnPropertyChanged(nameof(YawOffset));
                }
                else if (value < -360)
                {
                    value = -360;
                    base.OnPropertyChanged(nameof(YawOffset));
                }
                SetDouble(nameof(YawOffset), value);
            }
        }

        /// <summary>
        /// Shows the magnitude; writing keeps the current direction, where negative means starboard
        /// up. Example: with RollOffset -5, a new magnitude of 8 gives -8. At zero the direction
        /// reads as starboard down, so a magnitude of 3 gives +3.
        /// </summary>
        public double UIRollOffset
        {
            get => Math.Abs(RollOffset);
            set
            {
                if (IsRollOffsetStarboardUp) RollOffset = value * -1;
                else RollOffset = value;
            }
        }

        /// <summary>
        /// Here negative or zero means bow up, so from PitchOffset 0 a magnitude of 3 becomes -3.
        /// </summary>
        public double UIPitchOffset
        {
            get => Math.Abs(PitchOffset);
            set
            {
                if (IsPitchOffsetBowUp) PitchOffset = value * -1;
                else PitchOffset = value;
            }
        }

        /// <summary>
        /// Zero or positive means clockwise, so the entered magnitude keeps its sign unless the
        /// offset is currently below zero.
        /// </summary>
        public double UIYawOffset
        {
            get => Math.Abs(YawOffset);
            set
            {
                if (IsYawOffsetClockwise) YawOffset = value;
                else YawOffset = value * -1;
            }
        }

        /// <summary>
        /// Each direction flag rewrites the offset's sign around its magnitude; YawOffset 30 with
        /// clockwise set to false becomes -30. At zero the product is -0.0, which does not compare
        /// below zero, so the flag stays clockwise.
        /// </summary>
        public bool IsYawOffsetClockwise
        {
            get => (YawOffset >= 0);
            set
            {
                if (value) YawOffset = Math.Abs(YawOffset);
                else YawOffset = Math.Abs(YawOffset) * -1;
            }
        }

        public bool IsYawOffsetCounterclockwise
        {
            get => (YawOffset < 0);
            set
            {
                if (value) YawOffset = Math.Abs(YawOffset) * -1;
                else YawOffset = Math.Abs(YawOffset);
            }
        }

        /// <summary>
        /// For roll, negative is starboard up and zero or positive is starboard down. As with yaw,
        /// a zero offset cannot be moved to the negative side.
        /// </summary>
        public bool IsRollOffsetStarboardUp
        {
            get => (RollOffset < 0);
            set
            {
                if (value) RollOffset = Math.Abs(RollOffset) * -1;
                else RollOffset = Math.Abs(RollOffset);
            }
        }

        public bool IsRollOffsetStarboardDown
        {
            get => (RollOffset >= 0);
            set
            {
                if (value) RollOffset = Math.Abs(RollOffset);
                else RollOffset = Math.Abs(RollOffset) * -1;
            }
        }

        /// <summary>
        /// Pitch puts zero on the bow-up side instead: anything at or below zero, including -0.0,
        /// is bow up. At zero, choosing bow down stores 0 and the view still shows bow up.
        /// </summary>
        public bool IsPitchOffsetBowUp
        {
            get => (PitchOffset <= 0);
            set
            {
                if (value) PitchOffset = Math.Abs(PitchOffset) * -1;
                else PitchOffset = Math.Abs(PitchOffset);
            }
        }

        public bool IsPitchOffsetBowDown
        {
            get => (PitchOffset > 0);
            set
            {
                if (value) PitchOffset = Math.Abs(PitchOffset);
                else PitchOffset = Math.Abs(PitchOffset) * -1;
            }
        }

        /// <summary>
        /// Centre of gravity values are stored signed and unclamped. The UI and direction
        /// properties below split each into a magnitude and a side.
        /// </summary>
        public double CenterOfGravityX
        {
            get => GetDouble(nameof(CenterOfGravityX), 0);
            set => SetDouble(nameof(CenterOfGravityX), value);
        }

        public double CenterOfGravityY
        {
            get => GetDouble(nameof(CenterOfGravityY), 0);
            set => SetDouble(nameof(CenterOfGravityY), value);
        }

        public double CenterOfGravityZ
        {
            get => GetDouble(nameof(CenterOfGravityZ), 0);
            set => SetDouble(nameof(CenterOfGravityZ), value);
        }

        /// <summary>
        /// Positive or zero X is forward, Y is left and Z is up. Writing a magnitude keeps the
        /// present side; with CenterOfGravityY at -2, a new magnitude of 3 gives -3.
        /// </summary>
        public double UICenterOfGravityX
        {
            get => Math.Abs(CenterOfGravityX);
            set
            {
                if (IsCenterOfGravityXForward) CenterOfGravityX = value;
                else CenterOfGravityX = value * -1;
            }
        }

        public double UICenterOfGravityY
        {
            get => Math.Abs(CenterOfGravityY);
            set
            {
                if (IsCenterOfGravityYLeft) CenterOfGravityY = value;
                else CenterOfGravityY = value * -1;
            }
        }

        public double UICenterOfGravityZ
        {
            get => Math.Abs(CenterOfGravityZ);
            set
            {
                if (IsCenterOfGravityZUp) CenterOfGravityZ = value;
                else CenterOfGravityZ = value * -1;
            }
        }

        /// <summary>
        /// Direction flags for the three axes use the same Abs-and-sign rewrite as the offsets, so
        /// zero always reads as forward, left or up.
        /// </summary>
        public bool IsCenterOfGravityXForward
        {
            get => (CenterOfGravityX >= 0);
            set
            {
                if (value) CenterOfGravityX = Math.Abs(CenterOfGravityX);
                else CenterOfGravityX = Math.Abs(CenterOfGravityX) * -1;
            }
        }

        public bool IsCenterOfGravityXAft
        {
            get => (CenterOfGravityX < 0);
            set
            {
                if (value) CenterOfGravityX = Math.Abs(CenterOfGravityX) * -1;
                else CenterOfGravityX = Math.Abs(CenterOfGravityX);
            }
        }

        public bool IsCenterOfGravityYLeft
        {
            get => (CenterOfGravityY >= 0);
            set
            {
                if (value) CenterOfGravityY = Math.Abs(CenterOfGravityY);
                else CenterOfGravityY = Math.Abs(CenterOfGravityY) * -1;
            }
        }

        public bool IsCenterOfGravityYRight
        {
            get => (CenterOfGravityY < 0);
            set
            {
                if (value) CenterOfGravityY = Math.Abs(CenterOfGravityY) * -1;
                else CenterOfGravityY = Math.Abs(CenterOfGravityY);
            }
        }

        public bool IsCenterOfGravityZUp
        {
            get => (CenterOfGravityZ >= 0);
            set
            {
                if (value) CenterOfGravityZ = Math.Abs(CenterOfGravityZ);
                else CenterOfGravityZ = Math.Abs(CenterOfGravityZ) * -1;
            }
        }

        public bool IsCenterOfGravityZDown
        {
            get => (CenterOfGravityZ < 0);
            set
            {
                if (value) CenterOfGravityZ = Math.Abs(CenterOfGravityZ) * -1;
                else CenterOfGravityZ = Math.Abs(CenterOfGravityZ);
            }
        }

        /// <summary>
        /// Gets or sets a value representing whether active heave compensation is enabled or disabled.
        /// </summary>
        public bool ActiveHeaveCompensation
        {
            get => GetBool(nameof(ActiveHeaveCompensation), false);
            set => SetBool(nameof(ActiveHeaveCompensation), value);
        }

        public double KalmanAngularAcceleration
        {
            set => SetDouble(nameof(KalmanAngularAcceleration), value);
            get => GetDouble(nameof(KalmanAngularAcceleration), 0);
        }

        public double KalmanAngularVelocity
        {
            set => SetDouble(nameof(KalmanAngularVelocity), value);
            get => GetDouble(nameof(KalmanAngularVelocity), 0);
        }

        public double HeaveDamping
        {
            set => SetDouble(nameof(HeaveDamping), value);
            get => GetDouble(nameof(HeaveDamping), 0);
        }

        public double MaxHeavePeriod
        {
            set => SetDouble(nameof(MaxHeavePeriod), value);
            get => GetDouble(nameof(MaxHeavePeriod), 0);
        }

        /// <summary>
        /// Auto-property without notification; ParseCommand raises it and its display forms after
        /// each heading reply.
        /// </summary>
        public double HeadingValue { get; set; }

        public string UIHeadingValue
        {
            get
            {
                // Only exactly 999.0 shows N/A. Other values are rounded to at least three digits,
                // so 5.4 shows 005 ° and 359.6 shows 360 °.
                if (HeadingValue == 999.0) return "N/A";
                return HeadingValue.ToString("000") + " °";
            }
        }

        /// <summary>
        /// Age bands are checked in order: 60 up to below 10000 gives the error icon, and 20 up to
        /// below 10000 the alert. Ages of 10000 or more fall through like fresh ones, and only then
        /// does a 999 heading give the question mark. Example: age 45 gives Alert24; age 5 with
        /// heading 999 gives QuestionCircle24.
        /// </summary>
        public SymbolRegular UIHeadingIcon
        {
            get
            {
                if (HeadingAge >= 60 && HeadingAge < 10000) return SymbolRegular.ErrorCircle24;
                if (HeadingAge >= 20 && HeadingAge < 10000) return SymbolRegular.Alert24;
                if (HeadingValue == 999) return SymbolRegular.QuestionCircle24;
                return SymbolRegular.CheckmarkCircle24;
            }
        }

        /// <summary>
        /// Colours follow the same order and bands as the icon: red, then orange, then gray for a
        /// 999 heading, otherwise forest green.
        /// </summary>
        public SolidColorBrush UIHeadingColor
        {
            get
            {
                if (HeadingAge >= 60 && HeadingAge < 10000) return Brushes.Red;
                if (HeadingAge >= 20 && HeadingAge < 10000) return Brushes.Orange;
                if (HeadingValue == 999) return Brushes.Gray;
                return Brushes.ForestGreen;
            }
        }

        public double HeadingAge { get; set; }

        /// <summary>
        /// Ages of 10000 or more show N/A; others are rounded to whole units, so 12.6 shows 13.
        /// </summary>
        public string UIHeadingAge
        {
            get
            {
                if (HeadingAge >= 10000.0) return "N/A";
                return HeadingAge.ToString("0");
            }
        }

        public double VelocityValue { get; set; }

        /// <summary>
        /// Any negative velocity shows N/A; others get one decimal, so 2.34 shows 2.3 m/s.
        /// </summary>
        public string UIVelocityValue
        {
            get
            {
                if (VelocityValue < 0)
                {
                    return "N/A";
                }
                return VelocityValue.ToString("0.0") + " m/s";
            }
        }

        /// <summary>
        /// The question mark needs both a negative velocity and an age of 10000 or more. A negative
        /// velocity with age 30 still gets Alert24, and one with age 5 gets the checkmark.
        /// </summary>
        public SymbolRegular UIVelocityIcon
        {
            get
            {
                if ((VelocityValue < 0) && (VelocityAge >= 10000)) return SymbolRegular.QuestionCircle24;
                if (VelocityAge >= 60 && VelocityAge < 10000) return SymbolRegular.ErrorCircle24;
                if (VelocityAge >= 20 && VelocityAge < 10000) return SymbolRegular.Alert24;
                return SymbolRegular.CheckmarkCircle24;
            }
        }

        public SolidColorBrush UIVelocityColor
        {
            get
            {
                if ((VelocityValue < 0) && (VelocityAge >= 10000)) return Brushes.Gray;
                if (VelocityAge >= 60 && VelocityAge < 10000) return Brushes.Red;
                if (VelocityAge >= 20 && VelocityAge < 10000) return Brushes.Orange;
                return Brushes.ForestGreen;
            }
        }

        public double VelocityAge { get; set; }

        /// <summary>
        /// Uses the same 10000 cutoff as the heading age, with whole-unit rounding below it.
        /// </summary>
        public string UIVelocityAge
        {
            get
            {
                if (VelocityAge >= 10000.0) return "N/A";
                return VelocityAge.ToString("0");
            }
        }

        /// <summary>
        /// Stored as an integer, with 0 as the default enum value. The setter raises all five radio
        /// flags, since each one is a comparison against this single value.
        /// </summary>
        public ExternalInputAiding AidingSource
        {
            get => (ExternalInputAiding)GetInteger(nameof(AidingSource), 0);
            set
            {
                SetInteger(nameof(AidingSource), (int)value);
                OnPropertyChanged(nameof(IsAidingGyroCompassHeadingPrioritized));
                OnPropertyChanged(nameof(IsAidingGyroCompassHeadingOnly));
                OnPropertyChanged(nameof(IsAidingAnyTrueCompassHeadingAccepted));
                OnPropertyChanged(nameof(IsAidingGyroCompassHeadingOverCourseOverGround));
                OnPropertyChanged(nameof(IsAidingCourseOverGroundAsHeading));
            }
        }

        /// <summary>
        /// Radio-button flags: writing false is ignored, so only the newly checked button changes
        /// the source.
        /// </summary>
        public bool IsAidingGyroCompassHeadingPrioritized { get => AidingSource == ExternalInputAiding.GyroCompassHeadingPrioritized; set { if (!value) return; AidingSource = ExternalInputAiding.GyroCompassHeadingPrioritized; } }

        public bool IsAidingGyroCompassHeadingOnly { get => AidingSource == ExternalInputAiding.GyroCompassHeadingOnly; set { if (!value) return; AidingSource = ExternalInputAiding.GyroCompassHeadingOnly; } }

        public bool IsAidingAnyTrueCompassHeadingAccepted { get => AidingSource == ExternalInputAiding.AnyTrueCompassHeadingAccepted; set { if (!value) return; AidingSource = ExternalInputAiding.AnyTrueCompassHeadingAccepted; } }

        public bool IsAidingGyroCompassHeadingOverCourseOverGround { get => AidingSource == ExternalInputAiding.GyroCompassHeadingOverCourseOverGround; set { if (!value) return; AidingSource = ExternalInputAiding.GyroCompassHeadingOverCourseOverGround; } }

        public bool IsAidingCourseOverGroundAsHeading { get => AidingSource == ExternalInputAiding.CourseOverGroundAsHeading; set { if (!value) return; AidingSource = ExternalInputAiding.CourseOverGroundAsHeading; } }


        /// <summary>
        /// Auto-property, announced by ParseCommand after each crane query.
        /// </summary>
        public double CraneAge { get; set; }

        /// <summary>
        /// The 20 slot numbers are shared between Ethernet and Modbus use, so the limit counts both
        /// active lists together.
        /// </summary>
        public bool CanAddEthernets => activeEthernets.Count + activeModbuses.Count < 20;

        public AnalogOutputModel[] Analogs => analogs;

        /// <summary>
        /// The modes offered for selection; Disabled and Current0_20 are not in this list.
        /// </summary>
        public AnalogOutputMode[] AnalogTypes => [AnalogOutputMode.Voltage10, AnalogOutputMode.Current4_20, AnalogOutputMode.Voltage12];

        public UartModel[] Uarts => uarts;

        public EthernetModel[] Ethernets => eths;

        public CraneNodeModel[] CraneNodes => cranenodes;

        public MeasurementPointModel[] MeasurementPoints => mps;

        public MeasurementPointModel MeasurementPoint1 => mps[0];

        public ObservableCollection<EthernetModel> ActiveEthernets => activeEthernets;

        public ObservableCollection<ModbusModel> ActiveModbuses => activeModbuses;

        public ValuesPanelModel[] Values => values;


        /// <summary>
        /// Each helper takes the device's 1-based number. A value of 0, or one above the array
        /// length, throws IndexOutOfRangeException.
        /// </summary>
        public UartModel GetUart(int port) => uarts[port - 1];

        public EthernetModel GetEth(int index) => eths[index - 1];

        public ModbusModel GetModbus(int index) => modbus[index - 1];

        public AnalogOutputModel GetAnalog(int index) => analogs[index - 1];

        public MeasurementPointModel GetMP(int index) => mps[index - 1];

        public CraneNodeModel GetCraneNode(int index) => cranenodes[index - 1];

        /// <summary>
        /// Returns the lowest-numbered slot whose Enabled is false, or null when all 20 are
        /// enabled.
        /// </summary>
        public EthernetModel FindEmptyEthernet()
        {
            foreach (var x in eths) if (!x.Enabled) return x;
            return null;
        }

        /// <summary>
        /// Scans the Modbus models' own Enabled flags in slot order, and returns null when none is
        /// free.
        /// </summary>
        public ModbusModel FindEmptyModbus()
        {
            foreach (var x in modbus) if (!x.Enabled) return x;
            return null;
        }
    }
}
