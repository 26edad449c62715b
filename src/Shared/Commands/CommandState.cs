namespace SELROVIA.Shared.Commands
{
    /// <summary>Where a command is on its way to the sensor.</summary>
    public enum CommandState
    {
        Waiting,
        Pending,
        Done
    }
}
