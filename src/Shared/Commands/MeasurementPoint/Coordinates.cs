namespace SELROVIA.Shared.Commands.MeasurementPoint
{
    /// <summary>Axes of a measurement point's angles.</summary>
    public enum SystemCoordinates
    {
        ZDown = 0,
        ZUp = 1
    }

    /// <summary>Frame a measurement point's translations are given in.</summary>
    public enum TranslationCoordinates
    {
        Vessel = 0,
        Level = 1
    }
}
