/*
 * Shows and edits the settings of one SurfaceFillingBrick inside an existing UI Toolkit element
 * tree. The constructor stores the root and the brick, looks up the named child elements,
 * registers handlers and fills every field from the brick. Text fields write back when they lose
 * focus, and buttons flip a boolean on click. Each edit updates the brick, raises onFieldChanged
 * and then redraws all fields from the brick, so the screen always reflects the brick rather than
 * what was typed. The delete button only raises onDeletePossibleBrick; removing the element tree
 * needs a separate call to Delete.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpPossibleBrickInfosDisplayer
{
    // Visuals
    private VisualElement rootVisualElement;
    private Button DeleteButton;
    private Label textureItemIDLabel;
    private Label textureItemNameLabel;
    private VisualElement textureItemPreview;
    /// <summary>
    /// The numeric inputs are TextFields found inside their named containers; their text is parsed
    /// as float when focus leaves them.
    /// </summary>
    private TextField minSizeXTextField;
    private TextField minSizeYTextField;
    private TextField maxSizeXTextField;
    private TextField maxSizeYTextField;
    /// <summary>
    /// Buttons used as on/off switches. Their state is shown only by whether they carry the
    /// Toggle_Active or the Toggle_Inactive class, not by a value of their own.
    /// </summary>
    private Button shouldPreserveRatioToggle;
    private Button canBeRotatedToggle;
    private TextField verticesRotationStepAllowedTextField;
    private Button allowMirrorXToggle;
    private Button allowMirrorYToggle;
    private TextField probabilityTextField;
    private TextField repulseSameSizeFactorTextField;
    private const string DELETE_BUTTON_NAME = "Delete_Button";
    private const string TEXTURE_ITEM_ID_LABEL_NAME = "TextureItemID_Label";
    private const string TEXTURE_ITEM_NAME_LABEL_NAME = "TextureItemName_Label";
    private const string TEXTURE_ITEM_PREVIEW_NAME = "TextureItem_Button";
    /// <summary>
    /// Every numeric input container holds a child TextField with this same name. A lookup from the
    /// root would return only the first one, so each field is found by querying its container first
    /// and then this child inside it.
    /// </summary>
    private const string INPUTFIELD_NAME = "TextField";
    private const string MIN_SIZE_X_TEXT_FIELD_NAME = "MinSize_X_InputParent";
    private const string MIN_SIZE_Y_TEXT_FIELD_NAME = "MinSize_Y_InputParent";
    private const string MAX_SIZE_X_TEXT_FIELD_NAME = "MaxSize_X_InputParent";
    private const string MAX_SIZE_Y_TEXT_FIELD_NAME = "MaxSize_Y_InputParent";
    private const string SHOULD_PRESERVE_RATIO_TOGGLE_NAME = "PreserveRatio_Toggle";
    private const string CAN_BE_ROTATED_TOGGLE_NAME = "AllowRotation_Toggle";
    private const string VERTICES_ROTATION_STEP_ALLOWED_TEXT_FIELD_NAME = "RotationStep_InputParent";
    private const string ALLOW_MIRROR_X_TOGGLE_NAME = "AllowMirror_X_Toggle";
    private const string ALLOW_MIRROR_Y_TOGGLE_NAME = "AllowMirror_Y_Toggle";
    private const string PROBABILITY_TEXT_FIELD_NAME = "Probability_InputParent";
    private const string REPULSE_SAME_SIZE_FACTOR_TEXT_FIELD_NAME = "RepulseFactor_InputParent";
    /// <summary>
    /// Style classes that mark a toggle button as on or off; RefreshSize and
    /// RefreshRotationAndScaleMirroring keep exactly one of them on each toggle.
    /// </summary>
    private const string TOGGLE_ON_STYLE = "Toggle_Active";
    private const string TOGGLE_OFF_STYLE = "Toggle_Inactive";
    // Data
    private SurfaceFillingBrick brick;
    // Events
    public Action onFieldChanged;
    /// <summary>
    /// onFieldChanged is not set by the constructor and is assigned by the owner afterwards; every
    /// edit invokes it with ?. so an unassigned delegate is skipped. onDeletePossibleBrick comes
    /// from the constructor and fires on the delete button.
    /// </summary>
    public Action onDeletePossibleBrick;

    /// <summary>
    /// Initialize must run before RefreshUI, because the refresh writes into the element references
    /// that Initialize looks up.
    /// </summary>
    public ScpPossibleBrickInfosDisplayer(VisualElement rootVisualElement, SurfaceFillingBrick brick, Action onDeletePossibleBrick)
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
    /// Q returns the first descendant matching both the type and the name, or null if none does, so
    /// a renamed element in the layout leaves its field null.
    /// </summary>
    private void GetElementReferences()
    {
        DeleteButton = rootVisualElement.Q<Button>(DELETE_BUTTON_NAME);

        textureItemIDLabel = rootVisualElement.Q<Label>(name: TEXTURE_ITEM_ID_LABEL_NAME);
        textureItemNameLabel = rootVisualElement.Q<Label>(name: TEXTURE_ITEM_NAME_LABEL_NAME);


        textureItemPreview = rootVisualElement.Q<VisualElement>(name: TEXTURE_ITEM_PREVIEW_NAME);
        // Two-step lookup: the container name picks which input, and INPUTFIELD_NAME picks the
        // TextField inside it.
        minSizeXTextField = rootVisualElement.Q<VisualElement>(name: MIN_SIZE_X_TEXT_FIELD_NAME).Q<TextField>(name: INPUTFIELD_NAME);
        minSizeYTextField = rootVisualElement.Q<VisualElement>(name: MIN_SIZE_Y_TEXT_FIELD_NAME).Q<TextField>(name: INPUTFIELD_NAME);
        maxSizeXTextField = rootVisualElement.Q<VisualElement>(name: MAX_SIZE_X_TEXT_FIELD_NAME).Q<TextField>(name: INPUTFIELD_NAME);
        maxSizeYTextField = rootVisualElement.Q<VisualElement>(name: MAX_SIZE_Y_TEXT_FIELD_NAME).Q<TextField>(name: INPUTFIELD_NAME);
        shouldPreserveRatioToggle = rootVisualElement.Q<Button>(name: SHOULD_PRESERVE_RATIO_TOGGLE_NAME);
        canBeRotatedToggle = rootVisualElement.Q<Button>(name: CAN_BE_ROTATED_TOGGLE_NAME);
        verticesRotationStepAllowedTextField = rootVisualElement.Q<VisualElement>(name: VERTICES_ROTATION_STEP_ALLOWED_TEXT_FIELD_NAME).Q<TextField>(name: INPUTFIELD_NAME);
        allowMirrorXToggle = rootVisualElement.Q<Button>(name: ALLOW_MIRROR_X_TOGGLE_NAME);
        allowMirrorYToggle = rootVisualElement.Q<Button>(name: ALLOW_MIRROR_Y_TOGGLE_NAME);
        probabilityTextField = rootVisualElement.Q<VisualElement>(name: PROBABILITY_TEXT_FIELD_NAME).Q<TextField>(name: INPUTFIELD_NAME);
        repulseSameSizeFactorTextField = rootVisualElement.Q<VisualElement>(name: REPULSE_SAME_SIZE_FACTOR_TEXT_FIELD_NAME).Q<TextField>(name: INPUTFIELD_NAME);
    }

    /// <summary>
    /// Text inputs commit on FocusOutEvent, so each value is parsed once when the user leaves the
    /// field rather than on every keystroke; toggle buttons react to ClickEvent.
    /// </summary>
    private void BindInteractions()
    {
        // Only raises the callback; this handler does not remove the UI block itself.
        DeleteButton.RegisterCallback<ClickEvent>((e) =>
        {
            onDeletePossibleBrick?.Invoke();
        });

        minSizeXTextField.RegisterCallback<FocusOutEvent>((evt) =>
        {
            UpdateMinSizeX(minSizeXTextField.value);
        });

        minSizeYTextField.RegisterCallback<FocusOutEvent>((evt) =>
        {
            UpdateMinSizeY(minSizeYTextField.value);
        });

        maxSizeXTextField.RegisterCallback<FocusOutEvent>((evt) =>
        {
            UpdateMaxSizeX(maxSizeXTextField.value);
        });

        maxSizeYTextField.RegisterCallback<FocusOutEvent>((evt) =>
        {
            UpdateMaxSizeY(maxSizeYTextField.value);
        });

        shouldPreserveRatioToggle.RegisterCallback<ClickEvent>((evt) =>
        {
            ToggleShouldPreserveRatio();
        });

        canBeRotatedToggle.RegisterCallback<ClickEvent>((evt) =>
        {
            ToggleCanBeRotated();
        });

        verticesRotationStepAllowedTextField.RegisterCallback<FocusOutEvent>((evt) =>
        {
            UpdateVerticesRotationStepAllowed(verticesRotationStepAllowedTextField.value);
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

        repulseSameSizeFactorTextField.RegisterCallback<FocusOutEvent>((evt) =>
        {
            UpdateRepulseSameSizeFactor(repulseSameSizeFactorTextField.value);
        });
    }

    //=========================================|UPDATE|==========================================================================

    public void Delete()
    {
        // Detaches the whole block from its parent. The delete button handler never calls this, so
        // whoever handles onDeletePossibleBrick has to.
        rootVisualElement.RemoveFromHierarchy();
    }

    /// <summary>
    /// Rewrites every field and toggle style from the brick. It runs after each edit, which also
    /// replaces rejected text with the stored value.
    /// </summary>
    public void RefreshUI()
    {
        RefreshTexture();
        RefreshSize();
        RefreshRotationAndScaleMirroring();
        RefreshProbability();
    }

    private void RefreshTexture()
    {
        // The texture is looked up by the ID stored on the brick. If the lookup returns null, both
        // labels read "N/A" and the preview is given null.
        ScpTextureItem textureItem = ScpLibManager.GetTextureLib().GetTextureItemByID(brick.GetTextureID());

        textureItemIDLabel.text = textureItem != null ? textureItem.GetID().ToString() : "N/A";
        textureItemNameLabel.text = textureItem != null ? textureItem.GetName() : "N/A";

        textureItemPreview.style.backgroundImage = textureItem != null ? textureItem.GetSubTexture(ETextureType.EMainTexture) : null;
    }

    private void RefreshSize()
    {
        // Floats are written with the default ToString and read back with the default
        // float.TryParse, both using the current culture, so a value such as 1.5 round-trips
        // through the field.
        minSizeXTextField.value = brick.GetMinSizeInTiles().x.ToString();
        minSizeYTextField.value = brick.GetMinSizeInTiles().y.ToString();
        maxSizeXTextField.value = brick.GetMaxSizeInTiles().x.ToString();
        maxSizeYTextField.value = brick.GetMaxSizeInTiles().y.ToString();

        // Removes the opposite class before adding the current one. For example, with
        // ShouldPreserveRatio true, Toggle_Inactive is removed and Toggle_Active added, so the
        // button never carries both.
        shouldPreserveRatioToggle.RemoveFromClassList(brick.GetShouldPreserveRatio() ? TOGGLE_OFF_STYLE : TOGGLE_ON_STYLE);
        shouldPreserveRatioToggle.AddToClassList(brick.GetShouldPreserveRatio() ? TOGGLE_ON_STYLE : TOGGLE_OFF_STYLE);
    }

    private void RefreshRotationAndScaleMirroring()
    {
        canBeRotatedToggle.RemoveFromClassList(brick.GetCanBeRotated() ? TOGGLE_OFF_STYLE : TOGGLE_ON_STYLE);
        canBeRotatedToggle.AddToClassList(brick.GetCanBeRotated() ? TOGGLE_ON_STYLE : TOGGLE_OFF_STYLE);
        verticesRotationStepAllowedTextField.value = brick.GetVerticesRotationStepAllowed().ToString();
        allowMirrorXToggle.RemoveFromClassList(brick.GetAllowMirrorX() ? TOGGLE_OFF_STYLE : TOGGLE_ON_STYLE);
        allowMirrorXToggle.AddToClassList(brick.GetAllowMirrorX() ? TOGGLE_ON_STYLE : TOGGLE_OFF_STYLE);
        allowMirrorYToggle.RemoveFromClassList(brick.GetAllowMirrorY() ? TOGGLE_OFF_STYLE : TOGGLE_ON_STYLE);
        allowMirrorYToggle.AddToClassList(brick.GetAllowMirrorY() ? TOGGLE_ON_STYLE : TOGGLE_OFF_STYLE);
    }

    private void RefreshProbability()
    {
        probabilityTextField.value = brick.GetProbability().ToString();
        repulseSameSizeFactorTextField.value = brick.GetRepulseSameSizeFactor().ToString();
    }

    private void UpdateMinSizeX(string newValue)
    {
        // If the text does not parse, e.g. "abc", the brick keeps its old value. onFieldChanged
        // still fires, and RefreshUI puts the old number back in the field, so invalid input is
        // reverted when focus is lost.
        if (float.TryParse(newValue, out float parsedValue))
        {
            // Only X changes, because Y is reread from the brick. For example, min size (2, 3)
            // with input 5 becomes (5, 3).
            brick.SetMinSizeInTiles(new Vector2(parsedValue, brick.GetMinSizeInTiles().y));
        }

        onFieldChanged?.Invoke();

        RefreshUI();
    }

    private void UpdateMinSizeY(string newValue)
    {
        if (float.TryParse(newValue ,out float parsedValue))
        {
            // Keeps the current X and replaces only Y.
            brick.SetMinSizeInTiles(new Vector2(brick.GetMinSizeInTiles().x, parsedValue));
        }

        onFieldChanged?.Invoke();

        RefreshUI();
    }

    private void UpdateMaxSizeX(string newValue)
    {
        if (float.TryParse(newValue, out float parsedValue))
        {
            // Max size is set independently of min size; this method does not compare the two.
            brick.SetMaxSizeInTiles(new Vector2(parsedValue, brick.GetMaxSizeInTiles().y));
        }

        onFieldChanged?.Invoke();

        RefreshUI();
    }

    private void UpdateMaxSizeY(string newValue)
    {
        if (float.TryParse(newValue, out float parsedValue))
        {
            brick.SetMaxSizeInTiles(new Vector2(brick.GetMaxSizeInTiles().x, parsedValue));
        }

        onFieldChanged?.Invoke();

        RefreshUI();
    }

    private void ToggleShouldPreserveRatio()
    {
        // The click carries no state of its own. The stored flag is negated, and RefreshUI then
        // swaps the style class to match it.
        brick.SetShouldPreserveRatio(!brick.GetShouldPreserveRatio());

        onFieldChanged?.Invoke();

        RefreshUI();
    }

    private void ToggleCanBeRotated()
    {
        brick.SetCanBeRotated(!brick.GetCanBeRotated());

        onFieldChanged?.Invoke();

        RefreshUI();
    }

    private void UpdateVerticesRotationStepAllowed(string newValue)
    {
        // Any parsed float is stored as is; this method applies no range check to the rotation
        // step.
        if (float.TryParse(newValue, out float parsedValue))
        {
            brick.SetVerticesRotationStepAllowed(parsedValue);
        }

        onFieldChanged?.Invoke();

        RefreshUI();
    }

    private void ToggleAllowMirrorX()
    {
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
            // No clamping happens here, so 0 or negative values reach SetProbability unchanged.
            brick.SetProbability(parsedValue);
        }

        onFieldChanged?.Invoke();

        RefreshUI();
    }
    
    private void UpdateRepulseSameSizeFactor(string newValue)
    {
        if (float.TryParse(newValue, out float parsedValue))
        {
            // Like the probability, the parsed factor goes to the setter unchecked.
            brick.SetRepulseSameSizeFactor(parsedValue);
        }

        onFieldChanged?.Invoke();

        RefreshUI();
    }
}
