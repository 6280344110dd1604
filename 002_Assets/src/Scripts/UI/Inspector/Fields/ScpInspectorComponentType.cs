public abstract partial class ScpInspectorComponent
{
    /// <summary>
    /// The kind of this component: the inspector displayer gives the template (prefab) of this kind.
    /// Each component kind overrides it.
    /// </summary>
    public virtual EInspectorComponentType GetInspectorComponentType()
    {
        throw new System.NotImplementedException();
    }
}
