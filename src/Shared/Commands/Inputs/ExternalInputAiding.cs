namespace SELROVIA.Shared.Commands.Inputs
{
    /// <summary>Which external heading the sensor accepts as aiding.</summary>
    public enum ExternalInputAiding
    {
        GyroCompassHeadingPrioritized = 0,
        GyroCompassHeadingOnly = 1,
        AnyTrueCompassHeadingAccepted = 2,
        GyroCompassHeadingOverCourseOverGround = 3,
        CourseOverGroundAsHeading = 4
    }
}
