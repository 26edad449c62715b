/*
 * Builds the command that writes one serial-port custom-protocol variable's formatting in a single
 * line. All eight settings are fixed at construction and sent in the same order in which the
 * matching query's answer is parsed.
 */
namespace SELROVIA.Shared.Commands.Uart
{
    public class SetUartCustomProtocolVariableCommand : SetUartCommand
    {
        private readonly int variable;
        private readonly ReferenceVariable reference;
        private readonly int decimalPlaces;
        private readonly int zeroPadding;
        private readonly bool plusSign;
        private readonly float scale;
        private readonly float shift;

        public SetUartCustomProtocolVariableCommand(int port, int variable, ReferenceVariable reference, int decimalPlaces, 
            int zeroPadding, bool plusSign, float scale, float shift) : base(port)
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
        /// The invariant culture writes scale and shift with a dot, so 1.5 stays "1.5" even on a
        /// comma-decimal locale and the field separators stay intact.
        /// </summary>
        public override string Serialize() => System.FormattableString.Invariant($"$cpvset,{Port},{variable},{(int)reference},{decimalPlaces},{zeroPadding},{(plusSign ? "1" : "0")},{scale},{shift}\r\n");

        public override string Text => $"Set COM{Port} Custom Protocol Variable {variable}, Ref = {reference}, Decimals = {decimalPlaces}, Padding = {zeroPadding}.";
    }
}
