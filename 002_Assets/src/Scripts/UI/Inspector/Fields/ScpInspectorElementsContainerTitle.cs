public abstract partial class ScpInspectorElementsContainer
{
    /// <summary>
    /// The name of the Label holding the title of this container in its template.
    /// </summary>
    protected abstract string GetTitleLabelName();
}
