/*
 * Holds a sensor's settings as named values, each beside the unchanged value it had at the last
 * load or save, so the edited ones can be listed, saved or thrown away. A key is "under" a name when
 * it equals the name or starts with the name and "_", so "Uart_2" covers "Uart_2_Protocol" and
 * "Uart_2_CustomProtocol_1_Scale" but not "Uart_21_Protocol"; a null name covers every key. Every
 * real change is announced under the key's own name, followed by HasChanges and HasActiveChanges.
 * The load and save threads write and commit while the UI reads, so all access goes through one
 * lock, and the notifications are raised outside it.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SELROVIA.Config.Data
{
    public class DataStore : INotifyPropertyChanged
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, object> unchanged = new Dictionary<string, object>();
        /// <summary>
        /// Keys in the order they were first changed since their last commit; a key changed back to
        /// its unchanged value stays listed, Changes skips it.
        /// </summary>
        private readonly List<string> changed = new List<string>();
        /// <summary>
        /// The name Begin was last called with; HasActiveChanges looks only under it.
        /// </summary>
        private string scope;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string p = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
        }

        private static bool IsUnder(string key, string name)
        {
            return name == null || key == name || key.StartsWith(name + "_");
        }

        /// <summary>
        /// A key differs when it has a value on one side only, or unequal values on both.
        /// </summary>
        private bool Differs(string key)
        {
            var has = values.TryGetValue(key, out var value);
            var had = unchanged.TryGetValue(key, out var old);
            if (has != had) return true;
            return has && !Equals(value, old);
        }

        private bool AnyChange(string name)
        {
            foreach (var key in changed)
            {
                if (IsUnder(key, name) && Differs(key)) return true;
            }
            return false;
        }

        private void NotifyChanged(string name)
        {
            OnPropertyChanged(name);
            OnPropertyChanged(nameof(HasChanges));
            OnPropertyChanged(nameof(HasActiveChanges));
        }

        private T Get<T>(string name, T def)
        {
            lock (sync)
            {
                return values.TryGetValue(name, out var value) ? (T)value : def;
            }
        }

        private void Set(string name, object value)
        {
            lock (sync)
            {
                if (values.TryGetValue(name, out var current) && Equals(current, value)) return;
                values[name] = value;
                if (!changed.Contains(name)) changed.Add(name);
            }

            NotifyChanged(name);
        }

        public string GetText(string name, string def) => Get(name, def);

        public void SetText(string name, string value) => Set(name, value);

        public int GetInteger(string name, int def) => Get(name, def);

        public void SetInteger(string name, int value) => Set(name, value);

        public double GetDouble(string name, double def) => Get(name, def);

        public void SetDouble(string name, double value) => Set(name, value);

        public bool GetBool(string name, bool def) => Get(name, def);

        public void SetBool(string name, bool value) => Set(name, value);

        /// <summary>
        /// Drops the key's current value, so it reads as the caller's default again. Saving then
        /// lists it as changed when it had an unchanged value.
        /// </summary>
        public void Remove(string name)
        {
            lock (sync)
            {
                if (!values.Remove(name)) return;
                if (!changed.Contains(name)) changed.Add(name);
            }

            NotifyChanged(name);
        }

        /// <summary>
        /// The changed keys under name, in the order they were first changed.
        /// </summary>
        public IEnumerable<string> Changes(string name)
        {
            var list = new List<string>();
            lock (sync)
            {
                foreach (var key in changed)
                {
                    if (IsUnder(key, name) && Differs(key)) list.Add(key);
                }
            }
            return list;
        }

        private void CommitKeys(string name)
        {
            for (var i = 0; i < changed.Count; i++)
            {
                var key = changed[i];
                if (!IsUnder(key, name)) continue;

                if (values.TryGetValue(key, out var value)) unchanged[key] = value;
                else unchanged.Remove(key);

                changed.RemoveAt(i);
                i--;
            }
        }

        /// <summary>
        /// The current values under name become their unchanged values.
        /// </summary>
        public void Commit(string name)
        {
            lock (sync)
            {
                CommitKeys(name);
            }

            OnPropertyChanged(nameof(HasChanges));
            OnPropertyChanged(nameof(HasActiveChanges));
        }

        /// <summary>
        /// Starts editing the whole store, as after a load.
        /// </summary>
        public void Begin() => Begin(null);

        /// <summary>
        /// Commits name and makes it the scope HasActiveChanges watches.
        /// </summary>
        public void Begin(string name)
        {
            lock (sync)
            {
                CommitKeys(name);
                scope = name;
            }

            OnPropertyChanged(nameof(HasChanges));
            OnPropertyChanged(nameof(HasActiveChanges));
        }

        /// <summary>
        /// Gives every changed key its unchanged value back, or drops it when it had none, one key
        /// at a time in the order they were changed, announcing each before the next is restored:
        /// a listener that reads another key (as SensorModel reads a channel's type when its
        /// enabled flag changes) sees it as it was when that key changed. Then every property is
        /// announced (an empty name), as properties worked out from several keys are announced
        /// by their own setters only.
        /// </summary>
        public void Rollback()
        {
            List<string> keys;
            lock (sync)
            {
                keys = new List<string>(changed);
            }

            foreach (var key in keys)
            {
                lock (sync)
                {
                    changed.Remove(key);
                    if (!Differs(key)) continue;

                    if (unchanged.TryGetValue(key, out var old)) values[key] = old;
                    else values.Remove(key);
                }

                OnPropertyChanged(key);
            }
            OnPropertyChanged(nameof(HasChanges));
            OnPropertyChanged(nameof(HasActiveChanges));
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Forgets every value, unchanged ones included, and announces that everything changed.
        /// </summary>
        public void Clear()
        {
            lock (sync)
            {
                values.Clear();
                unchanged.Clear();
                changed.Clear();
                scope = null;
            }

            OnPropertyChanged();
        }

        public bool HasChanges
        {
            get
            {
                lock (sync)
                {
                    return AnyChange(null);
                }
            }
        }

        public bool HasActiveChanges
        {
            get
            {
                lock (sync)
                {
                    return AnyChange(scope);
                }
            }
        }
    }
}
