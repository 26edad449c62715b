/*
 * Presents one UART port's output settings as bindable properties whose values live in a shared
 * SensorModel, under keys built from the port number such as "Uart_2_Protocol". Reads and writes
 * go straight to the store, and the store's change events are mapped back to the matching
 * property names, so a bound view refreshes no matter who wrote the value. Baud rate and parity
 * are separate keys but go to the sensor in one command. The port's custom protocol keeps its
 * values in the same store under "Uart_{port}_CustomProtocol_...".
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SELROVIA.Config.Annotations;
using SELROVIA.Input;
using SELROVIA.Shared;

namespace SELROVIA.Config.Models
{
    public sealed class UartModel : INotifyPropertyChanged
    {
        private readonly SensorModel store;
        /// <summary>
        /// The keys are fixed in the constructor from the port number, so one instance always
        /// addresses the same port's entries.
        /// </summary>
        public readonly string NameOfProtocol;
        public readonly string NameOfOutputRate;
        public readonly string NameOfBaudrate;
        public readonly string NameOfParity;
        public readonly string NameOfMeasurementPoint;

        public UartModel(int port, SensorModel store)
        {
            Port = port;
            this.store = store;
            this.store.PropertyChanged += OnSensorPropertyChanged;

            NameOfProtocol = $"Uart_{port}_Protocol";
            NameOfOutputRate = $"Uart_{port}_OutputRate";
            NameOfBaudrate = $"Uart_{port}_Baudrate";
            NameOfParity = $"Uart_{port}_Parity";
            NameOfMeasurementPoint = $"Uart_{port}_MeasurementPoint";

            CustomProtocol = new CustomProtocolModel("Uart", port, store);
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Re-raises the property that the changed key backs; keys of other ports or of unrelated
        /// settings match no branch and are ignored.
        /// </summary>
        private void OnSensorPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == NameOfProtocol)
            {
                OnPropertyChanged(nameof(Protocol));
                return;
            }

            if (e.PropertyName == NameOfOutputRate)
            {
                OnPropertyChanged(nameof(OutputRate));
                return;
            }

            if (e.PropertyName == NameOfBaudrate)
            {
                OnPropertyChanged(nameof(BaudRate));
                return;
            }

            if (e.PropertyName == NameOfParity)
            {
                OnPropertyChanged(nameof(Parity));
                return;
            }

            if (e.PropertyName == NameOfMeasurementPoint)
            {
                OnPropertyChanged(nameof(MeasurementPoint));
                return;
            }
        }

        public int Port { get; private set; }

        public Protocol Protocol
        {
            // A missing key reads as 0 and is cast to the enum as it stands.
            get { return (Protocol)store.GetInteger(NameOfProtocol, 0); }
            set { store.SetInteger(NameOfProtocol, (int)value); }
        }

        public int OutputRate
        {
            get { return store.GetInteger(NameOfOutputRate, 0); }
            set { store.SetInteger(NameOfOutputRate, value); }
        }

        public int BaudRate
        {
            get { return store.GetInteger(NameOfBaudrate, 0); }
            set { store.SetInteger(NameOfBaudrate, value); }
        }

        public Parity Parity
        {
            get { return (Parity)store.GetInteger(NameOfParity, 0); }
            set { store.SetInteger(NameOfParity, (int)value); }
        }

        public int MeasurementPoint
        {
            get { return store.GetInteger(NameOfMeasurementPoint, 0); }
            set { store.SetInteger(NameOfMeasurementPoint, value); }
        }

        public CustomProtocolModel CustomProtocol { get; private set; }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
