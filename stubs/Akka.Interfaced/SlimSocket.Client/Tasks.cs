// Stand-in for Akka.Interfaced.SlimSocket.Client: tasks completed on the Unity frame loop, and the dispatcher that runs the channels' work there.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Akka.Interfaced.SlimSocket.Client
{
    public interface ISlimTaskCompletionSource<TResult> : Task<TResult>
    {
        bool TrySetResult(TResult result);
        bool TrySetException(Exception exception);
        bool TrySetCanceled();
    }

    public class UnitySlimTaskCompletionSource<TResult> : ISlimTaskCompletionSource<TResult>
    {
        private TResult _result;
        private Exception _exception;
        private TaskStatus _status = TaskStatus.WaitingForActivation;
        private Coroutine _waitHandle;

        // The behaviour the wait handle's coroutine runs on; the ChannelEventDispatcher when null.
        public MonoBehaviour Owner { get; set; }

        public TResult Result
        {
            get { return _result; }
        }

        public Exception Exception
        {
            get { return _exception; }
        }

        public TaskStatus Status
        {
            get { return _status; }
        }

        // A coroutine that ends when the task completes: yield it to wait for the task.
        public object WaitHandle
        {
            get
            {
                if (_waitHandle == null)
                    _waitHandle = (Owner != null ? Owner : ChannelEventDispatcher.Instance).StartCoroutine(WaitForCompletion());
                return _waitHandle;
            }
        }

        public bool TrySetResult(TResult result)
        {
            if (_status != TaskStatus.WaitingForActivation)
                return false;
            _result = result;
            _status = TaskStatus.RanToCompletion;
            return true;
        }

        public bool TrySetException(Exception exception)
        {
            if (_status != TaskStatus.WaitingForActivation)
                return false;
            _exception = exception;
            _status = TaskStatus.Faulted;
            return true;
        }

        public bool TrySetCanceled()
        {
            if (_status != TaskStatus.WaitingForActivation)
                return false;
            _exception = new OperationCanceledException();
            _status = TaskStatus.Canceled;
            return true;
        }

        private IEnumerator WaitForCompletion()
        {
            while (_status == TaskStatus.WaitingForActivation)
                yield return null;
        }
    }

    public class UnitySlimTaskFactory
    {
        public ISlimTaskCompletionSource<TResult> Create<TResult>()
        {
            return new UnitySlimTaskCompletionSource<TResult>();
        }
    }

    // Runs what other threads post, in its Update, on a DontDestroyOnLoad object.
    public class ChannelEventDispatcher : MonoBehaviour
    {
        private static readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> _posted = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();
        private static ChannelEventDispatcher _instance;

        internal static ChannelEventDispatcher Instance
        {
            get
            {
                EnsureCreated();
                return _instance;
            }
        }

        // Made on the frame loop's thread (by UnityCommunicatorFactory.Create or a wait handle).
        internal static void EnsureCreated()
        {
            if (_instance == null)
            {
                var go = new GameObject("ChannelEventDispatcher");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<ChannelEventDispatcher>();
            }
        }

        public static void Post(SendOrPostCallback callback, object state)
        {
            _posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(callback, state));
        }

        private void Update()
        {
            KeyValuePair<SendOrPostCallback, object> item;
            while (_posted.TryDequeue(out item))
                item.Key(item.Value);
        }
    }
}
