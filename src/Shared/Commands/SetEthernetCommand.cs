namespace SELROVIA.Shared.Commands
{
    /// <summary>Base class for all set Ethernet and Modbus commands. Stores an index.</summary>
    public abstract class SetEthernetCommand : SetCommand
    {
        protected int index;

        public SetEthernetCommand(int index)
        {
            this.index = index;
        }
    }
}
