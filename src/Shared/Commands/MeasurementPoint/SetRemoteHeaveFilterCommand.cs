/*
 * Builds the command that turns the remote heave filter on or off at one measurement point,
 * storing both values once at construction.
 */
namespace SELROVIA.Shared.Commands.MeasurementPoint
{
    /// <summary>Represents a set remote heave filter command.</summary>
    public class SetRemoteHeaveFilterCommand : SetCommand
    {
        #region Private members
        private readonly int mp;
        private readonly bool enabled;
        #endregion Private members

        #region Public constructors

        public SetRemoteHeaveFilterCommand(int measurementPoint, bool enabled)
        {
            mp = measurementPoint;
            this.enabled = enabled;
        }

        #endregion Public constructors
        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public override string Serialize()
        {
            // The flag goes out as "1" or "0", so point 3 enabled gives "$rhfset,3,1\r\n".
            return string.Format("$rhfset,{0},{1}\r\n", mp, enabled ? "1" : "0");
        }

        #region Public properties
        /// <summary>
        /// The flag is shown as True or False.
        /// </summary>
        public override string Text =>
            string.Format("Set Remote Heave Filter MP{0} = {1}", mp, enabled);
        #endregion //Public properties
    }
}
