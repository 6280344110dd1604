using System;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Drags a library asset from its card. Pressing then moving shows the dragged card under the pointer; releasing drops
/// the asset on the UI element under the pointer (as a ScpLibraryAssetDropEvent, e.g. on an inspector drop zone) or,
/// over the edit window, on the entity under the mouse. Releasing without moving is a click on the card.
/// </summary>
public class ScpLibraryAssetDragManipulator : PointerManipulator
{
    private VisualElement draggable;
    private VisualElement draggedCardInstance;
    private ScpLibraryAsset libraryAsset;
    private Action onClick;

    private bool isPressed = false;
    private bool isDragging = false;

    private const string EDIT_WINDOW_NAME = "EditWindow_HoverTrigger";

    public ScpLibraryAssetDragManipulator(VisualElement draggable, VisualElement draggedCardInstance, ScpLibraryAsset libraryAsset, Action onClick)
    {
        this.draggable = draggable;
        this.draggedCardInstance = draggedCardInstance;
        this.libraryAsset = libraryAsset;
        this.onClick = onClick;

        activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });

        HideDraggedCard();
    }

    protected override void RegisterCallbacksOnTarget()
    {
        target.RegisterCallback<PointerDownEvent>(OnPointerDown);
        target.RegisterCallback<PointerMoveEvent>(OnPointerMove);
        target.RegisterCallback<PointerUpEvent>(OnPointerUp);
    }

    protected override void UnregisterCallbacksFromTarget()
    {
        target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
        target.UnregisterCallback<PointerMoveEvent>(OnPointerMove);
        target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
    }

    //-------------- POINTER --------------

    private void OnPointerDown(PointerDownEvent evt)
    {
        if (!CanStartManipulation(evt))
        {
            return;
        }

        isPressed = true;
        isDragging = false;
        draggable.CapturePointer(evt.pointerId);

        // The card's button must not take this press as its own click
        evt.StopPropagation();
        evt.PreventDefault();
    }

    private void OnPointerMove(PointerMoveEvent evt)
    {
        if (!isPressed)
        {
            return;
        }

        if (!isDragging)
        {
            StartDragging();
        }

        MoveDraggedCard(evt.position);
    }

    private void OnPointerUp(PointerUpEvent evt)
    {
        if (!isPressed || !CanStopManipulation(evt))
        {
            return;
        }

        isPressed = false;
        draggable.ReleasePointer(evt.pointerId);
        evt.StopPropagation();

        if (!isDragging)
        {
            onClick?.Invoke();
            return;
        }

        isDragging = false;
        HideDraggedCard();
        DropAsset(evt.position);
    }

    //-------------- DRAGGED CARD --------------

    private void StartDragging()
    {
        isDragging = true;

        draggedCardInstance.pickingMode = PickingMode.Ignore;
        draggedCardInstance.style.backgroundImage = new StyleBackground(libraryAsset.getPreviewSprite());
        draggedCardInstance.style.display = DisplayStyle.Flex;
    }

    private void MoveDraggedCard(Vector2 pointerPosition)
    {
        Vector2 localPosition = draggedCardInstance.parent.WorldToLocal(pointerPosition);

        draggedCardInstance.style.position = Position.Absolute;
        draggedCardInstance.style.left = localPosition.x - draggedCardInstance.layout.width / 2f;
        draggedCardInstance.style.top = localPosition.y - draggedCardInstance.layout.height / 2f;
    }

    private void HideDraggedCard()
    {
        draggedCardInstance.style.display = DisplayStyle.None;
    }

    //-------------- DROP --------------

    private void DropAsset(Vector2 pointerPosition)
    {
        VisualElement elementUnderPointer = draggable.panel.Pick(pointerPosition);

        // Over the UI: the element under the pointer receives the asset
        if (elementUnderPointer != null && elementUnderPointer.name != EDIT_WINDOW_NAME)
        {
            using (ScpLibraryAssetDropEvent dropEvent = ScpLibraryAssetDropEvent.GetPooled(libraryAsset))
            {
                dropEvent.target = elementUnderPointer;
                elementUnderPointer.SendEvent(dropEvent);
            }
            return;
        }

        // Over the edit window: the entity under the mouse receives the asset
        IScpEntity droppableEntity = libraryAsset.GetDroppableEntityUnderMouse();
        if (droppableEntity != null)
        {
            libraryAsset.TryDroppingAssetOnEntity(droppableEntity);
        }
    }
}
