namespace SELROVIA.Shared.Commands.Uart
{
    public class SetUartProtocolCommand : SetUartCommand
    {
        private readonly int protocol;

        public SetUartProtocolCommand(int port, Protocol protocol) : base(port) => this.protocol = (int)protocol;

        public override string Serialize() => $"$prtset,{Port},{protocol}\r\n";

        public override string Text => $"Set COM{Port} Protocol to {UI.GetProtocolName((Protocol)protocol)}";
    }
}
