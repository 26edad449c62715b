/*
 * Builds the command that sets a serial port's custom-protocol header, placing the header text
 * unchanged after the port and before the line ending.
 */
namespace SELROVIA.Shared.Commands.Uart
{
    public class SetUartCustomProtocolHeaderCommand : SetUartCommand
    {
        private readonly string header;

        public SetUartCustomProtocolHeaderCommand(int port, string header) : base(port) => this.header = header;

        public override string Serialize() => $"$cphset,{Port},{header}\r\n";

        public override string Text => $"Set COM{Port} Custom Protocol Checksum Header '{header}'";
    }
}
