// Stands in for the sensor (a hardware device): every setting the unit keeps, with the starting state of a new unit.
using System;
using System.Diagnostics;
using SELROVIA.Input;
using SELROVIA.Shared;
using SELROVIA.Shared.Commands;
using SELROVIA.Shared.Commands.Ethernet;
using SELROVIA.Shared.Commands.Inputs;
using SELROVIA.Shared.Commands.MeasurementPoint;

namespace SELROVIA.Device
{
    /// <summary>One line of a custom protocol: which live value it prints and how.</summary>
    public sealed class CustomLine
    {
        public ReferenceVariable Reference = ReferenceVariable.Roll;
        public int DecimalPlaces = 2;
        public int ZeroPadding;
        public bool PlusSign;
        public float Scale = 1;
        public float Shift;
    }

    /// <summary>Custom protocol of a UART port or an Ethernet output; Count of its lines are printed.</summary>
    public sealed class CustomProtocol
    {
        /// <summary>Lines kept per protocol, numbered 1 to MaxLines (the program asks a UART for 20 at most).</summary>
        public const int MaxLines = 20;

        public int Count;
        public string Header = "";
        public bool Checksum;
        public bool Unit;
        public readonly CustomLine[] Lines = new CustomLine[MaxLines];

        public CustomProtocol()
        {
            for (var i = 0; i < MaxLines; ++i)
            {
                Lines[i] = new CustomLine();
            }
        }
    }

    public sealed class UartPort
    {
        public Protocol Protocol = Protocol.Disabled;
        public int OutputRate = 10;
        public int BaudRate = 115200;
        public Parity Parity = Parity.None;
        public int MeasurementPoint = 1;
        public readonly CustomProtocol Custom = new CustomProtocol();
    }

    /// <summary>An Ethernet output; the Modbus settings belong to the same channel and count when its type is TcpModbus.</summary>
    public sealed class EthernetChannel
    {
        public bool Enabled;
        public bool Paused;
        public Protocol Protocol = Protocol.Standard;
        public int OutputRate = 10;
        public EthernetType Type = EthernetType.Udp;
        public int MeasurementPoint = 1;
        public string IP = "0.0.0.0";
        public int Port;
        public readonly CustomProtocol Custom = new CustomProtocol();
        public int ModbusFunction = 3;
        public int ModbusUnit = 1;
        public int ModbusRegister;
        public bool HandshakeEnabled;
        public int HandshakeTimeout = 10;
        /// <summary>Milliseconds, as the protocol carries it.</summary>
        public int ArpPeriod = 60000;
        public int ArpReplyTimeout = 500;
    }

    public sealed class MeasurementPointSettings
    {
        public bool RemoteHeaveFilter;
        public bool AccelerationsFilter;
        public SystemCoordinates SystemCoordinates = SystemCoordinates.ZDown;
        public TranslationCoordinates TranslationCoordinates = TranslationCoordinates.Vessel;
        public bool InvertRoll;
        public bool InvertPitch;
        public bool InvertYaw;
        public bool InvertSurge;
        public bool InvertSway;
        public bool InvertHeave;
        /// <summary>Lever arm from the sensor to the point in metres: forward, starboard, down.</summary>
        public double X;
        public double Y;
        public double Z;
    }

    public sealed class CraneNode
    {
        public double Direction1;
        public double Direction2;
        public double Direction3;
        public double Offset;
        public double Distance1;
        public double Distance2;
        public double Distance3;
        public CraneNodeType Type;
    }

    /// <summary>
    /// The unit's state. Arrays are indexed from 0, the protocol numbers from 1. Every access goes
    /// under Sync: the TCP session, its live frame thread and the discovery thread share it.
    /// </summary>
    public sealed class DeviceState
    {
        public const int MeasurementPoints = 3;
        public const int UartPorts = 4;
        public const int EthernetChannels = 20;
        public const int CraneNodes = 5;
        public const int AnalogChannels = 4;

        public readonly object Sync = new object();

        /// <summary>Runs from start-up; the simulated motion, ages and uptime are taken from it.</summary>
        public readonly Stopwatch Clock = Stopwatch.StartNew();

        public string Serial;
        public string Hardware;
        public string Firmware;
        public Version Build;
        public string Model;
        public string CalibrationDate = "2026-11-03";

        public bool Dhcp = true;
        public string StaticIP = "";
        public string StaticGateway = "";
        public string StaticDns = "";

        /// <summary>Empty when the unit is not protected.</summary>
        public string Password;

        public PortType PortSwitch = PortType.RS422;

        public double KalmanAngularAcceleration = 0.35;
        public double KalmanAngularVelocity = 0.05;
        public double HeaveDamping = 0.7;
        public double MaxHeavePeriod = 20;

        public ExternalInputAiding AidingSource = ExternalInputAiding.GyroCompassHeadingPrioritized;
        public bool GpsAiding = true;

        /// <summary>The unit's clock is UTC now plus this; SetUnixTime moves it.</summary>
        public TimeSpan ClockOffset = TimeSpan.Zero;

        /// <summary>Clock reading of the last time the unit's clock was set (start-up counts).</summary>
        public TimeSpan ClockSetAt = TimeSpan.Zero;

        public bool ActiveHeaveCompensation;
        public double CenterOfGravityX = 12.5;
        public double CenterOfGravityY = -1.2;
        public double CenterOfGravityZ = 3.4;
        public double RollOffset = 0.12;
        public double PitchOffset = -0.05;
        public double YawOffset;

        public bool AnalogFitted = true;
        public string AnalogVersion = "1.3";
        public readonly AnalogOutputMode[] AnalogModes = new AnalogOutputMode[AnalogChannels];

        public readonly MeasurementPointSettings[] Points = new MeasurementPointSettings[MeasurementPoints];
        public readonly UartPort[] Uarts = new UartPort[UartPorts];
        public readonly EthernetChannel[] Ethernets = new EthernetChannel[EthernetChannels];
        public readonly CraneNode[] Nodes = new CraneNode[CraneNodes];

        public DeviceState(Options options)
        {
            Serial = options.Serial;
            Hardware = options.Hardware;
            Firmware = options.Firmware;
            Build = options.Build;
            Model = options.Model;
            Password = options.Password;

            for (var i = 0; i < AnalogChannels; ++i)
            {
                AnalogModes[i] = AnalogOutputMode.Current4_20;
            }

            for (var i = 0; i < MeasurementPoints; ++i)
            {
                Points[i] = new MeasurementPointSettings();
            }

            // MP1 at the sensor, MP2 at the helideck (8 m up, 25 m forward), MP3 at the stern crane's
            // tip with heave inverted.
            Points[0].RemoteHeaveFilter = true;
            Points[0].AccelerationsFilter = true;
            Points[1].X = 25.0;
            Points[1].Y = -3.5;
            Points[1].Z = -8.0;
            Points[1].RemoteHeaveFilter = true;
            Points[2].X = -40.0;
            Points[2].Y = 2.0;
            Points[2].Z = -15.5;
            Points[2].TranslationCoordinates = TranslationCoordinates.Level;
            Points[2].InvertHeave = true;

            for (var i = 0; i < UartPorts; ++i)
            {
                Uarts[i] = new UartPort();
            }

            Uarts[0].Protocol = Protocol.Standard;
            Uarts[0].OutputRate = 10;
            Uarts[0].BaudRate = 115200;

            // The custom protocol: two lines, roll and heave of MP2, on port 2.
            Uarts[1].Protocol = Protocol.Custom;
            Uarts[1].OutputRate = 20;
            Uarts[1].BaudRate = 38400;
            Uarts[1].Parity = Parity.Even;
            Uarts[1].MeasurementPoint = 2;
            Uarts[1].Custom.Count = 2;
            Uarts[1].Custom.Header = "$PSRMT";
            Uarts[1].Custom.Checksum = true;
            Uarts[1].Custom.Unit = true;
            Uarts[1].Custom.Lines[0].Reference = ReferenceVariable.Roll;
            Uarts[1].Custom.Lines[0].DecimalPlaces = 2;
            Uarts[1].Custom.Lines[0].PlusSign = true;
            Uarts[1].Custom.Lines[1].Reference = ReferenceVariable.Heave;
            Uarts[1].Custom.Lines[1].DecimalPlaces = 3;
            Uarts[1].Custom.Lines[1].ZeroPadding = 2;
            Uarts[1].Custom.Lines[1].Scale = 100;

            Uarts[2].Protocol = Protocol.Nmea;
            Uarts[2].OutputRate = 1;
            Uarts[2].BaudRate = 4800;

            for (var i = 0; i < EthernetChannels; ++i)
            {
                Ethernets[i] = new EthernetChannel();
            }

            Ethernets[0].Enabled = true;
            Ethernets[0].Type = EthernetType.Udp;
            Ethernets[0].Protocol = Protocol.Standard;
            Ethernets[0].OutputRate = 25;
            Ethernets[0].IP = "192.168.1.50";
            Ethernets[0].Port = 5000;

            Ethernets[1].Enabled = true;
            Ethernets[1].Type = EthernetType.TcpServer;
            Ethernets[1].Protocol = Protocol.Binary;
            Ethernets[1].OutputRate = 50;
            Ethernets[1].MeasurementPoint = 2;
            Ethernets[1].Port = 5001;

            Ethernets[2].Enabled = true;
            Ethernets[2].Type = EthernetType.TcpModbus;
            Ethernets[2].Protocol = Protocol.Binary;
            Ethernets[2].Port = 502;
            Ethernets[2].ModbusFunction = 4;
            Ethernets[2].ModbusUnit = 1;
            Ethernets[2].ModbusRegister = 1000;
            Ethernets[2].HandshakeEnabled = true;
            Ethernets[2].HandshakeTimeout = 15;

            Ethernets[3].Enabled = true;
            Ethernets[3].Type = EthernetType.TcpClient;
            Ethernets[3].Protocol = Protocol.Nmea;
            Ethernets[3].OutputRate = 5;
            Ethernets[3].MeasurementPoint = 3;
            Ethernets[3].IP = "192.168.1.20";
            Ethernets[3].Port = 4001;

            for (var i = 0; i < CraneNodes; ++i)
            {
                Nodes[i] = new CraneNode();
            }

            // A knuckle boom: slewing base, two luffing joints, telescope, tip rotator.
            Nodes[0].Type = CraneNodeType.Rotator;
            Nodes[0].Direction3 = 1;
            Nodes[0].Distance3 = 3.2;
            Nodes[1].Type = CraneNodeType.Rotator;
            Nodes[1].Direction2 = 1;
            Nodes[1].Offset = 45;
            Nodes[1].Distance1 = 14.5;
            Nodes[2].Type = CraneNodeType.Rotator;
            Nodes[2].Direction2 = 1;
            Nodes[2].Offset = -30;
            Nodes[2].Distance1 = 9.8;
            Nodes[3].Type = CraneNodeType.Slider;
            Nodes[3].Direction1 = 1;
            Nodes[3].Distance1 = 6.0;
            Nodes[4].Type = CraneNodeType.Rotator;
            Nodes[4].Direction3 = 1;
            Nodes[4].Distance3 = 1.5;
        }

        /// <summary>Seconds since start-up.</summary>
        public double Uptime => Clock.Elapsed.TotalSeconds;

        /// <summary>The unit's own UTC clock.</summary>
        public DateTime UnitTime => DateTime.UtcNow + ClockOffset;

        public MeasurementPointSettings Point(int mp) => Points[CheckIndex(mp, MeasurementPoints)];

        public UartPort Uart(int port) => Uarts[CheckIndex(port, UartPorts)];

        public EthernetChannel Ethernet(int index) => Ethernets[CheckIndex(index, EthernetChannels)];

        public CraneNode Node(int node) => Nodes[CheckIndex(node, CraneNodes)];

        public static CustomLine Line(CustomProtocol custom, int variable) => custom.Lines[CheckIndex(variable, CustomProtocol.MaxLines)];

        public static int CheckIndex(int number, int count)
        {
            if (number < 1 || number > count)
            {
                throw new FormatException("No such number: " + number);
            }

            return number - 1;
        }
    }
}
