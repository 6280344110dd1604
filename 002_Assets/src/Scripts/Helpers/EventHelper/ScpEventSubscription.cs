using System;
using UnityEngine;
using static UnityEngine.GraphicsBuffer;

/// <summary>
/// Event subscription
/// this wraps an event, with the type of the event (EEventType), the callback and the caller
/// </summary>
public class ScpEventSubscription
{
    /// <summary>
    /// Fixed after construction. In ScpEventHelpers, lower priorities run first, and the caller is
    /// the key for UnsubscribeObject.
    /// </summary>
    private EEventType _eventType;
    private Action _callback;
    private object _caller;
    private int _priority;

    public EEventType GetEventType() => _eventType;
    public Action GetCallback() => _callback;
    public object GetCaller() => _caller;
    public int GetPriority() => _priority;

    public ScpEventSubscription(EEventType eventType, Action callback, object caller, int priority)
    {
        _eventType = eventType;
        _callback = callback;
        _caller = caller;
        _priority = priority;
    }
}
