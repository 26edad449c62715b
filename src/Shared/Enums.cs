namespace SELROVIA.Shared
{
    /// <summary>How a printed line is coloured.</summary>
    public enum Severity
    {
        Success,
        Notice,
        Trace,
        Warning,
        Error,
        Critical
    }

    /// <summary>Output protocol of a UART port or an Ethernet output, as the sensor numbers it.</summary>
    public enum Protocol
    {
        Disabled = 0,
        Standard = 1,
        Nmea = 2,
        Tss1 = 3,
        Binary = 4,
        Custom = 5
    }

    /// <summary>What a custom protocol line outputs: the live values, in the order of a live frame.</summary>
    public enum ReferenceVariable : byte
    {
        Roll,
        Pitch,
        Yaw,
        RollVelocity,
        PitchVelocity,
        YawVelocity,
        RollAcceleration,
        PitchAcceleration,
        YawAcceleration,
        Surge,
        Sway,
        Heave,
        SurgeVelocity,
        SwayVelocity,
        HeaveVelocity,
        SurgeAcceleration,
        SwayAcceleration,
        HeaveAcceleration
    }

    /// <summary>How a crane node moves.</summary>
    public enum CraneNodeType
    {
        Slider = 0,
        Rotator = 1
    }
}
