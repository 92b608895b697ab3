// Stand-in for the Spine runtime (namespace Spine): a skeleton without bones and an animation state whose tracks play for a fixed time and complete.
using System;

namespace Spine
{
    public delegate void TrackEntryDelegate(TrackEntry trackEntry);

    public class AtlasPage
    {
    }

    public class ExposedList<T>
    {
        public T[] Items = new T[0];
        public int Count;

        internal void Set(int index, T item)
        {
            if (index >= Items.Length)
                Array.Resize(ref Items, index + 1);
            Items[index] = item;
            Count = Math.Max(Count, index + 1);
        }
    }

    public class Skeleton
    {
        internal float R = 1, G = 1, B = 1, A = 1;

        public bool FlipX { get; set; }

        // There are no bones here, so there is no pose to reset or to compute.
        public void SetToSetupPose()
        {
        }

        public void UpdateWorldTransform()
        {
        }
    }

    public class TrackEntry
    {
        internal readonly string AnimationName;
        internal readonly bool Loop;
        // Track time when the queued Next takes over from this entry.
        internal float NextStart;
        internal float TrackTime;
        internal TrackEntry Next;

        internal TrackEntry(string animationName, bool loop)
        {
            AnimationName = animationName;
            Loop = loop;
        }

        // Raised at the end of each play of the animation (every loop when looping).
        public event TrackEntryDelegate Complete;
        // Raised when the entry leaves its track: replaced, followed by the next one, or cleared.
        public event TrackEntryDelegate End;

        internal void OnComplete()
        {
            Complete?.Invoke(this);
        }

        internal void OnEnd()
        {
            End?.Invoke(this);
        }
    }

    public class AnimationState
    {
        // The skeleton data (art) is not there, so every animation lasts this many seconds.
        internal const float AnimationDuration = 1f;

        public ExposedList<TrackEntry> Tracks { get; } = new ExposedList<TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var current = trackIndex < Tracks.Count ? Tracks.Items[trackIndex] : null;
            var entry = new TrackEntry(animationName, loop);
            Tracks.Set(trackIndex, entry);
            current?.OnEnd();
            return entry;
        }

        // Queues the animation after the last one on the track: delay seconds after that one
        // starts, or, when delay is 0 or less, delay seconds after it has played once.
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var last = trackIndex < Tracks.Count ? Tracks.Items[trackIndex] : null;
            if (last == null)
            {
                var first = SetAnimation(trackIndex, animationName, loop);
                first.TrackTime = -Math.Max(delay, 0);
                return first;
            }
            while (last.Next != null)
                last = last.Next;
            last.Next = new TrackEntry(animationName, loop);
            last.NextStart = delay > 0 ? delay : Math.Max(AnimationDuration + delay, 0);
            return last.Next;
        }

        public void ClearTracks()
        {
            for (int i = 0; i < Tracks.Count; i++)
            {
                var entry = Tracks.Items[i];
                Tracks.Items[i] = null;
                entry?.OnEnd();
            }
            Tracks.Count = 0;
        }

        internal void Update(float delta)
        {
            for (int i = 0; i < Tracks.Count; i++)
            {
                if (Tracks.Items[i] != null)
                    Advance(i, Tracks.Items[i], delta);
            }
        }

        private void Advance(int trackIndex, TrackEntry entry, float delta)
        {
            float before = Math.Max(entry.TrackTime, 0);
            entry.TrackTime += delta;
            float after = Math.Max(entry.TrackTime, 0);
            int completions = entry.Loop
                ? (int)(Math.Floor(after / AnimationDuration) - Math.Floor(before / AnimationDuration))
                : before < AnimationDuration && after >= AnimationDuration ? 1 : 0;
            for (int c = 0; c < completions && Tracks.Items[trackIndex] == entry; c++)
                entry.OnComplete();
            if (Tracks.Items[trackIndex] != entry || entry.Next == null || entry.TrackTime < entry.NextStart)
                return;
            var next = entry.Next;
            Tracks.Items[trackIndex] = next;
            entry.OnEnd();
            // The next entry runs on with the time left over after the hand-over.
            Advance(trackIndex, next, entry.TrackTime - entry.NextStart);
        }
    }
}
