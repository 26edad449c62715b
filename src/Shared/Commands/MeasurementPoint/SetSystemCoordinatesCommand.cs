/*
 * Builds the command that writes a SystemCoordinates choice for one measurement point, sending the
 * enum as its integer value.
 */
namespace SELROVIA.Shared.Commands.MeasurementPoint
{ 
    public class SetSystemCoordinatesCommand : SetCommand
    {
        #region Private members
        private readonly int mp;
        private readonly SystemCoordinates coords;
        #endregion Private members

        #region Public constructors

        public SetSystemCoordinatesCommand(int measurementPoint, SystemCoordinates coords)
        {
            mp = measurementPoint;
            this.coords = coords;
        }

        #endregion Public constructors
        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public override string Serialize()
        {
            // The cast sends the numeric value, so point 1 with an enum value of 2 gives
            // "$cosyss,1,2\r\n".
            return string.Format("$cosyss,{0},{1}\r\n", mp, (int)coords);
        }

        #region Public properties
        /// <summary>
        /// Prints the enum's name, or the number when it is not a declared member.
        /// </summary>
        public override string Text =>
            string.Format("Translation System MP{0} = {1}", mp, coords);
        #endregion //Public properties
    }
}
