/*
 * Holds motion values for roll, pitch, yaw, surge, sway and heave, along with their velocities and
 * accelerations. Only roll and pitch get derived views: a sign flip controlled by the inversion
 * flags, the magnitude, and a direction label, all recomputed on every read.
 */
using System;

namespace SELROVIA.Config.Models
{
    public class ValueDataModel
    {
        #region Roll

        public double Roll { get; set; }

        public double PhyRoll
        {
            get
            {
                // Example: Roll 3 with RollInversion true gives PhyRoll -3, AbsRoll 3 and the
                // label Starboard Up.
                var invert = RollInversion ? -1 : 1;
                return invert * Roll;
            }
        }

        public double AbsRoll
        {
            get
            {
                return Math.Abs(PhyRoll);
            }
        }

        public string RollInfo
        {
            get
            {
                // Zero counts as Starboard Down because the test includes equality.
                if (PhyRoll >= 0)
                    return "Starboard Down";

                return "Starboard Up";
            }
        }

        #endregion

        #region Pitch

        public double Pitch { get; set; }

        public double PhyPitch
        {
            get
            {
                // Pitch mirrors roll: Pitch 2 with PitchInversion true gives PhyPitch -2 and the
                // label Bow Down.
                var invert = PitchInversion ? -1 : 1;
                return invert * Pitch;
            }
        }

        public double AbsPitch
        {
            get
            {
                return Math.Abs(PhyPitch);
            }
        }

        public string PitchInfo
        {
            get
            {
                if (PhyPitch >= 0)
                    return "Bow Up";

                return "Bow Down";
            }
        }

        #endregion

        #region All Others

        /// <summary>
        /// These values are stored as given; no inversion flag affects them.
        /// </summary>
        public double Yaw { get; set; }
        public double Surge { get; set; }
        public double Sway { get; set; }
        public double Heave { get; set; }

        public double RollVelocity { get; set; }
        public double PitchVelocity { get; set; }
        public double YawVelocity { get; set; }
        public double SurgeVelocity { get; set; }
        public double SwayVelocity { get; set; }
        public double HeaveVelocity { get; set; }

        public double RollAcceleration { get; set; }
        public double PitchAcceleration { get; set; }
        public double YawAcceleration { get; set; }
        public double SurgeAcceleration { get; set; }
        public double SwayAcceleration { get; set; }
        public double HeaveAcceleration { get; set; }

        #endregion

        #region Inversion

        /// <summary>
        /// Changing a flag changes the derived roll or pitch values on the next read and leaves the
        /// stored raw values untouched.
        /// </summary>
        public bool RollInversion { get; set; }
        public bool PitchInversion { get; set; }

        #endregion
    }
}
