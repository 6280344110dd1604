/*
 * Shows a read-only inspector for a composite segment: one group with its name and entity ID.
 * Nothing is bound for refresh, so no target event re-runs this panel's refresh.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScpCompositeSegmentInspectorDescriptor : ScpInspectorDescriptor
{
    public ScpCompositeSegmentInspectorDescriptor(ScpCompositeSegment segment)
        : base(segment)
    {}

    /// <summary>
    /// Left empty, so segment changes do not trigger a refresh from this descriptor. Unbind stays
    /// empty to match.
    /// </summary>
    public override void BindRefreshUIOnTarget()
    {
    }

    public override void UnbindRefreshUIOnTarget()
    {
    }

    public override void CreateInspectorComponents(VisualElement parentVisualElement)
    {
        IScpEntity scpEntity = targetEntity;
        ScpCompositeSegment compositeSegment = scpEntity as ScpCompositeSegment;

        // Shows nothing when the target is not a composite segment or there is no parent element.
        if (compositeSegment == null || parentVisualElement is null)
        {
            return;
        }

        VisualElement parentElement = parentVisualElement;

        CreateInspectorComponent
        (
            parentElement,
            new ScpInspectorGroup
            (
                () => "Composite Segment",

                new List<ScpInspectorComponent>()
                {
                    new ScpInspectorRow
                    (
                        () => "Name: " + compositeSegment.GetEntityName(),

                        new List<ScpInspectorComponent>()
                    ),

                    new ScpInspectorRow
                    (
                        () => "Entity ID: " + compositeSegment.GetEntityID().ToString(),

                        new List<ScpInspectorComponent>()
                    ),
                }
            )
        );
    }
}
