/*
 * Lets a scene object register input callbacks and relay inputs to child receivers through a tree
 * of subscriptions. Each subscription added here is kept with its callback, sorted by priority. A
 * callback-less copy naming this object goes up to the parent receiver, or to the input manager at
 * the root. When an input arrives, this object's own matching callbacks run first in priority
 * order, then child receivers are tried through their copies, and the first that returns true
 * consumes the input. Removal retraces the same chain upward.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MonoBehaviour twin of ScpInputReceiver: same subscription API, for receivers that live in the scene
/// (entities, managers, UI displayers).
/// </summary>
public class ScpInputReceiverMB : MonoBehaviour, IScpInputReceiver
{
    /// <summary>
    /// Holds this object's own subscriptions, with callbacks, together with the callback-less
    /// copies registered by child receivers, in ascending priority.
    /// </summary>
    private List<ScpInputSubscription> inputSubscriptions = new List<ScpInputSubscription>();

    /// <summary>
    /// When null, this receiver is a root and reports to InputManager instead.
    /// </summary>
    protected IScpInputReceiver parentInputReceiver;

    public void SubscribeToInput(EInputAction inputAction,
        EInputPressStep pressStep,
        int priority,
        ScpInputSubscription.OnInputDelegate onInput,
        bool receiveInputOverButton = true,
        bool receiveInputOverScrollView = true,
        bool shouldBeIgnoredInBuild = false)
    {
        // Debug-only subscriptions are dropped in non-development builds before anything is
        // registered.
        if (shouldBeIgnoredInBuild && !Debug.isDebugBuild)
        {
            return;
        }

        AddInputSubscription(new ScpInputSubscription(this,
            inputAction,
            pressStep,
            priority,
            onInput,
            receiveInputOverButton,
            receiveInputOverScrollView));
    }

    public void AddInputSubscription(ScpInputSubscription newSubscription)
    {
        inputSubscriptions.Add(newSubscription);
        // Re-sorts after every add so that lower priority values are served first.
        ReorderInputSubscriptions();

        // The parent (or the input manager) only keeps a copy without callback: it calls back this receiver.
        ScpInputSubscription simplifiedCopy = GetSimplifiedCopy(newSubscription);

        if (parentInputReceiver != null)
        {
            parentInputReceiver.AddInputSubscription(simplifiedCopy);
        }
        else
        {
            // At the root, the copy goes to the input manager if one exists; with none, the
            // subscription stays local.
            InputManager.GetRef()?.AddSubscription(simplifiedCopy);
        }
    }

    private ScpInputSubscription GetSimplifiedCopy(ScpInputSubscription subscription)
    {
        return new ScpInputSubscription(
            this,
            subscription.GetInputAction(),
            subscription.GetPressStep(),
            subscription.GetPriority(),
            null,
            subscription.GetReceiveInputOverButton(),
            subscription.GetReceiveInputOverScrollView());
    }

    private void ReorderInputSubscriptions()
    {
        inputSubscriptions.Sort((sub1, sub2) => sub1.GetPriority().CompareTo(sub2.GetPriority()));
    }

    public void RemoveInputSubscription(ScpInputSubscription subToRm, bool propagateToChildren = false)
    {
        // Matched with IsSame, so a callback-less copy sent up by a child still finds its entry.
        ScpInputSubscription subscriptionToRemove = inputSubscriptions.Find(subscription => subscription.IsSame(subToRm));
        if (subscriptionToRemove == null)
        {
            return;
        }

        inputSubscriptions.Remove(subscriptionToRemove);
        // With propagation, the subscription's receiver also clears all its own subscriptions with
        // propagateToParent false; each of those single removals still reports upward.
        if (propagateToChildren)
        {
            subscriptionToRemove.GetReceiver().RemoveAllInputSubscriptions(false);
        }

        // Removal is forwarded upward as a callback-less copy, mirroring how the subscription was
        // added.
        ScpInputSubscription simplifiedCopy = GetSimplifiedCopy(subscriptionToRemove);

        if (parentInputReceiver != null)
        {
            parentInputReceiver.RemoveInputSubscription(simplifiedCopy);
        }
        else
        {
            InputManager.GetRef()?.RemoveSubscription(simplifiedCopy);
        }
    }

    public void RemoveAllInputSubscriptionsOfReceiver(IScpInputReceiver receiver)
    {
        for (int i = 0; i < inputSubscriptions.Count; i++)
        {
            ScpInputSubscription subscription = inputSubscriptions[i];
            if (subscription.GetReceiver() == receiver)
            {
                RemoveInputSubscription(subscription);
                // Removing shifts the later items left, so the index steps back to recheck the
                // same slot.
                i--;
            }
        }
    }

    public void RemoveAllInputSubscriptions(bool propagateToParent = true)
    {
        while (inputSubscriptions.Count > 0)
        {
            // Always takes the first entry, because each call removes it; the loop ends when the
            // list is empty.
            RemoveInputSubscription(inputSubscriptions[0], true);
        }

        if (!propagateToParent)
        {
            return;
        }

        // Finally asks the parent or the input manager to drop any entry still naming this
        // receiver.
        if (parentInputReceiver != null)
        {
            parentInputReceiver.RemoveAllInputSubscriptionsOfReceiver(this);
        }
        else
        {
            InputManager.GetRef()?.RemoveAllInputSubscriptionsOfReceiver(this);
        }
    }

    /// <summary>
    /// Receive an input from the input manager or from a parent receiver.
    /// </summary>
    /// <returns>True if the input is consumed, false if other receivers may still get it</returns>
    public virtual bool ReceiveInput(EInputAction inputAction, EInputPressStep pressStep)
    {
        // Read once per input so every subscription in the loop sees the same hover state.
        bool isMouseOverButton = ScpUIManager.GetRef().IsMouseOverButton();
        bool isMouseOverScrollView = ScpUIManager.GetRef().IsMouseOverScrollView();

        for (int i = 0; i < inputSubscriptions.Count; i++)
        {
            ScpInputSubscription subscription = inputSubscriptions[i];
            // These hover filters apply to own callbacks here; child receivers apply their own
            // filters in their ReceiveInput.
            if (isMouseOverButton && !subscription.GetReceiveInputOverButton())
                continue;
            if (isMouseOverScrollView && !subscription.GetReceiveInputOverScrollView())
                continue;

            // Only this object's own entries with a callback run here. A callback returning false
            // lets the search go on.
            if (subscription.GetInputAction() == inputAction &&
                subscription.GetPressStep() == pressStep &&
                subscription.GetReceiver() == (IScpInputReceiver)this &&
                subscription.GetOnInput() != null &&
                subscription.GetOnInput()())
            {
                return true;
            }
        }

        // spread the input to the child receivers
        return SpreadInput(inputAction, pressStep);
    }

    public bool SpreadInput(EInputAction inputAction, EInputPressStep pressStep)
    {
        for (int i = 0; i < inputSubscriptions.Count; i++)
        {
            ScpInputSubscription subscription = inputSubscriptions[i];
            // Own entries are skipped; each child copy matching the action and step forwards the
            // input to that child, in priority order, until one consumes it.
            if (subscription.GetReceiver() == (IScpInputReceiver)this)
                continue;

            if (subscription.GetInputAction() == inputAction && subscription.GetPressStep() == pressStep)
            {
                if (subscription.GetReceiver().ReceiveInput(inputAction, pressStep))
                    return true;
            }
        }

        return false;
    }
}
