/*
 * One live-values panel, for one measurement point. Its expansion is kept in the application
 * settings (IsMP1Expanded to IsMP3Expanded), so the next start opens the same panels. Data is
 * replaced by the read thread with each live frame and announced later on the dispatcher through
 * NotifyDataChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SELROVIA.Config.Annotations;

namespace SELROVIA.Config.Models
{
    public sealed class ValuesPanelModel : INotifyPropertyChanged
    {
        private readonly int index;
        private string title = string.Empty;

        public ValuesPanelModel(int index)
        {
            this.index = index;
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyDataChanged()
        {
            OnPropertyChanged(nameof(Data));
        }

        /// <summary>
        /// Reads and writes the settings flag of this panel's point; points past 3 have none.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                switch (index)
                {
                    case 1: return App.Settings.IsMP1Expanded;
                    case 2: return App.Settings.IsMP2Expanded;
                    case 3: return App.Settings.IsMP3Expanded;
                }
                return false;
            }
            set
            {
                switch (index)
                {
                    case 1: App.Settings.IsMP1Expanded = value; break;
                    case 2: App.Settings.IsMP2Expanded = value; break;
                    case 3: App.Settings.IsMP3Expanded = value; break;
                }
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null until the first live frame of this point arrives.
        /// </summary>
        public ValueDataModel Data { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
