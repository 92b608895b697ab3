// Stand-in for the TrackableData library: the trackable and tracker interfaces the Domain implements.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TrackableData
{
    public delegate void TrackerHasChangeSet(ITracker tracker);

    public interface ITrackable
    {
        bool Changed { get; }
        ITracker Tracker { get; set; }
        ITrackable Clone();
        ITrackable GetChildTrackable(object name);
        IEnumerable<KeyValuePair<object, ITrackable>> GetChildTrackables(bool changedOnly = false);
    }

    public interface ITrackable<T> : ITrackable
    {
        new ITracker<T> Tracker { get; set; }
    }

    public interface ITrackablePoco<T> : ITrackable<T>
    {
        new IPocoTracker<T> Tracker { get; set; }
    }

    public interface ITrackableContainer<T> : ITrackable<T>
    {
        new IContainerTracker<T> Tracker { get; set; }
    }

    public interface ITracker
    {
        bool HasChange { get; }
        event TrackerHasChangeSet HasChangeSet;
        void Clear();
        void ApplyTo(object trackable);
        void ApplyTo(ITracker tracker);
        void RollbackTo(object trackable);
        void RollbackTo(ITracker tracker);
    }

    public interface ITracker<T> : ITracker
    {
        void ApplyTo(T trackable);
        void ApplyTo(ITracker<T> tracker);
        void RollbackTo(T trackable);
        void RollbackTo(ITracker<T> tracker);
    }

    public interface IPocoTracker<T> : ITracker<T>
    {
        void TrackSet(PropertyInfo pi, object oldValue, object newValue);
    }

    public interface IContainerTracker<T> : ITracker<T>
    {
    }

    public interface IDictionaryTracker<TKey, TValue> : ITracker<IDictionary<TKey, TValue>>
    {
        void TrackAdd(TKey key, TValue newValue);
        void TrackRemove(TKey key, TValue oldValue);
        void TrackModify(TKey key, TValue oldValue, TValue newValue);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TrackablePropertyAttribute : Attribute
    {
        public string[] Parameters { get; private set; }

        public TrackablePropertyAttribute(params string[] parameters)
        {
            Parameters = parameters;
        }
    }
}
