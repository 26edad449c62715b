namespace SELROVIA.Shared.Commands
{
    /// <summary>Base class for all set commands.</summary>
    public abstract class SetCommand : Command
    {
        public SetCommand()
        {
        }
    }
}
