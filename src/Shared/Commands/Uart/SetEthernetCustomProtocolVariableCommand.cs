/*
 * Builds the command that writes one custom-protocol variable's formatting for an Ethernet output.
 * The constructor takes every setting, so each command sends a complete record rather than a
 * partial change.
 */
namespace SELROVIA.Shared.Commands.Uart
{
    public class SetEthernetCustomProtocolVariableCommand : SetEthernetCommand
    {
        private readonly int variable;
        private readonly ReferenceVariable reference;
        private readonly int decimalPlaces;
        private readonly int zeroPadding;
        private readonly bool plusSign;
        private readonly float scale;
        private readonly float shift;

        public SetEthernetCustomProtocolVariableCommand(int index, int variable, ReferenceVariable reference, int decimalPlaces, 
            int zeroPadding, bool plusSign, float scale, float shift) : base(index)
        {
            this.variable = variable;
            this.reference = reference;
            this.decimalPlaces = decimalPlaces;
            this.zeroPadding = zeroPadding;
            this.plusSign = plusSign;
            this.scale = scale;
            this.shift = shift;
        }

        /// <summary>
        /// FormattableString.Invariant keeps the dot as the decimal separator, so a scale of 0.5 is
        /// sent as 0.5 and never as 0,5, which would add a field. The reference goes out as its
        /// integer.
        /// </summary>
        public override string Serialize() => System.FormattableString.Invariant($"$ecvset,{index},{variable},{(int)reference},{decimalPlaces},{zeroPadding},{(plusSign ? "1" : "0")},{scale},{shift}\r\n");

        public override string Text => $"Set Ethernet {index} Custom Protocol Variable {variable}, Ref = {reference}, Decimals = {decimalPlaces}, Padding = {zeroPadding}.";
    }
}
