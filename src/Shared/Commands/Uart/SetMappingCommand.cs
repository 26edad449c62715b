/*
 * Builds the command that maps a serial port to a measurement point, sending the port and the
 * point as integers in that order.
 */
using SELROVIA.Input;

namespace SELROVIA.Shared.Commands.Uart
{
    public class SetMappingCommand : SetUartCommand
    {

        private readonly int mp;


        public SetMappingCommand(int port, int measurementPoint) : base(port) => mp = measurementPoint;

        public override string Serialize() => $"$ch2mps,{Port},{mp}\r\n";

        public override string Text => $"Set COM{Port} Mapping to {mp}";
    }
}
