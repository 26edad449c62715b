/*
 * A list whose inherited add and remove calls raise no notifications; listeners learn of changes
 * only through Reset.
 */
using System.Collections.Specialized;
using System.Collections.Generic;

namespace SELROVIA.Config.Data
{
    public class DataList<T> : List<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// Call this after editing items so that listeners reread the whole list.
        /// </summary>
        public void Reset() => CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        public event NotifyCollectionChangedEventHandler? CollectionChanged;
    }
}
