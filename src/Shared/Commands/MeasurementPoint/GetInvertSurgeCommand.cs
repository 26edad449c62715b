/*
 * Queries and parses the surge inversion flag for a measurement point. Unlike the sibling
 * commands, the request prefix is "$insurg" and the answer prefix is "$insura". The answer must
 * carry the same point number, and only then is the flag stored for Text and Inverted.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.MeasurementPoint
{
    public class GetInvertSurgeCommand : GetCommand
    {

        private readonly int mp;
        private bool? inverted = null;
        #region Public constructors

        public GetInvertSurgeCommand(int measurementPoint) 
        {
            mp = measurementPoint;
        }
 
        #endregion public constructors

        #region Public methods

        public override string Serialize()
        {
            return string.Format("$insurg,{0}\r\n", mp);
        }

        public override bool Deserialize(string value)
        {
            if(string.IsNullOrEmpty(value))
                return false;
            if (!value.StartsWith("$insura,"))
                return false;
            string[] parts = value.Split(',');
            // The layout is prefix, point and flag, as in "$insura,3,1".
            if (parts.Length != 3)
                return false;
            int tmp;
            if (!int.TryParse(parts[1], out tmp))
                return false;
            // Rejects replies for other measurement points.
            if (tmp != mp)
                return false;
            if (!int.TryParse(parts[2], out tmp))
                return false;
            // Every value except 1 reads as not inverted.
            this.inverted = tmp == 1;

            return true;
        }

        #endregion Public properties

        #region Public properties

        public override string Text =>
            inverted.HasValue == true
                ? string.Format("Surge Inverted MP{0} = {1}", mp, inverted.Value ? "True" : "False")
                : string.Format("Get Surge Inversion MP{0}", mp);
        public int MeasurementPoint => mp;
        /// <summary>
        /// Defaults to false before a reply parses.
        /// </summary>
        public bool Inverted => inverted.GetValueOrDefault();

        #endregion Public properties

    }
}
