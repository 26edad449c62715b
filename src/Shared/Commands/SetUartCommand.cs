namespace SELROVIA.Shared.Commands
{
    /// <summary>Base class for all set UART commands. Stores a port.</summary>
    public abstract class SetUartCommand : SetCommand
    {
        public SetUartCommand(int port)
        {
            Port = port;
        }

        public int Port { get; }
    }
}
