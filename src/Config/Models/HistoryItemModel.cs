/*
 * One sensor found on the network or on a serial port, or one entry of the connection history.
 * The connection string ("tcp://address:port" or "serial://COMn:baud") identifies it, as ID in
 * the services' lists and as Connection in the history. The services update a known item from
 * their own threads through the plain setters, then let the dispatcher run
 * DelegateNotifyEverythingChanged so bindings reread every property at once.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SELROVIA.Config.Annotations;

namespace SELROVIA.Config.Models
{
    public sealed class HistoryItemModel : INotifyPropertyChanged
    {
        private readonly string connection;

        public readonly Action DelegateNotifyEverythingChanged;

        public HistoryItemModel(string connection, string serial, string firmware, string hardware, string build, DateTime lastAccess)
        {
            this.connection = connection;
            Serial = serial;
            Firmware = firmware;
            Hardware = hardware;
            Build = build;
            LastAccess = lastAccess;
            DelegateNotifyEverythingChanged = NotifyEverythingChanged;
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void NotifyEverythingChanged()
        {
            OnPropertyChanged(nameof(ID));
            OnPropertyChanged(nameof(Connection));
            OnPropertyChanged(nameof(Serial));
            OnPropertyChanged(nameof(Hardware));
            OnPropertyChanged(nameof(Firmware));
            OnPropertyChanged(nameof(Build));
            OnPropertyChanged(nameof(LastAccess));
        }

        public string ID => connection;

        public string Connection => connection;

        public string Serial { get; set; }

        public string Hardware { get; set; }

        public string Firmware { get; set; }

        public string Build { get; set; }

        public DateTime LastAccess { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
