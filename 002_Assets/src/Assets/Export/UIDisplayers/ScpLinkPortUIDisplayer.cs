/*
 * A UI Toolkit panel that lists the link ports of the single selected entity, one child element
 * per port that has at least one link. Holding shift and right-clicking toggles the panel, and
 * shift state is tracked from separate press-start and press-end inputs. Each selection change
 * runs RefreshUI, which rebuilds every child element, and the per-frame UPDATE event is forwarded
 * to those children through ScpUpdate. Initialize closes the panel, so it starts hidden until the
 * first shift and right-click.
 */
using Valnenex.Experience.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpLinkPortUIDisplayer : ScpUIDisplayer
{
    /// <summary>
    /// The only element GetVisualElementsToHide returns, so hiding the displayer hides the whole
    /// panel through it.
    /// </summary>
    private VisualElement rootElement;
    /// <summary>
    /// Parent of the cloned port trees; it must be found by FindUIReferences before RefreshUI adds
    /// anything to it.
    /// </summary>
    private VisualElement _linkPortsContainer;

    /// <summary>
    /// Set by the shift press-start handler and cleared by press-end; the right-click handler acts
    /// only while it is true.
    /// </summary>
    private bool _isShiftPressed;

    /// <summary>
    /// Null whenever the NORMAL selection does not hold exactly one entity; RefreshUI then stops
    /// after clearing the old elements.
    /// </summary>
    private IScpEntity targetEntity;
    /// <summary>
    /// Elements owned by this displayer: each RefreshUI deletes and clears all of them before
    /// building new ones, and ScpUpdate reaches every one.
    /// </summary>
    List<ScpLinkPortUIElement> linkPortUIElements = new List<ScpLinkPortUIElement>();

    /// <summary>
    /// Cloned once per shown port in CreateNewLinkPortUIElement.
    /// </summary>
    [SerializeField] private VisualTreeAsset linkPortUIElementPrefab;
    /// <summary>
    /// Not used here directly; it is handed to each ScpLinkPortUIElement along with the link
    /// prefab.
    /// </summary>
    [SerializeField] private VisualTreeAsset linkPortLabelUIElementPrefab;
    [SerializeField] private VisualTreeAsset linkUIElementPrefab;

    private const string ROOT_ELEMENT_NAME = "LinkPortUIDisplayerRoot";
    private const string LINK_PORTS_CONTAINER_NAME = "LinkPortUIElements_Container";

    public override VisualElement[] GetVisualElementsToHide()
    {
        return new VisualElement[1] { this.rootElement };
    }
    public override string GetRootVisualElementName()
    {
        return ROOT_ELEMENT_NAME;
    }
    /// <summary>
    /// Unity calls OnValidate in the editor when the component loads or an inspector value changes,
    /// so the displayer type is forced to ENTITY_LINK_PORT there.
    /// </summary>
    public void OnValidate()
    {
        SetDisplayerType(EUIDisplayerType.ENTITY_LINK_PORT);
    }
    /// <summary>
    /// Runs from the UPDATE event subscribed in BindInteractions with the value 50.
    /// </summary>
    public void ScpUpdate()
    {
        foreach (ScpLinkPortUIElement linkPortUIElement in this.linkPortUIElements)
        {
            linkPortUIElement.ScpUpdate();
        }
    }
    // ========== INHERITED : ScpMonoBehaviour ==========
    public override void Initialize()
    {
        base.Initialize();

        // Closing right after base setup makes the panel start hidden.
        Close();
    }
    public override void FindUIReferences()
    {
        base.FindUIReferences();

        rootElement = FindVisualElement(ROOT_ELEMENT_NAME);
        _linkPortsContainer = FindVisualElement(LINK_PORTS_CONTAINER_NAME);
    }
    protected override void BindInteractions()
    {
        base.BindInteractions();

        // Removed again by UnsubscribeObject(this) in UnbindInteractions, which is keyed on this
        // same owner.
        ScpEventHelpers.SubscribeToEvent(EEventType.UPDATE, ScpUpdate, this, 50);

        // Inputs
        SubscribeToInput(
            EInputAction.RIGHT_CLICK, EInputPressStep.PRESS_START, EInputInteractionType.KEY_BEFORE_POINTED_OBJECT_BEFORE_SINGLE_SELECTION_BUILDER,
            new ScpInputSubscription.OnInputDelegate(OnRightClickPressStart)
        );

        // Shift is subscribed for both press start and press end so _isShiftPressed follows the
        // key down and back up.
        SubscribeToInput(
            EInputAction.SHIFT, EInputPressStep.PRESS_START, EInputInteractionType.KEY_BEFORE_POINTED_OBJECT_BEFORE_SINGLE_SELECTION_BUILDER,
            new ScpInputSubscription.OnInputDelegate(OnShiftPressStart));
        SubscribeToInput(
            EInputAction.SHIFT, EInputPressStep.PRESS_END, EInputInteractionType.KEY_BEFORE_POINTED_OBJECT_BEFORE_SINGLE_SELECTION_BUILDER,
            new ScpInputSubscription.OnInputDelegate(OnShiftPressEnd));

        // Events
        ScpEntitySelector.onSelectionChanged += RefreshUI;
    }
    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();

        // Drops the UPDATE subscription made with this object as owner.
        ScpEventHelpers.UnsubscribeObject(this);

        // The selector event is static; without this removal it would keep calling RefreshUI on
        // this displayer after unbinding.
        ScpEntitySelector.onSelectionChanged -= RefreshUI;
    }
    public override void Delete()
    {
        base.Delete();
    }
    /// <summary>
    /// Without shift held it returns false and does nothing; with shift held it flips the panel
    /// between open and closed and returns true.
    /// </summary>
    private bool OnRightClickPressStart()
    {
        if (_isShiftPressed == false) return false;

        if(IsOpen())
        {
            Close();
        }
        else
        {
            Open();
        }

        return true;
    }
    /// <summary>
    /// Does nothing while closed. Example: one selected entity becomes the target, while zero or
    /// three selected entities leave the target null.
    /// </summary>
    private void UpdateTargetEntity()
    {
        if(IsOpen() == false) return;

        List<IScpEntity> selection = ScpEntitySelector.GetSelection(ESelectionType.NORMAL);
        if (selection.Count == 1)
        {
            this.targetEntity = selection[0];
        }
        else
        {
            this.targetEntity = null;
        }
    }
    private bool OnShiftPressStart()
    {
        this._isShiftPressed = true;
        // Only records the key state and returns false, the same value the right-click handler
        // returns when it does not act.
        return false;
    }
    private bool OnShiftPressEnd()
    {
        this._isShiftPressed = false;
        return false;
    }
    /// <summary>
    /// Order matters: a closed panel skips everything, the target is refreshed before the rebuild,
    /// and old elements are deleted before new ones so ports are never listed twice. With no target
    /// the panel is left empty.
    /// </summary>
    public override void RefreshUI()
    {
        if (IsOpen() == false) return;
        UpdateTargetEntity();

        base.RefreshUI();

        // Destroys current link port UI to create a new one
        foreach (ScpLinkPortUIElement uiElement in this.linkPortUIElements)
            uiElement.Delete();
        this.linkPortUIElements.Clear();

        if (targetEntity == null) return;

        List<ScpEntityLinkPort> entityLinkPorts = targetEntity.GetEntityLinksPorts();
        foreach (ScpEntityLinkPort entityLinks in entityLinkPorts)
        {
            // Ports without links are skipped; an entity with three ports of which one is linked
            // shows one element.
            if (entityLinks.GetLinks().Count <= 0) continue;

            CreateNewLinkPortUIElement(entityLinks);
        }
    }
    /// <summary>
    /// The clone is added to the container, wrapped, initialized and refreshed, then stored in the
    /// list so the next RefreshUI can delete it and ScpUpdate can reach it.
    /// </summary>
    private void CreateNewLinkPortUIElement(ScpEntityLinkPort entityLinkPort)
    {
        VisualElement visualElement = this.linkPortUIElementPrefab.CloneTree();
        this._linkPortsContainer.Add(visualElement);

        ScpLinkPortUIElement linkPortUIElement = new ScpLinkPortUIElement(visualElement, entityLinkPort, this.linkUIElementPrefab, this.linkPortLabelUIElementPrefab, this.uiDocument);
        linkPortUIElement.Initialize();
        linkPortUIElement.RefreshUI();

        this.linkPortUIElements.Add(linkPortUIElement);
    }
}

/// <summary>
/// A row for one port showing its name and holder entity ID, with a button that only raises
/// onRemovePortFromLinkButtonClicked with that port; removal itself is left to subscribers.
/// </summary>
public class ScpLinkPortLabelUIElement : ScpUIElement
{
    private ScpEntityLinkPort _entityLinkPort;
    /// <summary>
    /// Receives the row's port on click; with no subscriber the click does nothing.
    /// </summary>
    public Action<ScpEntityLinkPort> onRemovePortFromLinkButtonClicked;
    private Label _nameLabel;
    private Button _removePortFromLinkButton;

    private const string NAME_LABEL_NAME = "PortName_Label";
    private const string REMOVE_PORT_FROM_LINK_BUTTON_NAME = "RemovePortFromLink_Button";
    public ScpLinkPortLabelUIElement(VisualElement rootElement, ScpEntityLinkPort entityLinkPort) : base(rootElement)
    {
        this._entityLinkPort = entityLinkPort;
    }

    // ========== INHERITED : ScpMonoBehaviour ==========
    public override void Initialize()
    {
        base.Initialize();
    }
    protected override void FindUIReferences()
    {
        base.FindUIReferences();

        _nameLabel = FindVisualElement<Label>(NAME_LABEL_NAME);
        _removePortFromLinkButton = FindVisualElement<Button>(REMOVE_PORT_FROM_LINK_BUTTON_NAME);
    }
    protected override void BindInteractions()
    {
        base.BindInteractions();

        // Paired with the removal in UnbindInteractions so repeated binding does not stack click
        // handlers.
        this._removePortFromLinkButton.clicked += OnRemovePortFromLinkButtonClicked;
    }
    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
        
        this._removePortFromLinkButton.clicked -= OnRemovePortFromLinkButtonClicked;
    }
    public override void Delete()
    {
        base.Delete();
    }
    // ========== INHERITED : ScpUIElement ==========
    public override void RefreshUI()
    {
        base.RefreshUI();

        // The label is written only if FindUIReferences found it in the tree.
        if(this._nameLabel != null)
        {
            this._nameLabel.text = this.GetPortDisplayName();
        }
    }
    private string GetPortDisplayName()
    {
        // A missing holder entity shows -1. Example: a port named Door on entity 12 reads "Door
        // (12)", or "Door (-1)" without a holder.
        int entityID = this._entityLinkPort.GetPortHolderEntity()?.GetEntityID() ?? -1;
        
        return string.Format("{0} ({1})", this._entityLinkPort.GetPortName(), entityID);
    }
    private void OnRemovePortFromLinkButtonClicked()
    {
        // With no port there is nothing to pass, so no event is raised.
        if (this._entityLinkPort == null) return;

        this.onRemovePortFromLinkButtonClicked?.Invoke(this._entityLinkPort);
    }
}
