/*
 * Builds the command that turns the custom-protocol checksum on or off for one Ethernet output.
 * True is sent as 1 and false as 0, for example "$eccset,2,1\r\n".
 */
namespace SELROVIA.Shared.Commands.Uart
{
    public class SetEthernetCustomProtocolChecksumCommand : SetEthernetCommand
    {
        private readonly bool enabled;

        public SetEthernetCustomProtocolChecksumCommand(int index, bool enabled) : base(index)
        {
            this.enabled = enabled;
        }

        public override string Serialize() => $"$eccset,{index},{(enabled ? "1" : "0")}\r\n";

        public override string Text => $"Set Ethernet {index} Custom Protocol Checksum Enabled {enabled}";
    }
}
