/*
 * Builds the command that sets heave inversion for one measurement point, with the point and the
 * flag fixed when the object is created.
 */
namespace SELROVIA.Shared.Commands.MeasurementPoint
{ 
    public class SetInvertHeaveCommand : SetCommand
    {
        #region Private members
        private readonly int mp;
        private readonly bool invert;
        #endregion Private members

        #region Public constructors

        public SetInvertHeaveCommand(int measurementPoint, bool invert)
        {
            mp = measurementPoint;
            this.invert = invert;
        }

        #endregion Public constructors
        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public override string Serialize()
        {
            // Encodes true as "1" and false as "0": point 3 inverted yields "$inhset,3,1\r\n".
            return string.Format("$inhset,{0},{1}\r\n", mp, invert ? "1" : "0");
        }

        #region Public properties
        /// <summary>
        /// Prints the flag as True or False rather than 1 or 0.
        /// </summary>
        public override string Text =>
            string.Format("Set Heave Inversion MP{0} = {1}", mp, invert);
        #endregion //Public properties
    }
}
