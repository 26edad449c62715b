namespace SELROVIA.Shared.Commands
{
    /// <summary>Base class for all get UART commands. Stores a port.</summary>
    public abstract class GetUartCommand : GetCommand
    {
        protected int port;

        public GetUartCommand(int port)
        {
            this.port = port;
        }

        public int Port => port;
    }
}
