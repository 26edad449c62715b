/*
 * Presents one of the sensor's 20 Ethernet output channels as bindable properties whose values
 * live in a shared SensorModel, under keys built from the channel number such as
 * "Ethernet_3_Protocol". Reads and writes go straight to the store, and the store's change events
 * are mapped back to the matching property names. The same channel is shown as a ModbusModel when
 * its type is TcpModbus; SensorModel sorts it into its active lists by Enabled and Type. The link
 * status is live and kept only in memory; it is pushed in through Status and announced by
 * NotifyStatusChange.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SELROVIA.Config.Annotations;
using SELROVIA.Shared;
using SELROVIA.Shared.Commands.Ethernet;

namespace SELROVIA.Config.Models
{
    public sealed class EthernetModel : INotifyPropertyChanged
    {
        private readonly SensorModel store;
        /// <summary>
        /// The keys are fixed in the constructor from the channel number, so one instance always
        /// addresses the same channel's entries.
        /// </summary>
        public readonly string NameOfEnabled;
        public readonly string NameOfType;
        public readonly string NameOfOutputRate;
        public readonly string NameOfProtocol;
        public readonly string NameOfMeasurementPoint;
        public readonly string NameOfPaused;
        public readonly string NameOfIP;
        public readonly string NameOfPort;

        public EthernetModel(int index, SensorModel store)
        {
            Index = index;
            this.store = store;
            this.store.PropertyChanged += OnSensorPropertyChanged;

            NameOfEnabled = $"Ethernet_{index}_Enabled";
            NameOfType = $"Ethernet_{index}_Type";
            NameOfOutputRate = $"Ethernet_{index}_OutputRate";
            NameOfProtocol = $"Ethernet_{index}_Protocol";
            NameOfMeasurementPoint = $"Ethernet_{index}_MeasurementPoint";
            NameOfPaused = $"Ethernet_{index}_Paused";
            NameOfIP = $"Ethernet_{index}_IP";
            NameOfPort = $"Ethernet_{index}_Port";

            CustomProtocol = new CustomProtocolModel("Ethernet", index, store);
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Re-raises the property that the changed key backs; keys of other channels or of
        /// unrelated settings match no branch and are ignored.
        /// </summary>
        private void OnSensorPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == NameOfEnabled)
            {
                OnPropertyChanged(nameof(Enabled));
                return;
            }

            if (e.PropertyName == NameOfType)
            {
                OnPropertyChanged(nameof(Type));
                return;
            }

            if (e.PropertyName == NameOfOutputRate)
            {
                OnPropertyChanged(nameof(OutputRate));
                return;
            }

            if (e.PropertyName == NameOfProtocol)
            {
                OnPropertyChanged(nameof(Protocol));
                return;
            }

            if (e.PropertyName == NameOfMeasurementPoint)
            {
                OnPropertyChanged(nameof(MeasurementPoint));
                return;
            }

            if (e.PropertyName == NameOfPaused)
            {
                OnPropertyChanged(nameof(Paused));
                return;
            }

            if (e.PropertyName == NameOfIP)
            {
                OnPropertyChanged(nameof(IP));
                return;
            }

            if (e.PropertyName == NameOfPort)
            {
                OnPropertyChanged(nameof(Port));
                return;
            }
        }

        /// <summary>
        /// Status is not stored, so no store event ever announces it.
        /// </summary>
        public void NotifyStatusChange()
        {
            OnPropertyChanged(nameof(Status));
        }

        public int Index { get; private set; }

        public bool Enabled
        {
            get { return store.GetBool(NameOfEnabled, false); }
            set { store.SetBool(NameOfEnabled, value); }
        }

        public EthernetType Type
        {
            // A missing key reads as 0 and is cast to the enum as it stands.
            get { return (EthernetType)store.GetInteger(NameOfType, 0); }
            set { store.SetInteger(NameOfType, (int)value); }
        }

        public Protocol Protocol
        {
            get { return (Protocol)store.GetInteger(NameOfProtocol, 0); }
            set { store.SetInteger(NameOfProtocol, (int)value); }
        }

        public EthernetStatus Status { get; set; }

        public int OutputRate
        {
            get { return store.GetInteger(NameOfOutputRate, 0); }
            set { store.SetInteger(NameOfOutputRate, value); }
        }

        public int MeasurementPoint
        {
            get { return store.GetInteger(NameOfMeasurementPoint, 0); }
            set { store.SetInteger(NameOfMeasurementPoint, value); }
        }

        public bool Paused
        {
            get { return store.GetBool(NameOfPaused, false); }
            set { store.SetBool(NameOfPaused, value); }
        }

        public string IP
        {
            get { return store.GetText(NameOfIP, string.Empty); }
            set { store.SetText(NameOfIP, value); }
        }

        public int Port
        {
            get { return store.GetInteger(NameOfPort, 0); }
            set { store.SetInteger(NameOfPort, value); }
        }

        public CustomProtocolModel CustomProtocol { get; private set; }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
