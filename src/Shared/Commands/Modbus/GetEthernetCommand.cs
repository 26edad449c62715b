namespace SELROVIA.Shared.Commands.Modbus
{
    /// <summary>Base class for all get Modbus commands. Stores an index.</summary>
    public abstract class GetEthernetCommand : GetCommand
    {
        public GetEthernetCommand(int index)
            : base(index)
        {
        }
    }
}
