/*
 * Presents the Modbus face of one of the sensor's 20 Ethernet output channels. The Modbus values
 * live in a shared SensorModel under keys built from the channel number such as "Modbus_3_Unit",
 * while Enabled is the Ethernet channel's own "Ethernet_3_Enabled" key, so a Modbus output and an
 * Ethernet output of the same number are one channel and FindEmptyModbus and FindEmptyEthernet
 * draw from the same 20. Enabling it also sets the channel's type to TcpModbus, which makes
 * SensorModel list it among the active Modbus outputs. The store's change events are mapped back
 * to the matching property names. The link status is live and kept only in memory; it is pushed
 * in through Status and announced by NotifyStatusChange.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SELROVIA.Config.Annotations;
using SELROVIA.Shared.Commands.Ethernet;

namespace SELROVIA.Config.Models
{
    public sealed class ModbusModel : INotifyPropertyChanged
    {
        private readonly SensorModel store;
        /// <summary>
        /// The keys are fixed in the constructor from the channel number; Enabled and Type are
        /// the Ethernet channel's keys.
        /// </summary>
        public readonly string NameOfEnabled;
        public readonly string NameOfType;
        public readonly string NameOfFunction;
        public readonly string NameOfUnit;
        public readonly string NameOfRegister;
        public readonly string NameOfArpPeriod;
        public readonly string NameOfArpReplyTimeout;
        public readonly string NameOfTcpHandshakeEnabled;
        public readonly string NameOfTcpHandshakeTimeout;

        public ModbusModel(int index, SensorModel store)
        {
            Index = index;
            this.store = store;
            this.store.PropertyChanged += OnSensorPropertyChanged;

            NameOfEnabled = $"Ethernet_{index}_Enabled";
            NameOfType = $"Ethernet_{index}_Type";
            NameOfFunction = $"Modbus_{index}_Function";
            NameOfUnit = $"Modbus_{index}_Unit";
            NameOfRegister = $"Modbus_{index}_Register";
            NameOfArpPeriod = $"Modbus_{index}_ArpPeriod";
            NameOfArpReplyTimeout = $"Modbus_{index}_ArpReplyTimeout";
            NameOfTcpHandshakeEnabled = $"Modbus_{index}_TcpHandshakeEnabled";
            NameOfTcpHandshakeTimeout = $"Modbus_{index}_TcpHandshakeTimeout";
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

            if (e.PropertyName == NameOfFunction)
            {
                OnPropertyChanged(nameof(Function));
                return;
            }

            if (e.PropertyName == NameOfUnit)
            {
                OnPropertyChanged(nameof(Unit));
                return;
            }

            if (e.PropertyName == NameOfRegister)
            {
                OnPropertyChanged(nameof(Register));
                return;
            }

            if (e.PropertyName == NameOfArpPeriod)
            {
                OnPropertyChanged(nameof(ArpPeriod));
                return;
            }

            if (e.PropertyName == NameOfArpReplyTimeout)
            {
                OnPropertyChanged(nameof(ArpReplyTimeout));
                return;
            }

            if (e.PropertyName == NameOfTcpHandshakeEnabled)
            {
                OnPropertyChanged(nameof(TcpHandshakeEnabled));
                return;
            }

            if (e.PropertyName == NameOfTcpHandshakeTimeout)
            {
                OnPropertyChanged(nameof(TcpHandshakeTimeout));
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
            // The type is written first, so when Enabled changes SensorModel already sees a
            // Modbus channel and lists it with the Modbus outputs.
            set
            {
                if (value)
                {
                    store.SetInteger(NameOfType, (int)EthernetType.TcpModbus);
                }
                store.SetBool(NameOfEnabled, value);
            }
        }

        public EthernetStatus Status { get; set; }

        public int Function
        {
            get { return store.GetInteger(NameOfFunction, 0); }
            set { store.SetInteger(NameOfFunction, value); }
        }

        public int Unit
        {
            get { return store.GetInteger(NameOfUnit, 0); }
            set { store.SetInteger(NameOfUnit, value); }
        }

        public int Register
        {
            get { return store.GetInteger(NameOfRegister, 0); }
            set { store.SetInteger(NameOfRegister, value); }
        }

        public int ArpPeriod
        {
            get { return store.GetInteger(NameOfArpPeriod, 0); }
            set { store.SetInteger(NameOfArpPeriod, value); }
        }

        public int ArpReplyTimeout
        {
            get { return store.GetInteger(NameOfArpReplyTimeout, 0); }
            set { store.SetInteger(NameOfArpReplyTimeout, value); }
        }

        public bool TcpHandshakeEnabled
        {
            get { return store.GetBool(NameOfTcpHandshakeEnabled, false); }
            set { store.SetBool(NameOfTcpHandshakeEnabled, value); }
        }

        public int TcpHandshakeTimeout
        {
            get { return store.GetInteger(NameOfTcpHandshakeTimeout, 0); }
            set { store.SetInteger(NameOfTcpHandshakeTimeout, value); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
