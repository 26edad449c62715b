/*
 * Builds the command that sets the custom-protocol header for one Ethernet output. The header text
 * goes unchanged into the third field, for example "$echset,1,ABC\r\n".
 */
namespace SELROVIA.Shared.Commands.Uart
{
    public class SetEthernetCustomProtocolHeaderCommand : SetEthernetCommand
    {
        private readonly string header;

        public SetEthernetCustomProtocolHeaderCommand(int index, string header) : base(index)
        {
            this.header = header;
        }

        public override string Serialize() => $"$echset,{index},{header}\r\n";

        public override string Text => $"Set Ethernet {index} Custom Protocol Checksum Header '{header}'";
    }
}
