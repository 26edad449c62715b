/*
 * Queries the x, y and z distance vector of one measurement point and parses the three numbers
 * from the reply. Unlike the flag commands, the point number is part of the command name itself,
 * so point 2 sends "$mp2get" and accepts only replies that start with "$mp2ans,".
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.MeasurementPoint
{
    public class GetMeasurementPointDistanceVectorCommand : GetCommand
    {

        private readonly int mp;
        private double? x = null;
        private double? y;
        private double? z;

        #region Public constructors

        public GetMeasurementPointDistanceVectorCommand(int measurementPoint) 
        {
            mp = measurementPoint;
        }
 
        #endregion public constructors

        #region Public methods

        public override string Serialize()
        {
            return string.Format("$mp{0}get\r\n", mp);
        }

        public override bool Deserialize(string value)
        {
            if(string.IsNullOrEmpty(value))
                return false;
            // The point is checked through this prefix, so no separate point field follows.
            if (!value.StartsWith(string.Format("$mp{0}ans," , mp)))
                return false;
            string[] parts = value.Split(',');
            if (parts.Length != 4)
                return false;
            double tx;
            // Invariant culture makes "1.5" parse the same way on any locale. For example,
            // "$mp2ans,1.5,-0.25,3" gives X 1.5, Y -0.25 and Z 3.
            if (!double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tx))
                return false;
            double ty;
            if (!double.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out ty))
                return false;
            double tz;
            if (!double.TryParse(parts[3], System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out tz))
                return false;
            // All three fields are assigned together, and only after each one parses, so checking
            // x alone in Text is enough.
            this.x = tx;
            this.y = ty;
            this.z = tz;
            
            return true;
        }

        #endregion Public properties

        #region Public properties

        /// <summary>
        /// The numbers here use the current culture's formatting.
        /// </summary>
        public override string Text =>
            x.HasValue == true
                ? string.Format("Measurement Point {0} Distance Vector = {1}/{2}/{3}", mp, x, y, z)
                : string.Format("Get Measurement Point {0} Distance Vector", mp);
        public int MeasurementPoint => mp;
        public double X => x.GetValueOrDefault();
        public double Y => y.GetValueOrDefault();
        public double Z => z.GetValueOrDefault();

        #endregion Public properties

    }
}
