/*
 * Presents one analog output channel's mode as a bindable property whose value lives in a shared
 * SensorModel under "Analog_{index}_Mode". The store's change events for that key are mapped back
 * to Mode, so a bound view refreshes when SensorModel sets every channel at once.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SELROVIA.Config.Annotations;
using SELROVIA.Shared.Commands;

namespace SELROVIA.Config.Models
{
    public sealed class AnalogOutputModel : INotifyPropertyChanged
    {
        private readonly SensorModel store;
        public readonly string NameOfMode;

        public AnalogOutputModel(int index, SensorModel store)
        {
            Index = index;
            this.store = store;
            this.store.PropertyChanged += OnSensorPropertyChanged;

            NameOfMode = $"Analog_{index}_Mode";
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnSensorPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == NameOfMode)
            {
                OnPropertyChanged(nameof(Mode));
            }
        }

        public int Index { get; private set; }

        public AnalogOutputMode Mode
        {
            // A missing key reads as 0 and is cast to the enum as it stands.
            get { return (AnalogOutputMode)store.GetInteger(NameOfMode, 0); }
            set { store.SetInteger(NameOfMode, (int)value); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
