/*
 * Queries whether the accelerations filter is on for one measurement point and parses the reply.
 * The point number given to the constructor goes into the request and must be echoed back, so each
 * reply is checked against it before the flag is stored.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.MeasurementPoint
{
    public class GetAccelerationsFilterCommand : GetCommand
    {

        private readonly int mp;
        private bool? enabled = null;
        #region Public constructors

        public GetAccelerationsFilterCommand(int measurementPoint) 
        {
            mp = measurementPoint;
        }
 
        #endregion public constructors

        #region Public methods

        public override string Serialize()
        {
            return string.Format("$acfget,{0}\r\n", mp);
        }

        public override bool Deserialize(string value)
        {
            if(string.IsNullOrEmpty(value))
                return false;
            if (!value.StartsWith("$acfans,"))
                return false;
            string[] parts = value.Split(',');
            // Exactly three fields are allowed: prefix, point number and flag, as in
            // "$acfans,2,1".
            if (parts.Length != 3)
                return false;
            int tmp;
            if (!int.TryParse(parts[1], out tmp))
                return false;
            // A reply for another measurement point is rejected, which leaves any earlier result
            // untouched.
            if (tmp != mp)
                return false;
            // A trailing \r\n on this last field still parses, because integer parsing allows
            // trailing white space.
            if (!int.TryParse(parts[2], out tmp))
                return false;
            // Only 1 means enabled; 0, 2 or -1 all give false.
            this.enabled = tmp == 1;
            
            return true;
        }

        #endregion Public properties

        #region Public properties

        public override string Text =>
            enabled.HasValue == true
                ? string.Format("Accelerations Filter MP{0} = {1}", mp, enabled.Value ? "True" : "False")
                : string.Format("Get Accelerations Filter MP{0}", mp);
        public int MeasurementPoint => mp;
        /// <summary>
        /// Reads false until a reply has been parsed.
        /// </summary>
        public bool Enabled => enabled.GetValueOrDefault();

        #endregion Public properties

    }
}
