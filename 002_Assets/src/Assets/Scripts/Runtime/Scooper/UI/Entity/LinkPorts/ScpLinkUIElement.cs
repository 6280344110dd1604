/*
 * Shows one link inside a link port element, with a label giving the link's type and ID, a fold
 * button that shows or hides its ports, and a delete button. Each port is drawn as an
 * ScpLinkPortLabelUIElement built from the template handed in, and that row's remove request
 * detaches the port from the link. After deleting the link or removing a port, it asks
 * ScpUIManager to refresh all ENTITY_LINK_PORT displays so the port elements rebuild their lists.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ScpLinkUIElement : ScpUIElement
{
    private const string NAME_LABEL_NAME = "LinkName_Label";
    private const string DELETE_BUTTON_NAME = "DeleteLink_Button";
    private const string FOLD_BUTTON_NAME = "FoldLink_Button";
    private const string LINK_PORTS_CONTAINER_NAME = "LinkPorts_Container";

    private ScpEntityLink2 _entityLink;

    /// <summary>
    /// Template for the port rows; the link port element passes its port label template here.
    /// </summary>
    private VisualTreeAsset _linkPortUIElementPrefab;

    private Label _nameLabel;
    private Button _deleteButton;
    private Button _foldButton;
    private VisualElement _linkPortsContainer;

    /// <summary>
    /// Starts folded, so the ports list stays hidden until the fold button is pressed.
    /// </summary>
    private bool _isFolded = true;

    public ScpLinkUIElement(VisualElement rootElement, ScpEntityLink2 entityLink, VisualTreeAsset linkPortUIElementPrefab) : base(rootElement) {
        _entityLink = entityLink;
        _linkPortUIElementPrefab = linkPortUIElementPrefab;
    }

    public override void Initialize() {
        base.Initialize();
    }

    protected override void FindUIReferences() {
        base.FindUIReferences();

        _nameLabel = this.FindVisualElement<Label>(NAME_LABEL_NAME);
        _deleteButton = this.FindVisualElement<Button>(DELETE_BUTTON_NAME);
        _foldButton = this.FindVisualElement<Button>(FOLD_BUTTON_NAME);
        _linkPortsContainer = this.FindVisualElement<VisualElement>(LINK_PORTS_CONTAINER_NAME);
    }

    protected override void BindInteractions() {
        base.BindInteractions();

        _deleteButton.clicked += OnDeleteButtonClicked;
        _foldButton.clicked += OnFoldButtonClicked;
    }

    protected override void UnbindInteractions() {
        base.UnbindInteractions();

        _deleteButton.clicked -= OnDeleteButtonClicked;
        _foldButton.clicked -= OnFoldButtonClicked;
    }


    public override void Delete() {
        base.Delete();
    }

    public override void RefreshUI() {
        base.RefreshUI();

        _nameLabel.text = GetLinkDisplayName();
        _foldButton.text = _isFolded ? "+" : "-";
        _linkPortsContainer.style.display = _isFolded ? DisplayStyle.None : DisplayStyle.Flex;
        // Port rows are rebuilt on every refresh, even while the container is hidden.
        RefreshLinkPortsUI();
    }

    private string GetLinkDisplayName() {
        if (_entityLink == null) {
            return "Unknown Link";
        }
        // Gives the type, then the ID in parentheses with no space, e.g. link 7 of type
        // COLUMN_COLUMN shows COLUMN_COLUMN(7) when the type prints as its enum name.
        return $"{_entityLink.GetEntityLinkType()}({_entityLink.GetEntityID()})";
    }
    private void RefreshLinkPortsUI() {
        //Delete all link port
        _linkPortsContainer.Clear();

        if (_entityLink == null) {return;}

        //Create
        foreach (ScpEntityLinkPort linkPort in _entityLink.GetPorts()) {
            CreateNewLinkPortUIElement(linkPort);
        }
    }

    private void CreateNewLinkPortUIElement(ScpEntityLinkPort entityLinkPort) {
        VisualElement rootLinkPortUIElement = _linkPortUIElementPrefab.CloneTree();
        _linkPortsContainer.Add(rootLinkPortUIElement);

        ScpLinkPortLabelUIElement linkPortUIElement = new ScpLinkPortLabelUIElement(rootLinkPortUIElement, entityLinkPort);
        linkPortUIElement.Initialize();
        linkPortUIElement.RefreshUI();
        // The row is not kept in a field; its remove event routes back to
        // OnPortRemovedFromLinkButtonClicked with the clicked port.
        linkPortUIElement.onRemovePortFromLinkButtonClicked += OnPortRemovedFromLinkButtonClicked;
    }

    private void OnDeleteButtonClicked() {
        if (_entityLink != null) {
            // The link is deleted before this element, and the global refresh comes last so that
            // port elements rebuild against the updated links and counts.
            _entityLink.Delete();
            Delete();
            ScpUIManager.GetRef().RefreshUIOfType(EUIDisplayerType.ENTITY_LINK_PORT);
        }
    }

    private void OnFoldButtonClicked() {
        _isFolded = !_isFolded;
        RefreshUI();
    }

    private void OnPortRemovedFromLinkButtonClicked(ScpEntityLinkPort entityLinkPort) {
        if (_entityLink != null && entityLinkPort != null) {
            // This element does not redraw itself here and relies on the ENTITY_LINK_PORT refresh
            // for updated rows.
            _entityLink.RemovePort(entityLinkPort, true);
            ScpUIManager.GetRef().RefreshUIOfType(EUIDisplayerType.ENTITY_LINK_PORT);
        }
    }
}
