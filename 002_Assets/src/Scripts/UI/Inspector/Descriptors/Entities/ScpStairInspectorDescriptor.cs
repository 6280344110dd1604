/*
 * Builds the stair inspector: a "Stair" group with height, length, width, step height and
 * thickness fields, an alignment dropdown and seed and regenerate rows, then a "Stair preset"
 * frame. Each float field is bounded by a pair of MIN and MAX constants on ScpStair, passed as a
 * FloatRange. Bind and Unbind pair RefreshUI with three events on the stair: width changed, preset
 * changed and end of modification. The alignment and preset setters return early on an unchanged
 * value and otherwise record one undo step, while the dimension fields write straight through to
 * the stair.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScpStairInspectorDescriptor : ScpInspectorDescriptor
{
    public ScpStairInspectorDescriptor(ScpStair stair) : base(stair)
    {
    }

    public override void BindRefreshUIOnTarget()
    {
        // The target must be an ScpStair; otherwise the as-cast yields null and this line throws.
        ScpStair stair = targetEntity as ScpStair;

        stair.onStairWidthChanged += RefreshUI;
        stair.onStairPresetChanged += RefreshUI;
        stair.onEndModification += RefreshUI;
    }

    public override void UnbindRefreshUIOnTarget()
    {
        ScpStair stair = targetEntity as ScpStair;

        stair.onStairWidthChanged -= RefreshUI;
        stair.onStairPresetChanged -= RefreshUI;
        stair.onEndModification -= RefreshUI;
    }

    public override void CreateInspectorComponents(VisualElement parentVisualElement)
    {
        ScpStair stair = targetEntity as ScpStair;
        // A wrong target type or a missing parent builds nothing.
        if (stair == null || parentVisualElement == null)
        {
            return;
        }

        List<ScpInspectorComponent> elements = new List<ScpInspectorComponent>();

        elements.Add(new ScpInspectorRow(() => { return "Height"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => stair.SetStairHeight(value), stair.GetStairHeight, new List<ScpInspectorComponent>(), "", 2, "",
                    new ScpFloatField.FloatRange(ScpStair.MIN_HEIGHT, ScpStair.MAX_HEIGHT))
            }));

        elements.Add(new ScpInspectorRow(() => { return "Length"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => stair.SetStairLength(value), stair.GetStairLength, new List<ScpInspectorComponent>(), "", 2, "",
                    new ScpFloatField.FloatRange(ScpStair.MIN_LENGTH, ScpStair.MAX_LENGTH))
            }));

        elements.Add(new ScpInspectorRow(() => { return "Width"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => stair.SetStairWidth(value), stair.GetStairWidth, new List<ScpInspectorComponent>(), "", 2, "",
                    new ScpFloatField.FloatRange(ScpStair.MIN_WIDTH, ScpStair.MAX_WIDTH))
            }));

        elements.Add(new ScpInspectorRow(() => { return "Step height"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => stair.SetOverridenStepHeight(value), stair.GetDefaultStepHeight, new List<ScpInspectorComponent>(), "", 2, "",
                    new ScpFloatField.FloatRange(ScpStair.MIN_STEP_HEIGHT, ScpStair.MAX_STEP_HEIGHT))
            }));

        elements.Add(new ScpInspectorRow(() => { return "Thickness"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => stair.SetOverrideStairThickness(value), stair.GetStairThickness, new List<ScpInspectorComponent>(), "", 2, "",
                    new ScpFloatField.FloatRange(ScpStair.MIN_STAIR_THICKNESS, ScpStair.MAX_STAIR_THICKNESS))
            }));

        elements.Add(new ScpInspectorRow(() => { return "Alignment mode"; }, new List<ScpInspectorComponent>()
            {
                new ScpEnumDropdownField<EStairSegmentAlignmentMode>(stair.GetAlignmentMode, SetAlignmentMode, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Generation seed"; }, new List<ScpInspectorComponent>()
            {
                new ScpIntField(stair.SetGenerationSeed, stair.GetGenerationSeed, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Regenerate"; }, new List<ScpInspectorComponent>()
            {
                new ScpSimpleButton(() => { stair.SetGenerationSeed(-1); ScpUndoRedoManager.ActionDone(); }, new List<ScpInspectorComponent>())
            }));

        CreateInspectorComponent(parentVisualElement, new ScpInspectorGroup(() => { return "Stair"; }, elements));

        CreateInspectorComponent(parentVisualElement, new ScpInspectorFrame
        (
            () => { return "Stair preset"; },
            new ScpDropZone(() => stair.GetStairPreset()?.GetPreviewSprite(), (asset) => asset.TryDroppingAssetOnEntity(stair), CanDropStairPreset),
            new List<ScpInspectorComponent>()
            {
                new ScpInspectorRow(() => { return "Preset"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpLibElementDropdownField<ScpStairPreset, ScpStairPresetLib>(stair.GetStairPreset, SetStairPreset, new List<ScpInspectorComponent>())
                    })
            }
        ));
    }

    /// <summary>
    /// Filter for the drop zone: only stair preset library assets are accepted.
    /// </summary>
    private bool CanDropStairPreset(ScpLibraryAsset libraryAsset)
    {
        return libraryAsset is ScpStairPresetLibraryAsset;
    }

    private void SetAlignmentMode(EStairSegmentAlignmentMode alignmentMode)
    {
        ScpStair stair = targetEntity as ScpStair;
        // Choosing the mode already set returns here, so it adds no undo step.
        if (alignmentMode == stair.GetAlignmentMode())
        {
            return;
        }

        stair.SetAlignmentMode(alignmentMode);
        ScpUndoRedoManager.ActionDone();
    }

    private void SetStairPreset(ScpStairPreset stairPreset)
    {
        ScpStair stair = targetEntity as ScpStair;
        // Choosing the preset already set returns here; unlike the roof and column inspectors, no
        // tool's preset ID is changed after the write.
        if (stairPreset == stair.GetStairPreset())
        {
            return;
        }

        stair.SetStairPreset(stairPreset);
        ScpUndoRedoManager.ActionDone();
    }
}
