/*
 * Builds the fixed query for the external input aiding setting and parses the device's reply into
 * an ExternalInputAiding value. Serialize is sent first; a later Deserialize call stores the
 * answer, and Text and Aiding read it back.
 */
using System;
using System.Collections.Generic;

namespace SELROVIA.Shared.Commands.Inputs
{
    public class GetAidingInputSourceCommand : GetCommand
    {

        /// <summary>
        /// Stays null until a reply parses, so Text can tell a pending query from an answered one.
        /// </summary>
        private ExternalInputAiding? aiding = null;

        #region Public constructors

        public GetAidingInputSourceCommand()
        {
        }

        #endregion public constructors

        #region Public methods

        public override string Serialize()
        {
            return "$gphokg\r\n";
        }

        public override bool Deserialize(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                return false;
            if (!msg.StartsWith("$gphoka,"))
                return false;
            string[] parts = msg.Split(',');
            // The reply must hold exactly two fields, the prefix and one number, as in
            // "$gphoka,2".
            if (parts.Length != 2)
                return false;
            int tmp;
            if (!int.TryParse(parts[1], out tmp))
                return false;
            // The cast accepts any integer, even one that is not a declared member of the enum.
            this.aiding = (ExternalInputAiding)tmp;

            return true;
        }

        #endregion Public properties

        #region Public properties

        public override string Text =>
            aiding.HasValue == true
                ? string.Format("External Input Aiding = {0}", this.aiding)
                : "Get External Input Aiding";

        public ExternalInputAiding Aiding =>
            aiding.GetValueOrDefault();
        #endregion Public properties
    }
}
