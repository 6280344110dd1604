public interface IScpInputReceiver 
{
    // Adder
    public void AddInputSubscription(ScpInputSubscription newSubscription);
    // Remover
    public void RemoveInputSubscription(ScpInputSubscription subToRm, bool propagateToChildren = false);
    public void RemoveAllInputSubscriptionsOfReceiver(IScpInputReceiver receiver);
    /// <summary>
    /// The defaults differ: children is false and parent is true. A call through a class reference
    /// uses the class's own defaults, not these.
    /// </summary>
    public void RemoveAllInputSubscriptions(bool propagateToParent = true);

    // Functions made public so that a InputSubscription can call them in the reflexion context
    public bool ReceiveInput(EInputAction inputAction, EInputPressStep pressStep);
    public bool SpreadInput(EInputAction inputAction, EInputPressStep pressStep);
}
