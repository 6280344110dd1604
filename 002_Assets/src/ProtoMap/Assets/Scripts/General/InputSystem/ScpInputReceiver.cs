/*
 * Forms a tree of input receivers. Each receiver keeps its own subscriptions sorted by priority
 * and sends a copy of each one, owned by itself and without a callback, to its parent, or to
 * InputManager at the root. When input arrives, ReceiveInput runs the receiver's own callbacks in
 * priority order; SpreadInput then passes the input to child receivers with a matching
 * subscription, stopping at the first that consumes it. Removals send copies up the same path.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpInputReceiver : IScpInputReceiver
{
    private List<ScpInputSubscription> inputSubscriptions = new List<ScpInputSubscription>();
    
    protected IScpInputReceiver parentInputReceiver;

    public void SubscribeToInput(EInputAction inputAction,
        EInputPressStep pressStep,
        int priority,
        ScpInputSubscription.OnInputDelegate onInput,
        bool receiveInputOverButton = true,
        bool receiveInputOverScrollView = true,
        bool shouldBeIgnoredInBuild = false)
    {
        // Debug-only subscriptions are dropped unless this is a development build or the editor.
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
        ReorderInputSubscriptions();

        // The copy keeps action, step, priority and pointer filters but names this receiver and
        // has no callback, so the level above calls back into this receiver's ReceiveInput.
        ScpInputSubscription simplifiedCopy = new ScpInputSubscription(
            this,
            newSubscription.GetInputAction(),
            newSubscription.GetPressStep(), 
            newSubscription.GetPriority(),
            null,
            newSubscription.GetReceiveInputOverButton(),
            newSubscription.GetReceiveInputOverScrollView());
        
        /// if there is a parent receiver, send the subscription, else send it directly to the input manager.
        /// so we have a hierarchical structure of subscriptions receivers.
        if (parentInputReceiver != null)
        {
            // The parent stores the copy with this receiver as owner, so the parent's SpreadInput
            // can reach it.
            parentInputReceiver.AddInputSubscription(simplifiedCopy);
        }
        else
        {
            InputManager.GetRef()?.AddSubscription(simplifiedCopy);
        }
    }

    private void ReorderInputSubscriptions()
    {
        inputSubscriptions.Sort((sub1, sub2) => sub1.GetPriority().CompareTo(sub2.GetPriority()));
    }

    /// <summary>
    /// Matches by IsSame; when propagateToChildren is true, the owner of the removed entry clears
    /// its whole list, and passing false there keeps it from calling back up.
    /// </summary>
    public void RemoveInputSubscription(ScpInputSubscription subToRm, bool propagateToChildren = false)
    {
        ScpInputSubscription subscriptionToRemove = inputSubscriptions.Find(subscription => subscription.IsSame(subToRm));
        if (subscriptionToRemove == null) return;
        
        inputSubscriptions.Remove(subscriptionToRemove);
        if (propagateToChildren)
        {
            subscriptionToRemove.GetReceiver().RemoveAllInputSubscriptions(false);
        }
        
        // Built like the copy made when adding, so IsSame finds the matching entry one level up.
        ScpInputSubscription simplifiedCopy = new ScpInputSubscription(
            this,
            subscriptionToRemove.GetInputAction(),
            subscriptionToRemove.GetPressStep(), 
            subscriptionToRemove.GetPriority(),
            null,
            subscriptionToRemove.GetReceiveInputOverButton(),
            subscriptionToRemove.GetReceiveInputOverScrollView());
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
                // Steps back because the removal shifts the next element into index i.
                i--;
            }
        }
    }

    /// <summary>
    /// Empties the list one entry at a time, then asks the parent, or InputManager at the root, to
    /// drop every entry still naming this receiver.
    /// </summary>
    public void RemoveAllInputSubscriptions(bool propagateToParent = true)
    {
        while (inputSubscriptions.Count > 0)
        {
            RemoveInputSubscription(inputSubscriptions[0], true);
        }

        if (!propagateToParent) return;
        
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
    /// Receive an input from the subscription manager (normally, or calls from parents)
    /// </summary>
    /// <param name="inputAction">Concerned input action</param>
    /// <param name="pressStep">Concerned input step</param>
    /// <returns>True if the input is closed, false if it is still accessible to other receivers</returns>
    public virtual bool ReceiveInput(EInputAction inputAction, EInputPressStep pressStep)
    {
        bool isMouseOverButton = ScpUIManager.GetRef().IsMouseOverButton();
        bool isMouseOverScrollView = ScpUIManager.GetRef().IsMouseOverScrollView();
        
        for (int i = 0; i < inputSubscriptions.Count; i++)
        {
            ScpInputSubscription subscription = inputSubscriptions[i];
            if (isMouseOverButton && !subscription.GetReceiveInputOverButton())
                continue;
            if(isMouseOverScrollView && !subscription.GetReceiveInputOverScrollView())
                continue;

            // Only this receiver's own subscriptions that have a callback run here, and the
            // callback's return value decides whether the input is consumed; entries copied from
            // children are left to SpreadInput.
            if (subscription.GetInputAction() == inputAction && 
                subscription.GetPressStep() == pressStep &&
                subscription.GetReceiver() == this &&
                subscription.GetOnInput() != null &&
                subscription.GetOnInput()())
            {
                return true;
            }
        }
        
        /// spread input to other receivers
        return SpreadInput(inputAction, pressStep);
    }

    public bool SpreadInput(EInputAction inputAction, EInputPressStep pressStep)
    {
        for (int i = 0; i < inputSubscriptions.Count; i++)
        {
            ScpInputSubscription subscription = inputSubscriptions[i];
            if (subscription.GetReceiver() == this) continue;
            
            if (subscription.GetInputAction() == inputAction && subscription.GetPressStep() == pressStep)
            {
                // The child's ReceiveInput runs its own callbacks and then spreads further down
                // its subtree.
                if (subscription.GetReceiver().ReceiveInput(inputAction, pressStep))
                    return true;
            }
        }

        // False lets InputManager go on to its next subscription.
        return false;
    }
}
