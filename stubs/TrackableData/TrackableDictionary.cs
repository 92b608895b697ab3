// Stand-in for the TrackableData library: a dictionary that reports every change to its tracker.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TrackableData
{
    public class TrackableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, ITrackable<IDictionary<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        public IDictionaryTracker<TKey, TValue> Tracker { get; set; }

        public bool Changed
        {
            get { return Tracker != null && Tracker.HasChange; }
        }

        public TrackableDictionary<TKey, TValue> Clone()
        {
            var clone = new TrackableDictionary<TKey, TValue>();
            foreach (var item in _dictionary)
                clone._dictionary.Add(item.Key, item.Value);
            return clone;
        }

        public TValue this[TKey key]
        {
            get { return _dictionary[key]; }
            set
            {
                TValue oldValue;
                if (Tracker != null)
                {
                    if (_dictionary.TryGetValue(key, out oldValue))
                        Tracker.TrackModify(key, oldValue, value);
                    else
                        Tracker.TrackAdd(key, value);
                }
                _dictionary[key] = value;
            }
        }

        public ICollection<TKey> Keys
        {
            get { return _dictionary.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return _dictionary.Values; }
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TKey key, TValue value)
        {
            _dictionary.Add(key, value);
            if (Tracker != null)
                Tracker.TrackAdd(key, value);
        }

        public bool Remove(TKey key)
        {
            TValue oldValue;
            if (_dictionary.TryGetValue(key, out oldValue) == false)
                return false;
            _dictionary.Remove(key);
            if (Tracker != null)
                Tracker.TrackRemove(key, oldValue);
            return true;
        }

        public void Clear()
        {
            foreach (var key in _dictionary.Keys.ToList())
                Remove(key);
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && Remove(item.Key);
        }

        ITracker ITrackable.Tracker
        {
            get { return Tracker; }
            set { Tracker = (IDictionaryTracker<TKey, TValue>)value; }
        }

        ITracker<IDictionary<TKey, TValue>> ITrackable<IDictionary<TKey, TValue>>.Tracker
        {
            get { return Tracker; }
            set { Tracker = (IDictionaryTracker<TKey, TValue>)value; }
        }

        ITrackable ITrackable.Clone()
        {
            return Clone();
        }

        public ITrackable GetChildTrackable(object name)
        {
            TValue value;
            return _dictionary.TryGetValue((TKey)name, out value) ? value as ITrackable : null;
        }

        public IEnumerable<KeyValuePair<object, ITrackable>> GetChildTrackables(bool changedOnly = false)
        {
            return _dictionary.Where(x => x.Value is ITrackable && (changedOnly == false || ((ITrackable)x.Value).Changed))
                              .Select(x => new KeyValuePair<object, ITrackable>(x.Key, (ITrackable)x.Value));
        }
    }
}
