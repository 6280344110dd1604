/*
 * Wraps one breadcrumb button. It finds a button and a label by name in its root element, shows
 * the path string on the label, and runs the given action on click. SetPath redraws the label at
 * once, and SetOnClick swaps the handler while keeping the button subscribed to only one of them.
 */
using System;
using UnityEngine.UIElements;

public class ScpPathElementUIElement : ScpUIElement {

    private string path;

    private System.Action onClick;

    private const string PATH_BUTTON_NAME = "Button_Library_Path_Label";
    private const string PATH_LABEL_NAME = "Library_Path_Label";
    
    private Button pathButton;
    private Label pathLabel;

    public string GetPath() { return path; }
    public void SetPath(string path) { this.path = path; RefreshUI(); }

    /// <summary>
    /// Unbinding before the swap matters: unbinding afterwards would try to remove the new,
    /// unsubscribed delegate and leave the old one attached.
    /// </summary>
    public void SetOnClick(Action onClick) { UnbindInteractions(); this.onClick = onClick; BindInteractions(); }
    
    public ScpPathElementUIElement(VisualElement rootElement, string path, System.Action onClick) : base(rootElement) {
        this.path = path;
        this.onClick = onClick;
    }
    public override void Initialize() {
        base.Initialize();
    }

    protected override void FindUIReferences() {
        base.FindUIReferences();
        pathButton = FindVisualElement<Button>(PATH_BUTTON_NAME);
        pathLabel = FindVisualElement<Label>(PATH_LABEL_NAME);
    }

    protected override void BindInteractions() {
        base.BindInteractions();
        // Subscribes the stored action, so it must not have been replaced since it was bound;
        // SetOnClick handles that swap.
        pathButton.clickable.clicked += onClick;
    }

    protected override void UnbindInteractions() {
        base.UnbindInteractions();
        pathButton.clickable.clicked -= onClick;
    }

    public override void Delete() {
        base.Delete();
    }

    public override void RefreshUI() {
        base.RefreshUI();
        // Uses pathLabel, which FindUIReferences must have set before this runs.
        pathLabel.text = path;

    }
   
    
}
