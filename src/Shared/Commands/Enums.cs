using System;

namespace SELROVIA.Shared.Commands
{
    /// <summary>The time sources the sensor tracks.</summary>
    [Flags]
    public enum TimeTrackingMode
    {
        None = 0,
        PPS = 1,
        GPS = 2
    }

    /// <summary>What an analog output channel gives out.</summary>
    public enum AnalogOutputMode
    {
        Disabled = 0,
        Current0_20 = 1,
        Current4_20 = 2,
        Voltage10 = 3,
        Voltage12 = 4
    }

    /// <summary>The electrical standard the switchable port runs.</summary>
    public enum PortType
    {
        RS232 = 0,
        RS422 = 1,
        RS485 = 2
    }
}
