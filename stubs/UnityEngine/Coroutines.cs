// Stand-in for UnityEngine: coroutines and what they yield (waits, custom yields, async operations).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    // Resumes on the next frame's coroutine step, as anything else a coroutine yields that it doesn't know.
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Yielded, it is run as a nested routine: MoveNext (keepWaiting) once a frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => _predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Operations start already done with progress 1, so a coroutine yielding one resumes on
        /// its next step, while in Unity they finish over later frames.
        /// </summary>
        public bool isDone { get; internal set; } = true;
        public float progress { get; internal set; } = 1;
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitFor;
        private float _resumeAt;
        private int _lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal bool Done { get; private set; }

        internal void Stop()
        {
            Done = true;
            _stack.Clear();
            _waitFor = null;
        }

        // Called once a frame (and once when started): resumes the routine if what it waits for is over.
        internal void Step()
        {
            if (Done || _lastStepFrame == Time.frameCount)
                return;
            _lastStepFrame = Time.frameCount;
            if (!WaitIsOver())
                return;
            _waitFor = null;

            while (!Done)
            {
                IEnumerator top = _stack.Peek();
                object yielded;
                try
                {
                    bool more = top.MoveNext();
                    if (Done)
                        return;
                    if (!more)
                    {
                        _stack.Pop();
                        if (_stack.Count == 0)
                            Stop();
                        continue;
                    }
                    yielded = top.Current;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }

                if (yielded is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitFor = yielded;
                if (yielded is WaitForSeconds wait)
                    _resumeAt = Time.time + wait._seconds;
                return;
            }
        }

        private bool WaitIsOver()
        {
            switch (_waitFor)
            {
                case WaitForSeconds _:
                    return Time.time >= _resumeAt;
                case Coroutine inner:
                    return inner.Done;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return true;
            }
        }
    }
}
