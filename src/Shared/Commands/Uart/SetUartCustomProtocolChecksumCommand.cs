/*
 * Builds the command that turns a serial port's custom-protocol checksum on or off, sending true
 * as 1 and false as 0 after the port.
 */
namespace SELROVIA.Shared.Commands.Uart
{
    public class SetUartCustomProtocolChecksumCommand : SetUartCommand
    {
        private readonly bool enabled;

        public SetUartCustomProtocolChecksumCommand(int port, bool enabled) : base(port) => this.enabled = enabled;

        public override string Serialize() => $"$cpcset,{Port},{(enabled ? "1" : "0")}\r\n";

        public override string Text => $"Set COM{Port} Custom Protocol Checksum Enabled {enabled}";
    }
}
