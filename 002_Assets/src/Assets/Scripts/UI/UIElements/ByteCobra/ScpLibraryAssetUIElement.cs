/*
 * Library card for an asset that can also be dragged. On top of the base card, it looks up a child
 * named Draggable. When a dragged card instance was supplied, it attaches an
 * ScpLibraryAssetDragManipulator to that child with the asset and click action.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UI;

public class ScpLibraryAssetUIElement : ScpLibraryElementUIElement
{
    protected VisualElement draggedCardInstance;

    protected VisualElement draggable;

    const string DRAGGABLE_NAME = "Draggable";

    public ScpLibraryAssetUIElement(VisualElement rootElement, ScpLibraryAsset libraryAsset, Action onClick, VisualElement draggedCardInstance) : base(rootElement, libraryAsset, onClick)
    {
        this.draggedCardInstance = draggedCardInstance;
    }

    public override void Initialize()
    {
        base.Initialize();
        // Without a dragged card instance the card works as a plain clickable card; draggable must
        // already have been found by FindUIReferences at this point.
        if (draggedCardInstance != null)
        {
            draggable.AddManipulator(new ScpLibraryAssetDragManipulator(draggable, draggedCardInstance, libraryAsset as ScpLibraryAsset, onClick));
        }
    }

    protected override void FindUIReferences()
    {
        base.FindUIReferences();
        this.draggable = FindVisualElement(DRAGGABLE_NAME);
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
    }

    protected override void UnbindInteractions()
    {
        base.UnbindInteractions();
    }

    public override void Delete()
    {
        base.Delete();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
    }
}
