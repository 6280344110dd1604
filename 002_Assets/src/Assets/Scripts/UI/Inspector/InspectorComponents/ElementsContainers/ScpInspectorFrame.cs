/*
 * A titled container of child inspector components that also hosts one ScpDropZone. The drop zone
 * is built inside the element found by DROPDOWN_FRAME_CONTAINER_NAME, and the frame's refresh
 * passes on to the drop zone after the frame's own refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpInspectorFrame : ScpInspectorElementsContainer
{
    private VisualElement dropZoneContainer;
    /// <summary>
    /// The frame takes this drop zone in as built; it is not part of the children list given to the
    /// base.
    /// </summary>
    private ScpDropZone dropZone;

    protected const string DROPDOWN_FRAME_CONTAINER_NAME = "Dropzone_Container";

    public override EInspectorComponentType GetInspectorComponentType()
    {
        return EInspectorComponentType.FRAME;
    }

    protected override string GetTitleLabelName()
    {
        return "Frame_Label";
    }

    protected override string GetElementsContainerName()
    {
        return "Row_Elements_Container";
    }

    public ScpInspectorFrame(GetLabelValueDelegate getLabelValueDelegate, ScpDropZone dropZone, List<ScpInspectorComponent> childrenComponents): base(getLabelValueDelegate, childrenComponents)
    {
        this.dropZone = dropZone;
    }

    public override void SetupUI(VisualElement parentVisualElement)
    {
        base.SetupUI(parentVisualElement);
        // dropZoneContainer is only assigned in FindUIRefs, so that must have run by this point,
        // or the drop zone is set up under a null parent.
        dropZone.SetupUI(dropZoneContainer);
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    protected override void FindUIRefs()
    {
        base.FindUIRefs();
        dropZoneContainer = visualElement.Q<VisualElement>(DROPDOWN_FRAME_CONTAINER_NAME);
    }

    protected override void BindInteractions()
    {
        base.BindInteractions();
    }

    public override void RefreshUI()
    {
        base.RefreshUI();
        // The drop zone is refreshed explicitly because it is not among the base container's
        // children.
        dropZone.RefreshUI();
    }
}
