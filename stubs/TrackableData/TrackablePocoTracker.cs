// Stand-in for the TrackableData library: records property changes of a poco and replays or reverts them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TrackableData
{
    public class TrackablePocoTracker<T> : IPocoTracker<T>
    {
        public struct Change
        {
            public object OldValue;
            public object NewValue;
        }

        public readonly Dictionary<PropertyInfo, Change> ChangeMap = new Dictionary<PropertyInfo, Change>();

        public event TrackerHasChangeSet HasChangeSet;

        public bool HasChange
        {
            get { return ChangeMap.Count > 0; }
        }

        public void TrackSet(PropertyInfo pi, object oldValue, object newValue)
        {
            Change change;
            if (ChangeMap.TryGetValue(pi, out change))
            {
                change.NewValue = newValue;
                ChangeMap[pi] = change;
                return;
            }

            ChangeMap.Add(pi, new Change { OldValue = oldValue, NewValue = newValue });
            if (ChangeMap.Count == 1 && HasChangeSet != null)
                HasChangeSet(this);
        }

        public void Clear()
        {
            ChangeMap.Clear();
        }

        public void ApplyTo(T trackable)
        {
            foreach (var item in ChangeMap)
                item.Key.SetValue(trackable, item.Value.NewValue, null);
        }

        public void ApplyTo(TrackablePocoTracker<T> tracker)
        {
            foreach (var item in ChangeMap)
                tracker.TrackSet(item.Key, item.Value.OldValue, item.Value.NewValue);
        }

        public void RollbackTo(T trackable)
        {
            foreach (var item in ChangeMap)
                item.Key.SetValue(trackable, item.Value.OldValue, null);
        }

        public void RollbackTo(TrackablePocoTracker<T> tracker)
        {
            if (tracker == this)
            {
                Clear();
                return;
            }

            foreach (var item in ChangeMap)
                tracker.TrackSet(item.Key, item.Value.NewValue, item.Value.OldValue);
        }

        public void ApplyTo(ITracker<T> tracker)
        {
            ApplyTo((TrackablePocoTracker<T>)tracker);
        }

        public void RollbackTo(ITracker<T> tracker)
        {
            RollbackTo((TrackablePocoTracker<T>)tracker);
        }

        public void ApplyTo(object trackable)
        {
            ApplyTo((T)trackable);
        }

        public void ApplyTo(ITracker tracker)
        {
            ApplyTo((TrackablePocoTracker<T>)tracker);
        }

        public void RollbackTo(object trackable)
        {
            RollbackTo((T)trackable);
        }

        public void RollbackTo(ITracker tracker)
        {
            RollbackTo((TrackablePocoTracker<T>)tracker);
        }

        public override string ToString()
        {
            return "{ " + string.Join(", ", ChangeMap.Select(x => x.Key.Name + ":" + x.Value.OldValue + "->" + x.Value.NewValue)) + " }";
        }
    }
}
