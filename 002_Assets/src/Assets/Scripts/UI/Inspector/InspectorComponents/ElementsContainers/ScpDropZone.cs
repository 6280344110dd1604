/*
 * An inspector slot that shows a sprite and accepts library assets dropped on its button. The
 * constructor supplies three delegates: getSprite feeds RefreshUI, and when a
 * ScpLibraryAssetDropEvent arrives on the button, the asset goes to onDropCallback only if canDrop
 * approves it. BindInteractions and RefreshUI use the elements that FindUIRefs queries, so it has
 * to run before either of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using ByteCobra.Logging;
using System;

public class ScpDropZone : ScpInspectorComponent
{
    public delegate bool CanDrop(ScpLibraryAsset libraryAsset);
    public delegate Sprite GetSprite();

    protected GetSprite getSprite;
    protected Action<ScpLibraryAsset> onDropCallback;
    protected CanDrop canDrop;
    
    private Button frameSlotButton;
    private VisualElement frameSlotImage;

    private const string FRAME_SLOT_BUTTON_IMAGE = "FrameSlot_Button";
    private const string FRAME_SLOT_IMAGE_NAME = "FrameSlot_Image";

    public Sprite GetSpriteValue()
    {
        return getSprite();
    }

    public void SetSpriteValue(Sprite newValue)
    {
        // Replaces the getter with a fixed value, so later changes in the original sprite source
        // no longer appear here. The slot then redraws at once.
        getSprite = () => newValue;
        RefreshUI();
    }

    public override EInspectorComponentType GetInspectorComponentType()
    {
        return EInspectorComponentType.DROP_ZONE;
    }

    public ScpDropZone(GetSprite getSprite, Action<ScpLibraryAsset> onDropCallback, CanDrop canDrop): base(new List<ScpInspectorComponent>())
    {
        this.getSprite = getSprite;
        this.onDropCallback = onDropCallback;
        this.canDrop = canDrop;
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void FindUIRefs()
    {
        base.FindUIRefs();
        frameSlotButton = visualElement.Q<Button>(FRAME_SLOT_BUTTON_IMAGE);
        frameSlotImage = visualElement.Q<VisualElement>(FRAME_SLOT_IMAGE_NAME);
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
        frameSlotButton.RegisterCallback<ScpLibraryAssetDropEvent>(OnDropOnZone);
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        Sprite sprite = GetSpriteValue();
        // Relies on Unity's object truth test, so a null or destroyed sprite clears the
        // background.
        frameSlotImage.style.backgroundImage = sprite ? new StyleBackground(sprite) : new StyleBackground();
    }

    private void OnDropOnZone(ScpLibraryAssetDropEvent dropEvent)
    {
        Log.Debug("Dropped on zone ! " + dropEvent.GetLibraryAsset().getName());

        // A rejected asset is dropped silently after the debug log.
        if (canDrop(dropEvent.GetLibraryAsset()))
        {
            onDropCallback(dropEvent.GetLibraryAsset());
        }
    }
}
