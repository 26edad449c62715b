/*
 * Presents one crane joint's settings as bindable properties whose values live in a shared
 * SensorModel, under keys built from the joint number such as "CraneNode_2_Offset". Reads and
 * writes go straight to the store, and the store's change events are mapped back to the matching
 * property names, so a bound view refreshes no matter who wrote the value. The rotation sense is
 * the sign of one direction value: Direction3 for joint 1 and Direction2 for every other joint.
 * CounterClockwise and Offset both write that value. The encoder reading and its age are kept only
 * in memory and are pushed in through SetEncoder.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SELROVIA.Config.Annotations;
using SELROVIA.Shared;

namespace SELROVIA.Config.Models
{
    public sealed class CraneNodeModel : INotifyPropertyChanged
    {
        private readonly SensorModel store;
        /// <summary>
        /// The keys are fixed in the constructor from the joint number, so one instance always
        /// addresses the same joint's entries.
        /// </summary>
        public readonly string NameOfDirection1;
        public readonly string NameOfDirection2;
        public readonly string NameOfDirection3;
        public readonly string NameOfOffset;
        public readonly string NameOfDistance1;
        public readonly string NameOfDistance2;
        public readonly string NameOfDistance3;
        public readonly string NameOfType;

        public CraneNodeModel(int node, SensorModel store)
        {
            Node = node;
            this.store = store;
            // Subscribing lets values written by any other holder of the store reach this model's
            // bindings.
            this.store.PropertyChanged += OnSensorPropertyChanged;

            NameOfDirection1 = $"CraneNode_{node}_Direction1";
            NameOfDirection2 = $"CraneNode_{node}_Direction2";
            NameOfDirection3 = $"CraneNode_{node}_Direction3";
            
            NameOfDistance1 = $"CraneNode_{node}_Distance1";
            NameOfDistance2 = $"CraneNode_{node}_Distance2";
            NameOfDistance3 = $"CraneNode_{node}_Distance3";

            NameOfOffset = $"CraneNode_{node}_Offset";
            NameOfType = $"CraneNode_{node}_Type";
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares the changed key with this joint's keys and re-raises the property that the key
        /// backs. Keys of other joints or of unrelated settings match no branch and are ignored. A
        /// type change also refreshes IsTelescopic, and each direction change refreshes
        /// CounterClockwise, because both are derived from those values.
        /// </summary>
        private void OnSensorPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SensorModel.HasActiveChanges))
            {
                OnPropertyChanged(nameof(HasActiveChanges));
                return;
            }

            if (e.PropertyName == NameOfType)
            {
                OnPropertyChanged(nameof(Type));
                OnPropertyChanged(nameof(IsTelescopic));
                return;
            }

            if (e.PropertyName == NameOfDirection1)
            {
                OnPropertyChanged(nameof(Direction1));
                OnPropertyChanged(nameof(CounterClockwise));
                return;
            }

            if (e.PropertyName == NameOfDirection2)
            {
                OnPropertyChanged(nameof(Direction2));
                OnPropertyChanged(nameof(CounterClockwise));
                return;
            }

            if (e.PropertyName == NameOfDirection3)
            {
                OnPropertyChanged(nameof(Direction3));
                OnPropertyChanged(nameof(CounterClockwise));
                return;
            }

            if (e.PropertyName == NameOfDistance1)
            {
                OnPropertyChanged(nameof(Distance1));
                return;
            }
            
            if (e.PropertyName == NameOfDistance2)
            {
                OnPropertyChanged(nameof(Distance2));
                return;
            }

            if (e.PropertyName == NameOfDistance3)
            {
                OnPropertyChanged(nameof(Distance3));
                return;
            }
            
            if (e.PropertyName == NameOfOffset)
            {
                OnPropertyChanged(nameof(Offset));
                return;
            }
        }

        /// <summary>
        /// Encoder and Age are not stored, so no store event ever announces them, and both
        /// notifications must be raised here.
        /// </summary>
        public void SetEncoder(double value,double age)
        {
            Encoder = value;
            Age = age;
            OnPropertyChanged(nameof(Encoder));
            OnPropertyChanged(nameof(Age));
        }
        
        /// <summary>
        /// Forwarded from the store; the handler above re-raises its change.
        /// </summary>
        public bool HasActiveChanges => store.HasActiveChanges;

        public int Node { get; private set; }
        
        public CraneNodeType Type
        {
            // A missing key reads as 0 and is cast to the enum as it stands.
            get { return (CraneNodeType)store.GetInteger(NameOfType, 0); }
            set { store.SetInteger(NameOfType, (int)value); }
        }

        public double Direction1
        {
            // A missing direction key reads as 0, which CounterClockwise treats as not
            // counter-clockwise because 0 is not below zero.
            get { return store.GetDouble(NameOfDirection1, 0); }
            set { store.SetDouble(NameOfDirection1, value); }
        }
        
        public double Direction2
        {
            get { return store.GetDouble(NameOfDirection2, 0); }
            set { store.SetDouble(NameOfDirection2, value); }
        }
        
        public double Direction3
        {
            get { return store.GetDouble(NameOfDirection3, 0); }
            set { store.SetDouble(NameOfDirection3, value); }
        }
        
        public double Distance1
        {
            get { return store.GetDouble(NameOfDistance1, 0); }
            set { store.SetDouble(NameOfDistance1, value); }
        }
        
        public double Distance2
        {
            get { return store.GetDouble(NameOfDistance2, 0); }
            set { store.SetDouble(NameOfDistance2, value); }
        }
        
        public double Distance3
        {
            get { return store.GetDouble(NameOfDistance3, 0); }
            set { store.SetDouble(NameOfDistance3, value); }
        }

        public double Encoder
        {
            get;
            private set;
        }

        public double Age
        {
            get;
            private set;
        }

        /// <summary>
        /// Reads the sign of the joint's direction value. For Node 1, a Direction3 of -1 gives
        /// true; for any other node, a Direction2 of 0 or +1 gives false. Setting it overwrites
        /// that value with exactly -1 or +1, dropping any other magnitude, and then raises all
        /// three directions so bindings stay consistent whichever one changed.
        /// </summary>
        public bool CounterClockwise
        {
            get
            {
                if (Node == 1)
                {
                    return Direction3 < 0;
                }
                else
                {
                    return Direction2 < 0;
                }
            }
            set
            {
                if (Node == 1)
                {
                    if (value)
                    {
                        Direction3 = -1;
                    }
                    else
                    {
                        Direction3 = +1;
                    }
                }
                else
                {
                    if (value)
                    {
                        Direction2 = -1;
                    }
                    else
                    {
                        Direction2 = +1;
                    }
                }
                OnPropertyChanged(nameof(Direction1));
                OnPropertyChanged(nameof(Direction2));
                OnPropertyChanged(nameof(Direction3));
                OnPropertyChanged(nameof(CounterClockwise));
            }
        }

        /// <summary>
        /// Only Slider counts as telescopic; clearing the flag writes Rotator even when the stored
        /// type was some other value.
        /// </summary>
        public bool IsTelescopic
        {
            get { return Type == CraneNodeType.Slider; }
            set
            {
                if (value)
                {
                    Type = CraneNodeType.Slider;
                }
                else
                {
                    Type = CraneNodeType.Rotator;
                }
                OnPropertyChanged(nameof(Type));
            }
        }
        
        public double Offset
        {
            get { return store.GetDouble(NameOfOffset, 0); }
            // Writing an offset also forces the joint's sign value to a unit value: 0 or 0.5
            // becomes +1, while -1 and +1 are kept. This gives CounterClockwise a definite value
            // once an offset is set.
            set
            {
                store.SetDouble(NameOfOffset, value);
                if (Node == 1)
                {
                    if (Direction3 != -1 && Direction3 != 1)
                    {
                        Direction3 = +1;
                    }
                }
                else
                {
                    if (Direction2 != -1 && Direction2 != 1)
                    {
                        Direction2 = +1;
                    }
                }

                OnPropertyChanged(nameof(Direction2));
                OnPropertyChanged(nameof(Direction3));
                OnPropertyChanged(nameof(CounterClockwise));
            }
        }
        
        public event PropertyChangedEventHandler? PropertyChanged;
    }
    
}
