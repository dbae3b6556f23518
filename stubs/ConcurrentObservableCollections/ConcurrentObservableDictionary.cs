// Stand-in for ConcurrentObservableDictionary from the ConcurrentObservableCollections package, which no
// registry here serves: a thread-safe dictionary, enumerated in the order its entries were added, that
// raises CollectionChanged when one is added.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace System.Collections.Concurrent
{
    public class ConcurrentObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged
    {
        private readonly Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();
        private readonly List<KeyValuePair<TKey, TValue>> items = new List<KeyValuePair<TKey, TValue>>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public TValue this[TKey key]
        {
            get
            {
                lock (items)
                {
                    return dictionary[key];
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            var item = new KeyValuePair<TKey, TValue>(key, value);
            int index;
            lock (items)
            {
                dictionary.Add(key, value);
                items.Add(item);
                index = items.Count - 1;
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool ContainsKey(TKey key)
        {
            lock (items)
            {
                return dictionary.ContainsKey(key);
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (items)
            {
                return items.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
