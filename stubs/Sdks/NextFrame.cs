// Stand-in helper for the SDK stand-ins: runs their answers on the next frame, the way the SDKs call back later.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class NextFrame : MonoBehaviour
{
    private static NextFrame _runner;
    private static readonly List<Action> _actions = new List<Action>();

    internal static void Post(Action action)
    {
        if (_runner == null)
        {
            _actions.Clear();
            var go = new GameObject("[Sdks]");
            go.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(go);
            _runner = go.AddComponent<NextFrame>();
        }
        _actions.Add(action);
    }

    private void Update()
    {
        var actions = _actions.ToArray();
        _actions.Clear();
        foreach (var action in actions)
            action();
    }
}
