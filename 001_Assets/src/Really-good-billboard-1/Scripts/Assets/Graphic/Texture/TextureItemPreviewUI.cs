using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// UI wrapper for changing whole texture per elements.
/// </summary>
public class TextureItemPreviewUIElement
{
    VisualElement rootElement;
    Button button;
    Label label;
    
    //Values to build UXML
    private const string BUTTON_NAME = "AssetPreview_Button";
    private const string LABEL_NAME = "Title_Label";
    
    ScpTextureItem textureItem;
    System.Action onClick;

    public ScpTextureItem GetTextureItem()
    {
        return textureItem;
    }

    /// <summary>
    /// Unfortunatelly only way to set texture item.
    /// </summary>
    public void SetTextureItem(ScpTextureItem newTextureItem)
    {
        textureItem = newTextureItem;
        RefreshUI();
    }

    /// <summary>
    /// Unfortunatelly only way to set new onClick.
    /// </summary>
    private void SetOnClick(System.Action newOnClick)
    {
        UnbindInteractions();
        onClick = newOnClick; 
        BindInteractions();
    }

    public TextureItemPreviewUIElement(
        ScpTextureItem textureItem,
        VisualElement rootElement,
        System.Action onClick)
    {
        this.textureItem = textureItem;
        this.rootElement = rootElement;
        this.onClick = onClick;
        Initialize(); 
    }
    void Initialize()
    {
        FindElementsReferences();
        BindInteractions();
        RefreshUI();
    }

    void FindElementsReferences()
    {
        button = rootElement.Q<Button>(BUTTON_NAME);
        label = rootElement.Q<Label>(LABEL_NAME);
    }

    void BindInteractions()
    {
        button.clickable.clicked += onClick;
    }
    void UnbindInteractions()
    {
        button.clickable.clicked -= onClick;
    }

    public void Delete()
    {
        UnbindInteractions();
        rootElement.RemoveFromHierarchy();
    }

    private void RefreshUI()
    {
        label.text = textureItem.GetName();
        button.style.backgroundImage = textureItem.GetSubTexture(ETextureType.ENormalMap);
    }
    


}
#if SCP_DUPLICATE_DEFINITIONS // second copy: the one built is in ScpTextureImporterDisplayer.cs
public class TextureItemBorder
{
    public ScpTextureItem textureItem;
    public VisualElement visualElement;
    public Button button;

    /// <summary>
    /// Creates border for texture item.
    /// </summary>
    public TextureItemBorder(VisualElement visualElement, ScpTextureItem textureItem, Button button)
    {
        this.visualElement = visualElement;
        this.textureItem = textureItem;
        this.button = button;
    }
}
#endif
