using System.ComponentModel;

namespace SELROVIA.Shared.Commands
{
    /// <summary>Base class for all commands sent to a sensor. Tells the lists on screen when its state or text changes.</summary>
    public abstract class Command : INotifyPropertyChanged
    {
        private CommandState state;

        #region Public methods

        /// <summary>Serializes the command.</summary>
        /// <returns>The serialized command as string.</returns>
        public abstract string Serialize();

        /// <summary>Raises PropertyChanged for <see cref="State"/>.</summary>
        public void NotifyStateChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State)));
        }

        /// <summary>Raises PropertyChanged for <see cref="Text"/>.</summary>
        public void NotifyTextChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
        }

        #endregion Public methods

        #region Public properties

        /// <summary>The request before an answer, the value after.</summary>
        public abstract string Text { get; }

        public CommandState State
        {
            get { return state; }
            set { state = value; }
        }

        #endregion Public properties

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
