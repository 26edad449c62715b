/*
 * Builds the command that sets a serial port's baud rate and parity; the rate is public as the
 * Baudrate field.
 */
using SELROVIA.Input;

namespace SELROVIA.Shared.Commands.Uart
{
    /// <summary>
    /// Set serial output Configuration
    /// </summary>
    public class SetUartBaudRateCommand : SetUartCommand
    {
        public readonly int Baudrate; 
        private readonly Parity parity;


        public SetUartBaudRateCommand(int port, int baudrate, Parity parity) : base(port)
        {
            Baudrate = baudrate;
            this.parity = parity;
        }

        /// <summary>
        /// Even is sent as 1, Odd as 2 and any other Parity value as 0.
        /// </summary>
        public override string Serialize() => $"$urtset,{Port},{Baudrate},{(parity == Parity.Even ? "1" : parity == Parity.Odd ? "2" : "0")}\r\n";

        public override string Text => $"Set COM{Port} Baudrate to {Baudrate}, Parity to {parity}";
    }
}
