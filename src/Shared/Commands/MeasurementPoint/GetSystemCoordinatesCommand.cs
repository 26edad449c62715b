/*
 * Reads the system coordinate setting of one measurement point and maps the returned integer onto
 * SystemCoordinates. The request "$cosysg" carries the point; the "$cosysa" answer must echo it
 * and hold a numeric code in its third field.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.MeasurementPoint
{
    public class GetSystemCoordinatesCommand : GetCommand
    {

        private readonly int mp;
        private SystemCoordinates? coords = null;
        #region Public constructors

        public GetSystemCoordinatesCommand(int measurementPoint) 
        {
            mp = measurementPoint;
        }
 
        #endregion public constructors

        #region Public methods

        public override string Serialize()
        {
            return string.Format("$cosysg,{0}\r\n", mp);
        }

        public override bool Deserialize(string value)
        {
            if(string.IsNullOrEmpty(value))
                return false;
            if (!value.StartsWith("$cosysa,"))
                return false;
            string[] parts = value.Split(',');
            if (parts.Length != 3)
                return false;
            int tmp;
            if (!int.TryParse(parts[1], out tmp))
                return false;
            // Replies for other points return false and keep the earlier value.
            if (tmp != mp)
                return false;
            if (!int.TryParse(parts[2], out tmp))
                return false;
            // The cast takes any integer without checking that it is a declared member, so Text
            // may then show the bare number.
            this.coords = (SystemCoordinates)tmp;
            
            return true;
        }

        #endregion Public properties

        #region Public properties

        public override string Text =>
            coords.HasValue == true
                ? string.Format("System Coordinates MP{0} = {1}", mp, coords)
                : string.Format("Get System Coordinates MP{0}", mp);

        public int MeasurementPoint => mp;
        /// <summary>
        /// Gives the enum's zero value until a reply has parsed.
        /// </summary>
        public SystemCoordinates Coordinates => coords.GetValueOrDefault();

        #endregion Public properties
    }
}
