/*
 * Builds the roof inspector: a "Roof" group with seed and regenerate rows and a nested "Exceeding
 * distance" row, then a "Roof preset" frame with a drop zone and a library dropdown. The nested
 * row holds one field per bottom border segment, counted when CreateInspectorComponents runs. Bind
 * and Unbind pair RefreshUI with the roof's onUpdateRoof and onEndModification events. Picking a
 * preset writes it to the roof, sets the roof tool's current preset ID and records an undo step.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScpRoofInspectorDescriptor : ScpInspectorDescriptor
{
    public ScpRoofInspectorDescriptor(ScpRoof roof) : base(roof)
    {
    }

    public override void BindRefreshUIOnTarget()
    {
        // The target must be an ScpRoof; otherwise the as-cast yields null and this line throws.
        ScpRoof roof = targetEntity as ScpRoof;

        roof.onUpdateRoof += RefreshUI;
        roof.onEndModification += RefreshUI;
    }

    public override void UnbindRefreshUIOnTarget()
    {
        ScpRoof roof = targetEntity as ScpRoof;

        roof.onUpdateRoof -= RefreshUI;
        roof.onEndModification -= RefreshUI;
    }

    public override void CreateInspectorComponents(VisualElement parentVisualElement)
    {
        ScpRoof roof = targetEntity as ScpRoof;
        // A wrong target type or a missing parent builds nothing.
        if (roof == null || parentVisualElement == null)
        {
            return;
        }

        List<ScpInspectorComponent> elements = new List<ScpInspectorComponent>();

        elements.Add(new ScpInspectorRow(() => { return "Generation seed"; }, new List<ScpInspectorComponent>()
            {
                new ScpIntField(roof.SetGenerationSeed, roof.GetGenerationSeed, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Regenerate"; }, new List<ScpInspectorComponent>()
            {
                new ScpSimpleButton(() => { roof.SetGenerationSeed(-1); ScpUndoRedoManager.ActionDone(); }, new List<ScpInspectorComponent>())
            }));

        // One exceeding distance from the wall per bottom border segment
        List<ScpInspectorComponent> exceedingDistanceRows = new List<ScpInspectorComponent>();
        // With four bottom segments this creates rows "Side 1" to "Side 4" for indices 0 to 3;
        // with none, the nested row has no children.
        for (int segmentIndex = 0; segmentIndex < roof.GetBottomBorderSegments().Count; segmentIndex++)
        {
            // Per-iteration copy, so each closure keeps its own segment index instead of the
            // shared loop variable.
            int index = segmentIndex;
            exceedingDistanceRows.Add(new ScpInspectorRow(() => { return "Side " + (index + 1); }, new List<ScpInspectorComponent>()
                {
                    new ScpFloatField((value) => roof.SetExceedingDistanceFromWall(value, index), () => roof.GetRoofBottomSegementExceedingOffset(index), new List<ScpInspectorComponent>(), "", 2, "",
                        new ScpFloatField.FloatRange(0f, ScpRoof.MAX_EXCEEDING_DISTANCE_FROM_WALL))
                }));
        }

        // The third argument makes the per-segment rows children of this row, while its own
        // component list stays empty.
        elements.Add(new ScpInspectorRow(() => { return "Exceeding distance"; }, new List<ScpInspectorComponent>(), exceedingDistanceRows));

        CreateInspectorComponent(parentVisualElement, new ScpInspectorGroup(() => { return "Roof"; }, elements));

        CreateInspectorComponent(parentVisualElement, new ScpInspectorFrame
        (
            () => { return "Roof preset"; },
            new ScpDropZone(() => roof.GetRoofPreset()?.GetPreviewSprite(), (asset) => asset.TryDroppingAssetOnEntity(roof), CanDropRoofPreset),
            new List<ScpInspectorComponent>()
            {
                new ScpInspectorRow(() => { return "Preset"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpLibElementDropdownField<ScpRoofPreset, ScpRoofPresetLib>(roof.GetRoofPreset, SetRoofPreset, new List<ScpInspectorComponent>())
                    })
            }
        ));
    }

    private bool CanDropRoofPreset(ScpLibraryAsset libraryAsset)
    {
        return libraryAsset is ScpRoofPresetLibraryAsset;
    }

    private void SetRoofPreset(ScpRoofPreset roofPreset)
    {
        ScpRoof roof = targetEntity as ScpRoof;
        // Choosing the preset already set returns here, so it adds no undo step.
        if (roofPreset == roof.GetRoofPreset())
        {
            return;
        }

        // After the roof, the roof tool's current preset ID follows the selection; the ?.
        // operators skip this when there is no tool manager or the tool is not an ScpRoofTool.
        roof.SetRoofPreset(roofPreset, true);
        (ScpToolManager.GetRef()?.GetToolOfType(EToolName.ROOF) as ScpRoofTool)?.SetCurrentRoofPresetId(roofPreset.GetElementID());
        ScpUndoRedoManager.ActionDone();
    }
}
