/*
 * Runs prioritized callbacks on Unity lifecycle messages. Subscribers register an Action per event
 * type through the static entry points, which resolve the scene instance. This component's Awake,
 * Start, Update, FixedUpdate and LateUpdate then call every callback of that type while the game
 * state is PLAYING. Each list is kept in ascending priority order at insertion time, so dispatch
 * simply walks it. Destroying the component switches the game state to CLOSING, which halts
 * further dispatch.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Linq.Expressions;

/// <summary>
/// Event helpers creates new events, when ee need to propagate some events to objects, such as "Update" or "Awake"
/// this event helper will propagate the event to evey subcribed event to the event type
/// update, fixedupdate, lateupdate are being propagated, from ScpEventHelper methods
/// </summary>
public class ScpEventHelpers : MonoBehaviour
{
    public static ScpEventHelpers instance;

    public Dictionary<EEventType, List<ScpEventSubscription>> eventSubsriptions = new Dictionary<EEventType, List<ScpEventSubscription>>();

    public static ScpEventHelpers GetRef()
    {
        return ScpSingletonManager.FindMBSingletonRef<ScpEventHelpers>(true);
    }

    /// <summary>
    /// Returns null without registering when no instance can be found; the returned object is the
    /// handle UnsubscribeFromEvent needs.
    /// </summary>
    public static ScpEventSubscription SubscribeToEvent(EEventType eventType, Action callback, object caller, int priority = 50)
    {
        ScpEventHelpers eventHelper = GetRef();
        if (eventHelper == null)
            return null;

        return eventHelper._SubscribeToEvent(eventType, callback, caller, priority);
    }

    private ScpEventSubscription _SubscribeToEvent(EEventType eventType, Action callback, object caller, int priority = 50)
    {
        ScpEventSubscription subscription = new ScpEventSubscription(eventType, callback, caller, priority);

        if (!eventSubsriptions.ContainsKey(eventType))
        {
            eventSubsriptions.Add(eventType, new List<ScpEventSubscription>());
        }

        List<ScpEventSubscription> subscriptions = eventSubsriptions[eventType];

        bool placeFound = false;

        // Insert the subscription at the correct position based on its priority
        for (int i = 0; i < subscriptions.Count; i++)
        {
            // Inserts before the first strictly higher priority, so equal priorities keep
            // subscription order: with [10, 50, 50, 80], a new 50 goes to index 3, ahead of 80.
            if (subscriptions[i].GetPriority() > priority)
            {
                subscriptions.Insert(i, subscription);
                placeFound = true;
                break;
            }
        }

        // If not inserted yet, add it at the end of the list
        if (!placeFound)
        {
            subscriptions.Add(subscription);
        }

        return subscription;
    }

    public static void UnsubscribeObject(object caller)
    {
        ScpEventHelpers eventHelper = GetRef();
        if (eventHelper == null)
            return;

        eventHelper._UnsubscribeObject(caller);
    }

    private void _UnsubscribeObject(object caller)
    {
        // Removes every subscription of this caller across all event types, compared by reference;
        // i-- re-checks the element that shifted into the removed slot.
        foreach (KeyValuePair<EEventType, List<ScpEventSubscription>> subscription in eventSubsriptions)
        {
            for (int i = 0; i < subscription.Value.Count; i++)
            {
                if (subscription.Value[i].GetCaller() == caller)
                {
                    subscription.Value.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    public void UnsubscribeFromEvent(ScpEventSubscription eventSubscription)
    {
        EEventType eventType = eventSubscription.GetEventType();
        if (!eventSubsriptions.ContainsKey(eventType))
        {
            ScpLog.Warning("subscription does not exist");
            return;
        }

        // Removes only the first matching entry from that type's list.
        eventSubsriptions[eventType].Remove(eventSubscription);
    }

    private void Awake()
    {
        PropagateEvent(EEventType.AWAKE);
    }
    private void Start()
    {
        PropagateEvent(EEventType.START);
    }

    private void Update()
    {
        PropagateEvent(EEventType.UPDATE);
    }

    private void FixedUpdate()
    {
        PropagateEvent(EEventType.FIXED_UPDATE);
    }

    private void LateUpdate()
    {
        PropagateEvent(EEventType.LATE_UPDATE);
    }

    private void OnDestroy()
    {
        ScpStateManager.SetGameState(EGameState.CLOSING);
    }
    private void PropagateEvent(EEventType eventType)
    {
        // Nothing is dispatched outside PLAYING, including AWAKE and START if the state is not yet
        // PLAYING when they fire.
        if (ScpStateManager.GetGameState() != EGameState.PLAYING)
            return;
        if (!eventSubsriptions.ContainsKey(eventType))
            return;
        List<ScpEventSubscription> subscriptions = eventSubsriptions[eventType];

        // Count is reread on each pass, so subscriptions that a callback inserts or removes change
        // which entries run later in this same pass.
        for (int i = 0; i < subscriptions.Count; i++)
        {
            ScpEventSubscription subscription = subscriptions[i];
            // Each callback is isolated: an exception is logged with the caller and stack trace,
            // and the remaining subscribers still run.
            try
            {
                subscription.GetCallback().Invoke();
            }
            catch (Exception ex)
            {
                ScpLog.Error($"Error while calling event subscription callback on object {subscription.GetCaller()?.ToString()} : {ex.Message} at {ex.StackTrace}");
            }
        }
    }
}
