// Stand-in for the TrackableData library: records add, remove and modify operations on a dictionary.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TrackableData
{
    public enum TrackableDictionaryOperation
    {
        None = 0,
        Add = 1,
        Remove = 2,
        Modify = 3,
    }

    public class TrackableDictionaryTracker<TKey, TValue> : IDictionaryTracker<TKey, TValue>
    {
        public struct Change
        {
            public TrackableDictionaryOperation Operation;
            public TValue OldValue;
            public TValue NewValue;
        }

        public readonly Dictionary<TKey, Change> ChangeMap = new Dictionary<TKey, Change>();

        public event TrackerHasChangeSet HasChangeSet;

        public bool HasChange
        {
            get { return ChangeMap.Count > 0; }
        }

        public IEnumerable<KeyValuePair<TKey, TValue>> AddItems
        {
            get { return Items(TrackableDictionaryOperation.Add, false); }
        }

        public IEnumerable<KeyValuePair<TKey, TValue>> ModifyItems
        {
            get { return Items(TrackableDictionaryOperation.Modify, false); }
        }

        public IEnumerable<KeyValuePair<TKey, TValue>> RemoveItems
        {
            get { return Items(TrackableDictionaryOperation.Remove, true); }
        }

        private IEnumerable<KeyValuePair<TKey, TValue>> Items(TrackableDictionaryOperation operation, bool oldValue)
        {
            return ChangeMap.Where(x => x.Value.Operation == operation)
                            .Select(x => new KeyValuePair<TKey, TValue>(x.Key, oldValue ? x.Value.OldValue : x.Value.NewValue));
        }

        private void SetChange(TKey key, Change change)
        {
            ChangeMap[key] = change;
            if (ChangeMap.Count == 1 && HasChangeSet != null)
                HasChangeSet(this);
        }

        public void TrackAdd(TKey key, TValue newValue)
        {
            Change change;
            if (ChangeMap.TryGetValue(key, out change))
            {
                if (change.Operation != TrackableDictionaryOperation.Remove)
                    throw new InvalidOperationException("Add after " + change.Operation + ": " + key);
                SetChange(key, new Change { Operation = TrackableDictionaryOperation.Modify, OldValue = change.OldValue, NewValue = newValue });
                return;
            }

            SetChange(key, new Change { Operation = TrackableDictionaryOperation.Add, NewValue = newValue });
        }

        public void TrackRemove(TKey key, TValue oldValue)
        {
            Change change;
            if (ChangeMap.TryGetValue(key, out change))
            {
                if (change.Operation == TrackableDictionaryOperation.Remove)
                    throw new InvalidOperationException("Remove after Remove: " + key);
                if (change.Operation == TrackableDictionaryOperation.Add)
                    ChangeMap.Remove(key);
                else
                    SetChange(key, new Change { Operation = TrackableDictionaryOperation.Remove, OldValue = change.OldValue });
                return;
            }

            SetChange(key, new Change { Operation = TrackableDictionaryOperation.Remove, OldValue = oldValue });
        }

        public void TrackModify(TKey key, TValue oldValue, TValue newValue)
        {
            Change change;
            if (ChangeMap.TryGetValue(key, out change))
            {
                if (change.Operation == TrackableDictionaryOperation.Remove)
                    throw new InvalidOperationException("Modify after Remove: " + key);
                change.NewValue = newValue;
                SetChange(key, change);
                return;
            }

            SetChange(key, new Change { Operation = TrackableDictionaryOperation.Modify, OldValue = oldValue, NewValue = newValue });
        }

        public void Clear()
        {
            ChangeMap.Clear();
        }

        public void ApplyTo(IDictionary<TKey, TValue> trackable)
        {
            foreach (var item in ChangeMap)
            {
                if (item.Value.Operation == TrackableDictionaryOperation.Remove)
                    trackable.Remove(item.Key);
                else
                    trackable[item.Key] = item.Value.NewValue;
            }
        }

        public void ApplyTo(TrackableDictionaryTracker<TKey, TValue> tracker)
        {
            foreach (var item in ChangeMap)
            {
                if (item.Value.Operation == TrackableDictionaryOperation.Add)
                    tracker.TrackAdd(item.Key, item.Value.NewValue);
                else if (item.Value.Operation == TrackableDictionaryOperation.Remove)
                    tracker.TrackRemove(item.Key, item.Value.OldValue);
                else
                    tracker.TrackModify(item.Key, item.Value.OldValue, item.Value.NewValue);
            }
        }

        public void RollbackTo(IDictionary<TKey, TValue> trackable)
        {
            foreach (var item in ChangeMap)
            {
                if (item.Value.Operation == TrackableDictionaryOperation.Add)
                    trackable.Remove(item.Key);
                else
                    trackable[item.Key] = item.Value.OldValue;
            }
        }

        public void RollbackTo(TrackableDictionaryTracker<TKey, TValue> tracker)
        {
            if (tracker == this)
            {
                Clear();
                return;
            }

            foreach (var item in ChangeMap)
            {
                if (item.Value.Operation == TrackableDictionaryOperation.Add)
                    tracker.TrackRemove(item.Key, item.Value.NewValue);
                else if (item.Value.Operation == TrackableDictionaryOperation.Remove)
                    tracker.TrackAdd(item.Key, item.Value.OldValue);
                else
                    tracker.TrackModify(item.Key, item.Value.NewValue, item.Value.OldValue);
            }
        }

        public void ApplyTo(ITracker<IDictionary<TKey, TValue>> tracker)
        {
            ApplyTo((TrackableDictionaryTracker<TKey, TValue>)tracker);
        }

        public void RollbackTo(ITracker<IDictionary<TKey, TValue>> tracker)
        {
            RollbackTo((TrackableDictionaryTracker<TKey, TValue>)tracker);
        }

        public void ApplyTo(object trackable)
        {
            ApplyTo((IDictionary<TKey, TValue>)trackable);
        }

        public void ApplyTo(ITracker tracker)
        {
            ApplyTo((TrackableDictionaryTracker<TKey, TValue>)tracker);
        }

        public void RollbackTo(object trackable)
        {
            RollbackTo((IDictionary<TKey, TValue>)trackable);
        }

        public void RollbackTo(ITracker tracker)
        {
            RollbackTo((TrackableDictionaryTracker<TKey, TValue>)tracker);
        }

        public override string ToString()
        {
            return "{ " + string.Join(", ", ChangeMap.Select(x => x.Value.Operation + ":" + x.Key + "=" + x.Value.NewValue)) + " }";
        }
    }
}
