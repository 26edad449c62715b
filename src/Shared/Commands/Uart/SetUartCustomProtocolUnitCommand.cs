/*
 * Builds the command that sets a serial port's custom-protocol unit flag, sending true as 1 and
 * false as 0.
 */
namespace SELROVIA.Shared.Commands.Uart
{
    public class SetUartCustomProtocolUnitCommand : SetUartCommand
    {
        private readonly bool unit;

        public SetUartCustomProtocolUnitCommand(int port, bool unit) : base(port) => this.unit = unit;

        public override string Serialize() => $"$cpuset,{Port},{(unit ? "1" : "0")}\r\n";

        public override string Text => $"Set COM{Port} Custom Protocol Unit = {unit}";
    }
}
