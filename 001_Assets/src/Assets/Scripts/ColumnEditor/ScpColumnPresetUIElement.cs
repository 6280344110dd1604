/*
 * Wraps one list entry for a column preset. A button shows the preset's preview sprite and carries
 * a style class for the selected state, and a label shows the preset's name. A click raises
 * onColumnPresetSelected with the preset given at construction.
 */
using ByteCobra.ExtensionMethods;
using UnityEngine.UIElements;

public class ScpColumnPresetUIElement : ScpUIElement
{
    private Button button;
    private Label label;
    private ScpSimpleColumnPreset columnPreset;

    private bool isSelected;

    /// <summary>
    /// Always passes the preset this entry was built for, not the current selection.
    /// </summary>
    public System.Action<ScpSimpleColumnPreset> onColumnPresetSelected;
    private const string BUTTON_NAME = "ColumnPreset_Button";
    private const string LABEL_NAME = "ColumnPreset_Label";
    private const string SELECTED_STYLE = "ColumnPreset_selected";


    public void SetIsSelected(bool isSelected)
    {
        this.isSelected = isSelected;
        // Unlike the constructor, this redraws at once.
        RefreshUI();
    }
    
    public ScpColumnPresetUIElement(VisualElement rootVisualElement, ScpSimpleColumnPreset columnPreset,
        bool isSelected) : base(rootVisualElement)
    {
        this.columnPreset = columnPreset;
        this.isSelected = isSelected;
    }

    public override void Initialize()
    {
        base.Initialize();
        
    }

    protected override void FindUIReferences()
    {
        base.FindUIReferences();
        
        button = rootElement.Q<Button>(BUTTON_NAME);
        label = rootElement.Q<Label>(LABEL_NAME);
        
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
        button.clickable.clicked += OnButtonClicked;
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
        button.clickable.clicked -= OnButtonClicked;
    }

    public override void Delete()
    {
        base.Delete();
        
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        
        // With no preset, the label and button keep their template content.
        if(columnPreset == null) return;
        
        label.text = columnPreset.GetElementName();
        
        // Without a sprite, the button keeps whatever background it already had; it is never
        // cleared here.
        if(columnPreset.GetPreviewSprite() != null)
        {
            button.style.backgroundImage = new StyleBackground(columnPreset.GetPreviewSprite());
        }
                
        
        // Adding or removing the class keeps the style in step when isSelected flips between
        // refreshes.
        if(isSelected)
        {
            button.AddToClassList(SELECTED_STYLE);
        }
        else
        {
            button.RemoveFromClassList(SELECTED_STYLE);
        }
    }
 
    private void OnButtonClicked()
    {
        // The null-conditional call makes a click with no listeners do nothing.
        onColumnPresetSelected?.Invoke(columnPreset);
    }
}
