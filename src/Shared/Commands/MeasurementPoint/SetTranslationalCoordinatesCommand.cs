/*
 * Builds the command that writes a TranslationCoordinates choice for one measurement point, sent
 * as the enum's integer value.
 */
namespace SELROVIA.Shared.Commands.MeasurementPoint
{ 
    public class SetTranslationalCoordinatesCommand : SetCommand
    {
        #region Private members
        private readonly int mp;
        private readonly TranslationCoordinates coords;
        #endregion Private members

        #region Public constructors

        public SetTranslationalCoordinatesCommand(int measurementPoint, TranslationCoordinates coords)
        {
            mp = measurementPoint;
            this.coords = coords;
        }

        #endregion Public constructors
        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public override string Serialize()
        {
            // For example, point 2 with an enum value of 1 gives "$rosshs,2,1\r\n".
            return string.Format("$rosshs,{0},{1}\r\n", mp, (int)coords);
        }

        #region Public properties
        /// <summary>
        /// Shows the enum name, not the number sent on the wire; values that are not declared
        /// members show as the number.
        /// </summary>
        public override string Text =>
            string.Format("Translation Coordinates MP{0} = {1}", mp, coords);
        #endregion //Public properties
    }
}
