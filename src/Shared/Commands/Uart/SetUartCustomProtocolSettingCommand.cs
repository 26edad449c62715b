/*
 * Builds the command that sets how many variables a serial port's custom protocol outputs, sending
 * the port and the count as integers.
 */
namespace SELROVIA.Shared.Commands.Uart
{
    public class SetUartCustomProtocolSettingCommand : SetUartCommand
    {
        private readonly int variables;

        public SetUartCustomProtocolSettingCommand(int port, int variables) : base(port) => this.variables = variables;

        public override string Serialize() => $"$cpsset,{Port},{variables}\r\n";

        public override string Text => $"Set COM{Port} Custom Protocol Variables = {variables}";
    }
}
