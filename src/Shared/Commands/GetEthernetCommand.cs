namespace SELROVIA.Shared.Commands
{
    /// <summary>Base class for all get Ethernet and Modbus commands. Stores an index.</summary>
    public abstract class GetEthernetCommand : GetCommand
    {
        public GetEthernetCommand(int index)
            : base(index)
        {
        }
    }
}
