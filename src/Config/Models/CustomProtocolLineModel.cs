/*
 * Presents one variable line of a port's user-defined output protocol as bindable properties
 * backed by a shared SensorModel, each under a key of the form
 * "{header}_{port}_CustomProtocol_{variable}_{field}". ReInit rebuilds the keys, so the same
 * object can be pointed at another slot. Values at the old slot are not carried over, so a caller
 * must copy them first. Delete drops all seven keys of the current slot.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SELROVIA.Config.Annotations;
using SELROVIA.Shared;

namespace SELROVIA.Config.Models
{
    public class CustomProtocolLineModel : INotifyPropertyChanged
    {
        public string NameOfVariable;
        public string NameOfReference;
        public string NameOfDecimalPlaces;
        public string NameOfZeroPadding;
        public string NameOfPlusSign;
        public string NameOfScale;
        public string NameOfShift;
        private readonly SensorModel store;
        /// <summary>
        /// Key prefix; together with the port and slot number it decides which store entries this
        /// line addresses.
        /// </summary>
        private readonly string header;

        private CustomProtocolLineModel()
        {
        }

        public CustomProtocolLineModel(string header, int port, int variable, SensorModel store)
        {
            this.store = store;
            this.header = header;
            ReInit(port, variable);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            if (propertyName == NameOfVariable)
            {
                OnPropertyChanged(nameof(Variable));
            }
            else if (propertyName == NameOfReference)
            {
                OnPropertyChanged(nameof(Reference));
            }
            else if (propertyName == NameOfDecimalPlaces)
            {
                OnPropertyChanged(nameof(DecimalPlaces));
            }
            else if (propertyName == NameOfZeroPadding)
            {
                OnPropertyChanged(nameof(ZeroPadding));
            }
            else if (propertyName == NameOfPlusSign)
            {
                OnPropertyChanged(nameof(PlusSign));
            }
            else if (propertyName == NameOfScale)
            {
                OnPropertyChanged(nameof(Scale));
            }
            else if (propertyName == NameOfShift)
            {
                OnPropertyChanged(nameof(Shift));
            }
            
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        public override string ToString()
        {
            // Variable is padded to two digits, so slot 3 prints as "[03]".
            return $"[{Variable:00}] Ref={Reference}, Decimals = {DecimalPlaces}, Padding = {ZeroPadding}";
        }

        /// <summary>
        /// The keys are rebuilt first, so the Variable write that follows lands under the new
        /// slot's key. For example, ReInit(1, 2) writes 2 into
        /// "{header}_1_CustomProtocol_2_Variable". The other fields then read from the new slot and
        /// show its stored values, or their defaults if it holds none.
        /// </summary>
        public void ReInit(int port, int variable)
        {
            NameOfVariable = $"{header}_{port}_CustomProtocol_{variable}_Variable";
            NameOfReference = $"{header}_{port}_CustomProtocol_{variable}_Reference";
            NameOfDecimalPlaces = $"{header}_{port}_CustomProtocol_{variable}_DecimalPlaces";
            NameOfZeroPadding = $"{header}_{port}_CustomProtocol_{variable}_ZeroPadding";
            NameOfPlusSign = $"{header}_{port}_CustomProtocol_{variable}_PlusSign";
            NameOfScale = $"{header}_{port}_CustomProtocol_{variable}_Scale";
            NameOfShift = $"{header}_{port}_CustomProtocol_{variable}_Shift";
            Variable = variable;
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Raises every field so bindings reread them after the keys change.
        /// </summary>
        public void NotifyPropertyChanged()
        {
            OnPropertyChanged(nameof(Reference));
            OnPropertyChanged(nameof(Scale));
            OnPropertyChanged(nameof(Shift));
            OnPropertyChanged(nameof(Variable));
            OnPropertyChanged(nameof(DecimalPlaces));
            OnPropertyChanged(nameof(PlusSign));
            OnPropertyChanged(nameof(ZeroPadding));
        }
        
        public void Delete()
        {
            // Removes only the current slot's keys; afterwards the object still reads, now getting
            // the defaults.
            store.Remove(NameOfVariable);
            store.Remove(NameOfReference);
            store.Remove(NameOfDecimalPlaces);
            store.Remove(NameOfZeroPadding);
            store.Remove(NameOfPlusSign);
            store.Remove(NameOfScale);
            store.Remove(NameOfShift);
        }

        public int Variable
        {
            get { return store.GetInteger(NameOfVariable, 0); }
            set { store.SetInteger(NameOfVariable, value); }
        }

        public ReferenceVariable Reference
        {
            // Stored as an integer through a byte cast, so only values 0–255 round-trip.
            get { return (ReferenceVariable)(byte)store.GetInteger(NameOfReference, 0); }
            set { store.SetInteger(NameOfReference, (byte)value); }
        }

        public int DecimalPlaces
        {
            get { return store.GetInteger(NameOfDecimalPlaces, 0); }
            set { store.SetInteger(NameOfDecimalPlaces, value); }
        }
        
        public int ZeroPadding
        {
            get { return store.GetInteger(NameOfZeroPadding, 0); }
            set { store.SetInteger(NameOfZeroPadding, value); }
        }

        public bool PlusSign
        {
            get { return store.GetBool(NameOfPlusSign, false); }
            set { store.SetBool(NameOfPlusSign, value); }
        }
        
        public double Scale
        {
            // An unset scale reads as 0, not 1; lines added through the list in
            // CustomProtocolModel get 1 written explicitly.
            get { return store.GetDouble(NameOfScale, 0); }
            set { store.SetDouble(NameOfScale, value); }
        }

        public double Shift
        {
            get { return store.GetDouble(NameOfShift, 0); }
            set { store.SetDouble(NameOfShift, value); }
        }
        
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
