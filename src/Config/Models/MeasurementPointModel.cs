/*
 * Presents one measurement point's settings as bindable properties whose values live in a shared
 * SensorModel, under keys built from the point number such as "MP_2_RollInversion". Reads and
 * writes go straight to the store, and the store's change events are mapped back to the matching
 * property names, so a bound view refreshes no matter who wrote the value. The three distance
 * vector parts are separate keys but go to the sensor in one command.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SELROVIA.Config.Annotations;
using SELROVIA.Shared.Commands.MeasurementPoint;

namespace SELROVIA.Config.Models
{
    /// <summary>
    /// Keeps no setting values of its own: every getter reads the store anew, so two instances
    /// built with the same index see and write the same entries.
    /// </summary>
    public sealed class MeasurementPointModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor subscribes to this store's PropertyChanged, so the handler links the
        /// store to this instance for as long as it stays attached.
        /// </summary>
        private readonly SensorModel store;
        /// <summary>
        /// The keys are fixed in the constructor from the point number, so one instance always
        /// addresses the same point's entries.
        /// </summary>
        public readonly string NameOfAccelerationsFilter;
        public readonly string NameOfRemoteHeaveFilter;
        public readonly string NameOfRollInversion;
        public readonly string NameOfPitchInversion;
        public readonly string NameOfYawInversion;
        public readonly string NameOfSurgeInversion;
        public readonly string NameOfSwayInversion;
        public readonly string NameOfHeaveInversion;
        /// <summary>
        /// Each axis is its own key, so writing X alone changes only that entry and raises only
        /// DistanceVectorX.
        /// </summary>
        public readonly string NameOfDistanceVectorX;
        public readonly string NameOfDistanceVectorY;
        public readonly string NameOfDistanceVectorZ;
        public readonly string NameOfTranslationalCoordinates;
        public readonly string NameOfSystemCoordinates;

        /// <summary>
        /// The index is not range-checked; any integer forms keys, so index 12 gives
        /// "MP_12_YawInversion" whether or not the sensor has such a point.
        /// </summary>
        public MeasurementPointModel(int index, SensorModel store)
        {
            Index = index;
            this.store = store;
            // Through this subscription a write from any writer of the store, not only through
            // this instance's setters, refreshes bindings on this model.
            this.store.PropertyChanged += OnSensorPropertyChanged;

            NameOfAccelerationsFilter = $"MP_{index}_AccelerationsFilter";
            NameOfRemoteHeaveFilter = $"MP_{index}_RemoteHeaveFilter";
            NameOfRollInversion = $"MP_{index}_RollInversion";
            NameOfPitchInversion = $"MP_{index}_PitchInversion";
            NameOfYawInversion = $"MP_{index}_YawInversion";
            NameOfSurgeInversion = $"MP_{index}_SurgeInversion";
            NameOfSwayInversion = $"MP_{index}_SwayInversion";
            NameOfHeaveInversion = $"MP_{index}_HeaveInversion";
            NameOfDistanceVectorX = $"MP_{index}_DistanceVectorX";
            NameOfDistanceVectorY = $"MP_{index}_DistanceVectorY";
            NameOfDistanceVectorZ = $"MP_{index}_DistanceVectorZ";
            // The key's spelling must match what the store holds, not the property or enum name:
            // this property is TranslationalCoordinates while its type is TranslationCoordinates.
            NameOfTranslationalCoordinates = $"MP_{index}_TranslationalCoordinates";
            NameOfSystemCoordinates = $"MP_{index}_SystemCoordinates";
        }

        /// <summary>
        /// The caller-name default is never relied on here, as every call passes nameof explicitly.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // Raised on whatever thread the store raised its own event on.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Re-raises the property that the changed key backs; keys of other points or of unrelated
        /// settings match no branch and are ignored.
        /// </summary>
        private void OnSensorPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The key fields are non-null after construction, so a store event with a null or
            // empty name, meaning every property changed, matches no branch and is not forwarded
            // here.
            if (e.PropertyName == NameOfAccelerationsFilter)
            {
                OnPropertyChanged(nameof(AccelerationsFilter));
                // Each key names one property, so at most one branch can match and the rest are
                // skipped.
                return;
            }

            if (e.PropertyName == NameOfRemoteHeaveFilter)
            {
                OnPropertyChanged(nameof(RemoteHeaveFilter));
                return;
            }

            if (e.PropertyName == NameOfRollInversion)
            {
                OnPropertyChanged(nameof(RollInversion));
                return;
            }

            if (e.PropertyName == NameOfPitchInversion)
            {
                OnPropertyChanged(nameof(PitchInversion));
                return;
            }

            if (e.PropertyName == NameOfYawInversion)
            {
                OnPropertyChanged(nameof(YawInversion));
                return;
            }

            if (e.PropertyName == NameOfSurgeInversion)
            {
                OnPropertyChanged(nameof(SurgeInversion));
                return;
            }

            if (e.PropertyName == NameOfSwayInversion)
            {
                OnPropertyChanged(nameof(SwayInversion));
                return;
            }

            if (e.PropertyName == NameOfHeaveInversion)
            {
                OnPropertyChanged(nameof(HeaveInversion));
                return;
            }

            // A change of one axis raises only its own property; a view showing the whole vector
            // must listen to all three.
            if (e.PropertyName == NameOfDistanceVectorX)
            {
                OnPropertyChanged(nameof(DistanceVectorX));
                return;
            }

            if (e.PropertyName == NameOfDistanceVectorY)
            {
                OnPropertyChanged(nameof(DistanceVectorY));
                return;
            }

            if (e.PropertyName == NameOfDistanceVectorZ)
            {
                OnPropertyChanged(nameof(DistanceVectorZ));
                return;
            }

            if (e.PropertyName == NameOfTranslationalCoordinates)
            {
                OnPropertyChanged(nameof(TranslationalCoordinates));
                return;
            }

            if (e.PropertyName == NameOfSystemCoordinates)
            {
                OnPropertyChanged(nameof(SystemCoordinates));
                return;
            }
        }

        /// <summary>
        /// The keys were already built from this value, so changing it would not readdress them;
        /// the setter is private for that reason.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Nothing is cached, so the getter after a set returns whatever the store then holds; a
        /// missing key reads as false.
        /// </summary>
        public bool AccelerationsFilter
        {
            get { return store.GetBool(NameOfAccelerationsFilter, false); }
            set { store.SetBool(NameOfAccelerationsFilter, value); }
        }

        public bool RemoteHeaveFilter
        {
            get { return store.GetBool(NameOfRemoteHeaveFilter, false); }
            set { store.SetBool(NameOfRemoteHeaveFilter, value); }
        }

        public bool RollInversion
        {
            get { return store.GetBool(NameOfRollInversion, false); }
            set { store.SetBool(NameOfRollInversion, value); }
        }

        public bool PitchInversion
        {
            get { return store.GetBool(NameOfPitchInversion, false); }
            set { store.SetBool(NameOfPitchInversion, value); }
        }

        public bool YawInversion
        {
            get { return store.GetBool(NameOfYawInversion, false); }
            set { store.SetBool(NameOfYawInversion, value); }
        }

        public bool SurgeInversion
        {
            get { return store.GetBool(NameOfSurgeInversion, false); }
            set { store.SetBool(NameOfSurgeInversion, value); }
        }

        public bool SwayInversion
        {
            get { return store.GetBool(NameOfSwayInversion, false); }
            set { store.SetBool(NameOfSwayInversion, value); }
        }

        public bool HeaveInversion
        {
            get { return store.GetBool(NameOfHeaveInversion, false); }
            set { store.SetBool(NameOfHeaveInversion, value); }
        }

        /// <summary>
        /// A missing key reads as 0, so an unset vector reads as (0, 0, 0).
        /// </summary>
        public double DistanceVectorX
        {
            get { return store.GetDouble(NameOfDistanceVectorX, 0); }
            set { store.SetDouble(NameOfDistanceVectorX, value); }
        }

        public double DistanceVectorY
        {
            get { return store.GetDouble(NameOfDistanceVectorY, 0); }
            set { store.SetDouble(NameOfDistanceVectorY, value); }
        }

        public double DistanceVectorZ
        {
            get { return store.GetDouble(NameOfDistanceVectorZ, 0); }
            set { store.SetDouble(NameOfDistanceVectorZ, value); }
        }

        public TranslationCoordinates TranslationalCoordinates
        {
            // A missing key reads as 0 and is cast to the enum as it stands.
            get { return (TranslationCoordinates)store.GetInteger(NameOfTranslationalCoordinates, 0); }
            set { store.SetInteger(NameOfTranslationalCoordinates, (int)value); }
        }

        /// <summary>
        /// As with TranslationalCoordinates, an integer with no matching member comes back as an
        /// unnamed enum value rather than an error.
        /// </summary>
        public SystemCoordinates SystemCoordinates
        {
            get { return (SystemCoordinates)store.GetInteger(NameOfSystemCoordinates, 0); }
            set { store.SetInteger(NameOfSystemCoordinates, (int)value); }
        }

        /// <summary>
        /// Raised only by OnPropertyChanged, which runs once for each store key this instance
        /// matches.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
