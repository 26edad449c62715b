/*
 * Builds the command that writes an x, y, z distance vector for one measurement point, with the
 * point number built into the command name, as in "$mp2set".
 */
namespace SELROVIA.Shared.Commands.MeasurementPoint
{ 
    public class SetMeasurementPointDistanceVector : SetCommand
    {
        #region Private members
        private readonly int mp;
        private readonly double x;
        private readonly double y;
        private readonly double z;
        #endregion Private members

        #region Public constructors

        public SetMeasurementPointDistanceVector(int measurementPoint, double x, double y, double z)
        {
            mp = measurementPoint;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        #endregion Public constructors

        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public override string Serialize()
        {
            // Invariant culture keeps a point as the decimal separator, and each value is padded
            // to four integer and four fraction digits: 1.5 becomes "0001.5000", -0.25 becomes
            // "-0000.2500" and 1.23456 rounds to "0001.2346".
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "$mp{0}set,{1:0000.0000},{2:0000.0000},{3:0000.0000}\r\n", this.mp, this.x, this.y, this.z);
        }

        #region Public properties
        /// <summary>
        /// Uses the current culture, so the separator here may differ from the serialized form.
        /// </summary>
        public override string Text =>
            string.Format("Set Measurement Point {0} Distance Vector = {1:0000.0000}/{2:0000.0000}/{3:0000.0000}", mp, x, y, z);
        #endregion //Public properties
    }
}
