// Stand-in for DOTween (DG.Tweening): Tween, Tweener and Sequence, a timeline with delay, loops, ease and callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object Target;
        internal float Delay;
        internal float Duration;
        internal int Loops = 1;
        internal LoopType LoopType;
        internal Ease Ease = Ease.OutQuad;
        internal bool IsRelative;
        internal bool IsIndependentUpdate;
        internal bool IsActive = true;
        internal bool IsPlaying = true;
        internal bool IsComplete;
        internal TweenCallback CompleteCallback;
        internal TweenCallback KillCallback;
        internal TweenCallback UpdateCallback;

        internal bool Started;
        private bool _fresh;
        private float _position;
        private int _loop;
        private float _local;

        internal float FullDuration => Loops < 0 ? float.PositiveInfinity : Delay + Duration * Loops;

        internal float Elapsed(bool includeLoops)
        {
            float elapsed = Math.Max(0, _position - Delay);
            return includeLoops ? Math.Min(elapsed, FullDuration - Delay) : elapsed - _loop * Duration;
        }

        // Captures what the tween starts from, when its delay has passed.
        internal abstract void Startup();

        // Places the tween at the local time to within loop number loop, coming from the local time from.
        internal abstract void Seek(int loop, float from, float to, bool includeFrom);

        internal virtual void Rewind()
        {
        }

        // A top-level tween's frame step: autokill follows completion.
        internal void Step(float deltaTime)
        {
            // Completion always kills the tween in this stub. DOTween keeps a completed tween
            // alive when autokill is turned off.
            Goto(_position + deltaTime);
            if (IsActive && IsComplete)
                Kill(false);
        }

        internal void Goto(float position)
        {
            _position = position;
            if (!Started)
            {
                if (position < Delay)
                    return;
                Started = true;
                _fresh = true;
                _loop = 0;
                _local = 0;
                Startup();
            }
            int loop;
            float local;
            Split(position, out loop, out local);
            if (loop == _loop)
            {
                Seek(loop, _local, local, _fresh);
            }
            else if (loop > _loop)
            {
                Seek(_loop, _local, LoopEnd(_loop), _fresh);
                for (int l = _loop + 1; l <= loop; l++)
                {
                    // Yoyo turns back where the last loop ended; the others start over.
                    bool yoyo = LoopType == LoopType.Yoyo;
                    if (!yoyo)
                        Rewind();
                    Seek(l, yoyo ? LoopEnd(l - 1) : 0, l == loop ? local : LoopEnd(l), !yoyo);
                }
            }
            else
            {
                Seek(loop, local, local, false);
            }
            _loop = loop;
            _local = local;
            _fresh = false;
            if (position < FullDuration)
                IsComplete = false;
            UpdateCallback?.Invoke();
            if (!IsComplete && position >= FullDuration)
            {
                IsComplete = true;
                CompleteCallback?.Invoke();
            }
        }

        private void Split(float position, out int loop, out float local)
        {
            float q = Math.Max(0, position - Delay);
            float r;
            if (Duration <= 0)
            {
                loop = Math.Max(Loops - 1, 0);
                r = 0;
            }
            else
            {
                loop = (int)Math.Floor(q / Duration);
                r = q - loop * Duration;
                if (Loops >= 0 && loop >= Loops)
                {
                    loop = Loops - 1;
                    r = Duration;
                }
            }
            local = LoopType == LoopType.Yoyo && loop % 2 == 1 ? Duration - r : r;
        }

        private float LoopEnd(int loop)
        {
            return LoopType == LoopType.Yoyo && loop % 2 == 1 ? 0 : Duration;
        }

        internal void Kill(bool complete)
        {
            if (!IsActive)
                return;
            if (complete && !IsComplete)
                Goto(Loops < 0 ? Delay + Duration * (_loop + 1) : FullDuration);
            Drop();
            KillCallback?.Invoke();
        }

        // Ends the tween without callbacks.
        internal virtual void Drop()
        {
            IsActive = false;
            TweenManager.Remove(this);
        }
    }

    public class Tweener : Tween
    {
        private readonly Func<bool, Action<float>> _setup;
        private Action<float> _apply;

        internal Tweener(float duration, Func<bool, Action<float>> setup)
        {
            Duration = duration;
            _setup = setup;
        }

        internal override void Startup()
        {
            _apply = _setup(IsRelative);
        }

        internal override void Seek(int loop, float from, float to, bool includeFrom)
        {
            float t = Duration > 0 ? EaseManager.Evaluate(Ease, null, to, Duration, DOTween.defaultEaseOvershootOrAmplitude, DOTween.defaultEasePeriod) : 1;
            if (LoopType == LoopType.Incremental)
                t += loop;
            _apply(t);
        }
    }

    public sealed class Sequence : Tween
    {
        private class Item
        {
            public float Start;
            public Tween Tween;
            public TweenCallback Callback;
        }

        // Kept in order of start time, so one step crossing several items runs them in time order.
        private readonly List<Item> _items = new List<Item>();
        private float _lastTweenStart;

        internal void Insert(float start, Tween tween, TweenCallback callback)
        {
            Duration = Math.Max(Duration, start + (tween != null ? tween.FullDuration : 0));
            if (tween == null && callback == null)
                return;
            if (tween != null)
            {
                TweenManager.Remove(tween);
                _lastTweenStart = start;
            }
            int index = _items.FindLastIndex(i => i.Start <= start) + 1;
            _items.Insert(index, new Item { Start = start, Tween = tween, Callback = callback });
        }

        internal float LastTweenStart => _lastTweenStart;

        internal override void Startup()
        {
        }

        internal override void Seek(int loop, float from, float to, bool includeFrom)
        {
            if (to >= from)
            {
                foreach (var item in _items.ToArray())
                {
                    if (!IsActive)
                        return;
                    if (item.Callback != null)
                    {
                        if (item.Start > from && item.Start <= to || includeFrom && item.Start == from)
                            item.Callback();
                        continue;
                    }
                    float end = item.Start + item.Tween.FullDuration;
                    if (!item.Tween.IsActive || item.Start > to || end < from || end == from && !includeFrom)
                        continue;
                    item.Tween.Goto(Math.Min(to, end) - item.Start);
                }
            }
            else
            {
                for (int i = _items.Count - 1; i >= 0; i--)
                {
                    var item = _items[i];
                    if (item.Tween == null || !item.Tween.IsActive)
                        continue;
                    float end = item.Start + item.Tween.FullDuration;
                    if (item.Start > from || end < to)
                        continue;
                    item.Tween.Goto(Math.Max(to, item.Start) - item.Start);
                }
            }
        }

        // Puts every Started tween back to its start, latest first, before a loop restarts.
        internal override void Rewind()
        {
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                var tween = _items[i].Tween;
                if (tween != null && tween.IsActive && tween.Started)
                    tween.Goto(0);
            }
        }

        internal override void Drop()
        {
            base.Drop();
            foreach (var item in _items)
            {
                if (item.Tween != null)
                    item.Tween.IsActive = false;
            }
        }
    }
}
