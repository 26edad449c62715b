/*
 * Builds the command that sets a serial port's output rate; Text labels the rate in Hz, so a rate
 * of 10 reads as "10Hz".
 */
namespace SELROVIA.Shared.Commands.Uart
{
    public class SetUartOutputRateCommand : SetUartCommand
    {
        private readonly int rate;

        public SetUartOutputRateCommand(int port, int rate) : base(port) => this.rate = rate;

        public override string Serialize() => $"$upiset,{Port},{rate}\r\n";

        public override string Text => $"Set COM{Port} Output Rate to {rate}Hz";
    }
}
