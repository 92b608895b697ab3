using System;
using System.Collections.Generic;
using System.Linq;

namespace Mivorio
{
    /// <summary>
    /// A dictionary that keeps a list of values per key. A key whose list becomes empty is
    /// removed, so ContainsKey means "has at least one value".
    /// </summary>
    public class MultiValueDictionary<TKey, TValue>
    {
        private Dictionary<TKey, List<TValue>> _table = new Dictionary<TKey, List<TValue>>();

        /// <summary>
        /// The list itself is returned, so changing it changes the dictionary.
        /// </summary>
        public List<TValue> this[TKey key]
        {
            get { return _table[key]; }
        }

        /// <summary>
        /// Every value of every key, key by key in insertion order.
        /// </summary>
        public IEnumerable<TValue> Values
        {
            get { return _table.Values.SelectMany(list => list); }
        }

        public bool ContainsKey(TKey key)
        {
            return _table.ContainsKey(key);
        }

        public void AddValue(TKey key, TValue value)
        {
            List<TValue> list;
            if (_table.TryGetValue(key, out list) == false)
            {
                list = new List<TValue>();
                _table.Add(key, list);
            }
            list.Add(value);
        }

        public void RemoveAllValue(Predicate<TValue> match)
        {
            foreach (var key in _table.Keys.ToList())
            {
                var list = _table[key];
                list.RemoveAll(match);
                if (list.Count == 0)
                {
                    _table.Remove(key);
                }
            }
        }

        public void Clear()
        {
            _table.Clear();
        }
    }
}
