/*
 * Draws a link port as a UI Toolkit element pinned over its entity's screen position. When folded,
 * only a preview button showing the link count is visible. When unfolded, the root shows the port
 * label and a container with one ScpLinkUIElement child per link of the port. RefreshUI
 * repositions, updates the label and fold state, and rebuilds the children, while ScpUpdate only
 * repositions. Both use the elements found in FindUIReferences without null checks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;


public class ScpLinkPortUIElement : ScpUIElement {

    /// <summary>
    /// These offsets are added to the projected point, shifting the element 12 panel units left and
    /// 12 up from the entity.
    /// </summary>
    private const float DEFAULT_POSITION_X_OFFSET = -12;
    private const float DEFAULT_POSITION_Y_OFFSET = -12;

    private const string LINK_PORT_PREVIEW_BUTTON_NAME = "LinkPortPreview_Button";
    private const string LINK_PORT_ROOT_ELEMENT_NAME = "LinkPortUIRoot";
    private const string LINK_PORT_LABEL_NAME = "LinkPortName_Label";
    private const string LINKS_CONTAINER_NAME = "Links_Container";
    private const string FOLD_LINK_PORT_BUTTON_NAME = "FoldLinkPort_Button";

    private UIDocument _uiDocument;

    private ScpEntityLinkPort _entityLinkPort;

    private VisualTreeAsset _linkUIElementPrefab;
    private VisualTreeAsset _portLabelUIElementPrefab;

    private Button      _linkPortPreviewButton;
    private VisualElement _linkPortRootElement;
    private Label       _linkPortLabel;
    private VisualElement _linksContainer;
    private Button      _foldLinkPortButton;

    /// <summary>
    /// Starts folded, so a new port element shows only its preview button until that button is
    /// clicked.
    /// </summary>
    private bool           _isLinkPortFolded = true;
    private bool           _isLinkContainerFolded = false;

    private List<ScpLinkUIElement> _linkUIElements = new();

    public ScpLinkPortUIElement(VisualElement rootElement, ScpEntityLinkPort entityLinkPort, VisualTreeAsset linkUIElementPrefab, VisualTreeAsset portLabelUIElementPrefab, UIDocument uiDocument) : base(rootElement) {
        _entityLinkPort = entityLinkPort;
        _linkUIElementPrefab = linkUIElementPrefab;
        _portLabelUIElementPrefab = portLabelUIElementPrefab;
        _uiDocument = uiDocument;
    }
    public override void Initialize() {
        base.Initialize();
    }

    protected override void FindUIReferences() {
        base.FindUIReferences();

        _linkPortPreviewButton = this.FindVisualElement<Button>(LINK_PORT_PREVIEW_BUTTON_NAME);
        _linkPortRootElement = this.FindVisualElement<VisualElement>(LINK_PORT_ROOT_ELEMENT_NAME);
        _linkPortLabel = this.FindVisualElement<Label>(LINK_PORT_LABEL_NAME);
        _linksContainer = this.FindVisualElement<VisualElement>(LINKS_CONTAINER_NAME);
        _foldLinkPortButton = this.FindVisualElement<Button>(FOLD_LINK_PORT_BUTTON_NAME);

        _linkUIElements = new List<ScpLinkUIElement>();
    }

    protected override void BindInteractions() {
        base.BindInteractions();

        // The preview button and the fold button both toggle the port fold, so either one opens or
        // closes the expanded view.
        _linkPortPreviewButton.clicked += OnFoldLinkPortButtonClicked;
        _foldLinkPortButton.clicked += OnFoldLinkPortButtonClicked;
    }

    protected override void UnbindInteractions() {
        base.UnbindInteractions();

        _linkPortPreviewButton.clicked -= OnFoldLinkPortButtonClicked;
        _foldLinkPortButton.clicked -= OnFoldLinkPortButtonClicked;
    }


    public override void Delete() {
        base.Delete();
    }

    public override void RefreshUI() {
        base.RefreshUI();

        RefreshUIElementPosition();
        _linkPortLabel.text = GetPortDisplayName();
        RefreshFoldLinkPort();
        RefreshFoldLinks();
        // While the container is folded, the existing children are kept but hidden by
        // RefreshFoldLinks, and no rebuild is done.
        if (!_isLinkContainerFolded) {
            RefreshLinksUI();
        }
    }

    private string GetPortDisplayName() {
        // Falls back to ID -1 when the port has no holder entity, e.g. a port named Top on entity
        // 42 shows "Top (42)".
        int portOwnerEntityID = _entityLinkPort.GetPortHolderEntity()?.GetEntityID() ?? -1;
        return $"{_entityLinkPort.GetPortName()} ({portOwnerEntityID})";
    }

    private void RefreshLinksUI() {
        //Delete all UIs
        foreach (ScpLinkUIElement linkUIElement in _linkUIElements) {
            linkUIElement.Delete();
        }
        _linkUIElements.Clear();

        //Create
        foreach (ScpEntityLink2 link in _entityLinkPort.GetLinks()) {
            CreateNewLinkUIElement(link);
        }
    }

    private void CreateNewLinkUIElement(ScpEntityLink2 entityLink) {
        // Each link gets its own copy of the link template, attached to the container before the
        // child is initialized. The port label template is passed on for the child's own rows.
        VisualElement rootLinkUIElement = _linkUIElementPrefab.CloneTree();
        _linksContainer.Add(rootLinkUIElement);

        ScpLinkUIElement linkUIElement = new ScpLinkUIElement(rootLinkUIElement, entityLink, _portLabelUIElementPrefab);
        linkUIElement.Initialize();
        linkUIElement.RefreshUI();
        _linkUIElements.Add(linkUIElement);
    }

    private void RefreshFoldLinks() {
        _foldLinkPortButton.text = _isLinkContainerFolded ? "+" : "-";
        _linksContainer.style.display = _isLinkContainerFolded ? DisplayStyle.None : DisplayStyle.Flex;
    }

    private void RefreshFoldLinkPort() {
        // The preview shows the link count, e.g. "3" for three links, and exactly one of the
        // preview button or the root is displayed.
        _linkPortPreviewButton.text = _entityLinkPort.GetLinks().Count.ToString();
        _linkPortRootElement.style.display = _isLinkPortFolded ? DisplayStyle.None : DisplayStyle.Flex;
        _linkPortPreviewButton.style.display = _isLinkPortFolded ? DisplayStyle.Flex : DisplayStyle.None;
    }

    private void RefreshUIElementPosition() {
        // Moves the root's parent, not the root, and makes it absolute so left and top are panel
        // coordinates.
        _linkPortRootElement.parent.style.position = Position.Absolute;
        Vector2 positionOnScreen = GetPositionOnScreen();
        if (_linkPortRootElement != null) {
            _linkPortRootElement.parent.style.left = positionOnScreen.x;
            _linkPortRootElement.parent.style.top = positionOnScreen.y;
        }
    }

    private Vector2 GetPositionOnScreen() {
        IScpEntity portEntity = _entityLinkPort.getPortEntity();
        // Without a port entity this returns (0, 0) with no offset, placing the element at the
        // panel's top-left corner.
        if (portEntity == null) {
            return Vector2.zero;
        }
        Vector3 worldPosition = portEntity.GetWorldPosition();
        // Projects through the first camera of the perspective camera controller.
        // CameraTransformWorldToPanel maps the world point into this document's panel space.
        Camera camera = CameraController.GetRef(ECameraMode.PERSPECTIVE).GetCameras()[0];
        Vector2 worldPositionOnScreen = RuntimePanelUtils.CameraTransformWorldToPanel(_uiDocument.rootVisualElement.panel, worldPosition, camera);

        // For example, a panel point of (300, 200) becomes (288, 188).
        return worldPositionOnScreen + new Vector2(DEFAULT_POSITION_X_OFFSET, DEFAULT_POSITION_Y_OFFSET);
    }

    private void OnFoldLinksButtonClicked() {
        _isLinkContainerFolded = !_isLinkContainerFolded;
        RefreshUI();
    }

    private void OnFoldLinkPortButtonClicked() {
        _isLinkPortFolded = !_isLinkPortFolded;
        RefreshUI();
    }

    public void ScpUpdate() {
        // Only repositions and does not rebuild the link list, so link changes show only after
        // RefreshUI runs.
        if (_entityLinkPort == null) { return; }
        RefreshUIElementPosition();
    }
}
