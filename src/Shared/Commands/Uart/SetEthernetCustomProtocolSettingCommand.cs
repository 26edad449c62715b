/*
 * Builds the command that sets how many custom-protocol variables an Ethernet output carries;
 * index 1 with 8 variables sends "$ecsset,1,8\r\n".
 */
namespace SELROVIA.Shared.Commands.Uart
{
    public class SetEthernetCustomProtocolSettingCommand : SetEthernetCommand
    {
        private readonly int variables;

        public SetEthernetCustomProtocolSettingCommand(int index, int variables) : base(index)
        {
            this.variables = variables;
        }

        public override string Serialize() => $"$ecsset,{index},{variables}\r\n";

        public override string Text => $"Set Ethernet {index} Custom Protocol Variables = {variables}";
    }
}
