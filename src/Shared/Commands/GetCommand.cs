namespace SELROVIA.Shared.Commands
{
    /// <summary>Base class for all get commands: takes the sensor's answer.</summary>
    public abstract class GetCommand : Command
    {
        protected int index;

        #region Public constructors

        public GetCommand()
        {
        }

        public GetCommand(int index)
        {
            this.index = index;
        }

        #endregion Public constructors

        #region Public methods

        /// <summary>Takes an answer line.</summary>
        /// <param name="value">The line without its CRLF.</param>
        /// <returns>True when the line answers this command.</returns>
        public abstract bool Deserialize(string value);

        #endregion Public methods

        #region Public properties

        public int Index => index;

        #endregion Public properties
    }
}
