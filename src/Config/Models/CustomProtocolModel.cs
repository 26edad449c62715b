/*
 * Manages the ordered list of custom protocol lines for one port, together with the port-level
 * header, checksum, unit and line count kept in the shared SensorModel. The list's events keep the
 * stored count in step and give new rows default values. After a removal they renumber the
 * remaining lines so their slots run from 1 without gaps, and clear the unused slots up to 20.
 * GetLine loads or creates the line for a given slot, and CanAdd caps the list at 4 lines for the
 * analog header and 20 otherwise.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SELROVIA.Config.Annotations;
using SELROVIA.Shared;

namespace SELROVIA.Config.Models
{
    public class CustomProtocolModel : INotifyPropertyChanged
    {
        public readonly string NameOfCount;
        public readonly string NameOfHeader;
        public readonly string NameOfUnit;
        public readonly string NameOfChecksum;
        /// <summary>
        /// Position i is expected to hold slot i + 1; both GetLine and the renumbering after a
        /// delete rely on that order.
        /// </summary>
        private readonly BindingList<CustomProtocolLineModel> variables;
        private readonly string header;
        private readonly int port;
        private readonly SensorModel store;

        public CustomProtocolModel(string header, int port, SensorModel store)
        {
            this.header = header;
            this.port = port;
            this.store = store;
            NameOfCount = $"{header}_{port}_CustomProtocol_Count";
            NameOfChecksum = $"{header}_{port}_CustomProtocol_Checksum";
            NameOfHeader = $"{header}_{port}_CustomProtocol_Header";
            NameOfUnit = $"{header}_{port}_CustomProtocol_Unit";
            variables = new BindingList<CustomProtocolLineModel>();
            variables.AllowNew = true;
            variables.AddingNew += OnAddingNew;
            variables.ListChanged += OnListChanged;
            this.store.PropertyChanged += StoreOnPropertyChanged;
        }

        /// <summary>
        /// Every change except Reset writes the list length to the store as Count. The Reset that
        /// Remove raises comes after the delete has already been handled, so it only refreshes
        /// CanAdd.
        /// </summary>
        private void OnListChanged(object? sender, ListChangedEventArgs e)
        {
            OnPropertyChanged(nameof(CanAdd));
            if (e.ListChangedType == ListChangedType.Reset)
            {
                return;
            }

            Count = variables.Count;

            // Each remaining line's values are copied into slot i + 1 through a temporary model
            // before the line is re-pointed there, because after ReInit the line reads the new
            // slot. Example: with slots 1, 2 and 3, deleting 2 leaves the old slot 3 line at
            // position 1, so its values are written under slot 2 and it is re-pointed there.
            // Working upward never overwrites a slot that a later line has yet to be read from.
            if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                for (var i = 0; i < variables.Count; i++)
                {
                    var line = variables[i];
                    var dummy = new CustomProtocolLineModel(header, port, i+1, store);
                    dummy.DecimalPlaces = line.DecimalPlaces;
                    dummy.Reference = line.Reference;
                    dummy.Scale = line.Scale;
                    dummy.Shift = line.Shift;
                    dummy.ZeroPadding = line.ZeroPadding;
                    dummy.PlusSign = line.PlusSign;
                    line.ReInit(port, i+1);
                }

                // Clears every slot past the new count up to 20, even when the header is analog.
                for (var i = variables.Count; i < 20; i++)
                {
                    var line = new CustomProtocolLineModel(header, port, i + 1, store);
                    line.Delete();
                }
            }
        }

        /// <summary>
        /// The new line takes slot Count + 1, computed before it is added, and gets scale 1, shift
        /// 0, 2 decimals, plus sign and padding 2.
        /// </summary>
        private void OnAddingNew(object? sender, AddingNewEventArgs e)
        {
            var line = new CustomProtocolLineModel(header, port, variables.Count + 1, store);
            line.Scale = 1;
            line.Shift = 0;
            line.DecimalPlaces = 2;
            line.PlusSign = true;
            line.ZeroPadding = 2;
            e.NewObject = line;
            OnPropertyChanged(nameof(CanAdd));
        }

        /// <summary>
        /// The header decides the analog case and with it the line limit.
        /// </summary>
        private void StoreOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == NameOfHeader)
            {
                OnPropertyChanged(nameof(IsAnalog));
                OnPropertyChanged(nameof(IsNotAnalog));
                OnPropertyChanged(nameof(CanAdd));
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Walks the list, pairing each position with a slot number. A slot beyond the list is
        /// appended with its own keys, so GetLine(5) on a two-line list adds a line keyed to slot 5
        /// at position 2. A slot below 1 is inserted at the front. New lines read whatever the
        /// store already holds for their keys.
        /// </summary>
        public CustomProtocolLineModel GetLine(int variable)
        {
            var position = 0;
            var slot = 1;

            while (position < variables.Count)
            {
                var child = variables[position];
                if (slot == variable)
                {
                    return child;
                } 
                
                if (slot > variable)
                {
                    var inserted = new CustomProtocolLineModel(header, port, variable, store);
                    variables.Insert(position, inserted);
                    
                    return inserted;
                }
                
                position++;
                slot++;
            }

            var appended = new CustomProtocolLineModel(header, port, variable, store);
            variables.Add(appended);
            OnPropertyChanged(nameof(CanAdd));
            return appended;
        }

        public void Remove(CustomProtocolLineModel line)
        {
            // The removal fires ItemDeleted first, which renumbers the lines and clears the freed
            // slots. Only then is AllowNew matched to CanAdd.
            if (variables.Remove(line))
            {
                variables.AllowNew = CanAdd;
                variables.ResetBindings();
            }
        }

        public BindingList<CustomProtocolLineModel> Variables
        {
            get
            {
                return variables;
            }
        }

        public bool CanAdd
        {
            get
            {
                if (IsAnalog)
                {
                    return variables.Count < 4;
                }
                return variables.Count < 20;
            }
        }
        
        public int Count
        {
            get { return store.GetInteger(NameOfCount, 0); }
            set { store.SetInteger(NameOfCount, value); }
        }
        
        public bool Checksum
        {
            get { return store.GetBool(NameOfChecksum, false); }
            set { store.SetBool(NameOfChecksum, value); }
        }
        
        public string Header
        {
            get { return store.GetText(NameOfHeader, string.Empty); }
            set { store.SetText(NameOfHeader, value); }
        }

        public bool IsAnalog
        {
            get
            {
                // Analog only when the header is exactly "$an".
                if (string.IsNullOrEmpty(Header))
                {
                    return false;
                }
                return Header == "$an";
            }
        }

        public bool IsNotAnalog
        {
            get { return !IsAnalog; }
        }
        
        public bool Unit
        {
            get { return store.GetBool(NameOfUnit, false); }
            set { store.SetBool(NameOfUnit, value); }
        }

        public SensorModel Sensor
        {
            get { return store; }
        }
        
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
