/// <summary>
/// Three input contexts: template editor, design editor, or transform tool.
/// </summary>
public enum EInputType 
{
    TemplateEditor,
    DesignEditor,
    TransformTool
}
