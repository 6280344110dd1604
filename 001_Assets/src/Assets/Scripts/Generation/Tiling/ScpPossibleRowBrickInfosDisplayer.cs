/*
 * Shows and edits the settings of one ScpRowSurfaceFillingBrick in a UI Toolkit element tree: its
 * texture, minimum and maximum length, X and Y mirroring and probability. Setup follows the same
 * order as the 2D brick displayer: look up the named elements, register handlers, then fill the
 * fields from the brick. Each edit updates the brick, raises onFieldChanged and redraws everything
 * from the brick, so rejected text is replaced by the stored value. The delete button only raises
 * onDeletePossibleBrick, and Delete must be called separately to detach the block.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpPossibleRowBrickInfosDisplayer
{
    // Visuals
    private VisualElement rootVisualElement;
    private Button DeleteButton;
    private Label textureItemIDLabel;
    private Label textureItemNameLabel;
    private VisualElement textureItemPreview;
    /// <summary>
    /// Lengths are single floats rather than X and Y pairs.
    /// </summary>
    private TextField minLengthTextField;
    private TextField maxLengthTextField;
    private Button allowMirrorXToggle;
    private Button allowMirrorYToggle;
    private TextField probabilityTextField;
    private const string DELETE_BUTTON_NAME = "Delete_Button";
    private const string TEXTURE_ITEM_ID_LABEL_NAME = "TextureItemID_Label";
    private const string TEXTURE_ITEM_NAME_LABEL_NAME = "TextureItemName_Label";
    private const string TEXTURE_ITEM_PREVIEW_NAME = "TextureItem_Button";
    /// <summary>
    /// Every input container holds a child TextField with this shared name, so each field is found
    /// through its own container.
    /// </summary>
    private const string INPUTFIELD_NAME = "TextField";
    private const string MIN_LENGTH_TEXT_FIELD_NAME = "BrickLength_Min_InputParent";
    private const string MAX_LENGTH_TEXT_FIELD_NAME = "BrickLength_Max_InputParent";
    private const string ALLOW_MIRROR_X_TOGGLE_NAME = "AllowMirror_X_Toggle";
    private const string ALLOW_MIRROR_Y_TOGGLE_NAME = "AllowMirror_Y_Toggle";
    private const string PROBABILITY_TEXT_FIELD_NAME = "Probability_InputParent";
    /// <summary>
    /// A mirror toggle shows its state only through which of these two classes it carries.
    /// </summary>
    private const string TOGGLE_ON_STYLE = "Toggle_Active";
    private const string TOGGLE_OFF_STYLE = "Toggle_Inactive";
    // Data
    private ScpRowSurfaceFillingBrick brick;
    // Events
    public Action onFieldChanged;
    /// <summary>
    /// onFieldChanged is assigned by the owner after construction; both events are invoked with ?.
    /// so an unset delegate is ignored.
    /// </summary>
    public Action onDeletePossibleBrick;

    /// <summary>
    /// Element lookups in Initialize must precede RefreshUI, which writes into those elements.
    /// </summary>
    public ScpPossibleRowBrickInfosDisplayer(VisualElement rootVisualElement, ScpRowSurfaceFillingBrick brick, Action onDeletePossibleBrick)
    {
        this.onDeletePossibleBrick = onDeletePossibleBrick;

        this.rootVisualElement = rootVisualElement;
        this.brick = brick;
        Initialize();
        RefreshUI();
    }

    //=========================================|INITIALISATION|==================================================================

    public void Initialize()
    {
        GetElementReferences();
        BindInteractions();
    }

    /// <summary>
    /// Q returns null when no element of that type and name exists under the root.
    /// </summary>
    private void GetElementReferences()
    {
        DeleteButton = rootVisualElement.Q<Button>(DELETE_BUTTON_NAME);

        textureItemIDLabel = rootVisualElement.Q<Label>(name: TEXTURE_ITEM_ID_LABEL_NAME);
        textureItemNameLabel = rootVisualElement.Q<Label>(name: TEXTURE_ITEM_NAME_LABEL_NAME);

        textureItemPreview = rootVisualElement.Q<VisualElement>(name: TEXTURE_ITEM_PREVIEW_NAME);
        minLengthTextField = rootVisualElement.Q<VisualElement>(name: MIN_LENGTH_TEXT_FIELD_NAME).Q<TextField>(name: INPUTFIELD_NAME);
        maxLengthTextField = rootVisualElement.Q<VisualElement>(name: MAX_LENGTH_TEXT_FIELD_NAME).Q<TextField>(name: INPUTFIELD_NAME);
        allowMirrorXToggle = rootVisualElement.Q<Button>(name: ALLOW_MIRROR_X_TOGGLE_NAME);
        allowMirrorYToggle = rootVisualElement.Q<Button>(name: ALLOW_MIRROR_Y_TOGGLE_NAME);
        probabilityTextField = rootVisualElement.Q<VisualElement>(name: PROBABILITY_TEXT_FIELD_NAME).Q<TextField>(name: INPUTFIELD_NAME);
    }

    /// <summary>
    /// Lengths and probability are committed on FocusOutEvent, once per edit; the mirror buttons
    /// act on ClickEvent.
    /// </summary>
    private void BindInteractions()
    {
        // Raises the callback only; the UI block stays in place until Delete is called.
        DeleteButton.RegisterCallback<ClickEvent>((e) =>
        {
            onDeletePossibleBrick?.Invoke();
        });

        minLengthTextField.RegisterCallback<FocusOutEvent>((evt) =>
        {
            UpdateMinLength(minLengthTextField.value);
        });

        maxLengthTextField.RegisterCallback<FocusOutEvent>((evt) =>
        {
            UpdateMaxLength(maxLengthTextField.value);
        });

        allowMirrorXToggle.RegisterCallback<ClickEvent>((evt) =>
        {
            ToggleAllowMirrorX();
        });

        allowMirrorYToggle.RegisterCallback<ClickEvent>((evt) =>
        {
            ToggleAllowMirrorY();
        });

        probabilityTextField.RegisterCallback<FocusOutEvent>((evt) =>
        {
            UpdateProbability(probabilityTextField.value);
        });
    }

    //=========================================|UPDATE|==========================================================================

    public void Delete()
    {
        // Removes this block from its parent; the delete button handler does not call this itself.
        rootVisualElement.RemoveFromHierarchy();
    }

    public void RefreshUI()
    {
        RefreshTexture();
        RefreshSize();
        RefreshMirroring();
        RefreshProbability();
    }

    private void RefreshTexture()
    {
        // The ID comes from GetTextureItemID. A null lookup shows "N/A" in both labels and gives
        // the preview null.
        ScpTextureItem textureItem = ScpLibManager.GetTextureLib().GetTextureItemByID(brick.GetTextureItemID());

        textureItemIDLabel.text = textureItem != null ? textureItem.GetID().ToString() : "N/A";
        textureItemNameLabel.text = textureItem != null ? textureItem.GetName() : "N/A";

        textureItemPreview.style.backgroundImage = textureItem != null ? textureItem.GetSubTexture(ETextureType.EMainTexture) : null;
    }

    private void RefreshSize()
    {
        // Default ToString and default float.TryParse share the current culture, so a length such
        // as 2.5 survives a round trip through the field.
        minLengthTextField.value = brick.GetMinBrickLength().ToString();
        maxLengthTextField.value = brick.GetMaxBrickLength().ToString();
    }

    private void RefreshMirroring()
    {
        // Removes the opposite class and then adds the current one. With AllowMirrorX false,
        // Toggle_Active is removed and Toggle_Inactive added.
        allowMirrorXToggle.RemoveFromClassList(brick.GetAllowMirrorX() ? TOGGLE_OFF_STYLE : TOGGLE_ON_STYLE);
        allowMirrorXToggle.AddToClassList(brick.GetAllowMirrorX() ? TOGGLE_ON_STYLE : TOGGLE_OFF_STYLE);
        allowMirrorYToggle.RemoveFromClassList(brick.GetAllowMirrorY() ? TOGGLE_OFF_STYLE : TOGGLE_ON_STYLE);
        allowMirrorYToggle.AddToClassList(brick.GetAllowMirrorY() ? TOGGLE_ON_STYLE : TOGGLE_OFF_STYLE);
    }

    private void RefreshProbability()
    {
        probabilityTextField.value = brick.GetProbability().ToString();
    }

    private void UpdateMinLength(string newValue)
    {
        // Unparsable text, e.g. "x", leaves the brick unchanged; onFieldChanged still fires, and
        // RefreshUI restores the stored length in the field.
        if (float.TryParse(newValue, out float parsedValue))
        {
            brick.SetMinBrickLength(parsedValue);
        }

        onFieldChanged?.Invoke();

        RefreshUI();
    }

    private void UpdateMaxLength(string newValue)
    {
        if (float.TryParse(newValue, out float parsedValue))
        {
            // Each length is stored on its own; nothing here compares the maximum with the
            // minimum.
            brick.SetMaxBrickLength(parsedValue);
        }

        onFieldChanged?.Invoke();

        RefreshUI();
    }

    private void ToggleAllowMirrorX()
    {
        // The stored flag is negated, and RefreshUI then updates the button's style class.
        brick.SetAllowMirrorX(!brick.GetAllowMirrorX());

        onFieldChanged?.Invoke();

        RefreshUI();
    }
    
    private void ToggleAllowMirrorY()
    {
        brick.SetAllowMirrorY(!brick.GetAllowMirrorY());

        onFieldChanged?.Invoke();

        RefreshUI();
    }

    private void UpdateProbability(string newValue)
    {
        if (float.TryParse(newValue, out float parsedValue))
        {
            // Any parsed float, including 0 or a negative number, is passed to SetProbability
            // without a range check.
            brick.SetProbability(parsedValue);
        }

        onFieldChanged?.Invoke();

        RefreshUI();
    }
}
