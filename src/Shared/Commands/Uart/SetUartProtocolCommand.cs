/*
 * Builds the command that selects a serial port's output protocol. It sends the Protocol value as
 * its integer and names it in Text through UI.GetProtocolName.
 */
namespace SELROVIA.Shared.Commands.Uart
{
    public class SetUartProtocolCommand : SetUartCommand
    {
        private readonly Protocol protocol;

        public SetUartProtocolCommand(int port, Protocol protocol) : base(port) => this.protocol = protocol;

        public override string Serialize() => $"$prtset,{Port},{(int)protocol}\r\n";

        public override string Text => $"Set COM{Port} Protocol to {UI.GetProtocolName(protocol)}";
    }
}
