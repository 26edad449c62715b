/*
 * Builds the command that sets the external input aiding mode; Serialize writes the
 * ExternalInputAiding value as its integer, so a member worth 2 sends "$gphoks,2\r\n".
 */
namespace SELROVIA.Shared.Commands.Inputs
{
    public class SetAidingInputSourceCommand : SetCommand
    {
        private readonly ExternalInputAiding aiding;

        public SetAidingInputSourceCommand(ExternalInputAiding value) => aiding = value;

        public override string Serialize() => $"$gphoks,{(int)aiding}\r\n";

        public override string Text => $"Set External Input Aiding {aiding}";
    }
}
