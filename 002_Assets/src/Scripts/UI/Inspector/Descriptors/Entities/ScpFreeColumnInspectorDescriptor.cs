/*
 * Builds the inspector for a free column: a "Column" group with seed, regenerate, length mode,
 * alignment mode and rotation fields, then a "Column preset" frame with a drop zone and a library
 * dropdown. Each field gets a getter and a setter delegate on the column, so it reads its value
 * back through the getter when it is drawn or refreshed. BindRefreshUIOnTarget and
 * UnbindRefreshUIOnTarget add and remove RefreshUI on the column's onEndModification event and
 * must be called in pairs. The private setters return early on an unchanged value; otherwise they
 * write it and record one undo step through ScpUndoRedoManager.ActionDone.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScpFreeColumnInspectorDescriptor : ScpInspectorDescriptor
{
    public ScpFreeColumnInspectorDescriptor(ScpFreeColumn column) : base(column)
    {
    }

    public override void BindRefreshUIOnTarget()
    {
        // The target must be an ScpFreeColumn; for any other type the as-cast yields null and the
        // subscription below throws.
        ScpFreeColumn column = targetEntity as ScpFreeColumn;

        column.onEndModification += RefreshUI;
    }

    public override void UnbindRefreshUIOnTarget()
    {
        ScpFreeColumn column = targetEntity as ScpFreeColumn;

        // RefreshUI is a method group, and delegates built from the same method on the same
        // instance compare equal, so this removes the handler added in BindRefreshUIOnTarget.
        column.onEndModification -= RefreshUI;
    }

    public override void CreateInspectorComponents(VisualElement parentVisualElement)
    {
        ScpFreeColumn column = targetEntity as ScpFreeColumn;
        // A wrong target type or a missing parent builds nothing.
        if (column == null || parentVisualElement == null)
        {
            return;
        }

        List<ScpInspectorComponent> elements = new List<ScpInspectorComponent>();

        // ScpIntField takes the setter first and the getter second, the reverse of the enum
        // dropdowns below, which take the getter first.
        elements.Add(new ScpInspectorRow(() => { return "Generation seed"; }, new List<ScpInspectorComponent>()
            {
                new ScpIntField(column.SetGenerationSeed, column.GetGenerationSeed, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Regenerate"; }, new List<ScpInspectorComponent>()
            {
                new ScpSimpleButton(() => { column.SetGenerationSeed(-1); ScpUndoRedoManager.ActionDone(); }, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Length mode"; }, new List<ScpInspectorComponent>()
            {
                new ScpEnumDropdownField<EColumnLengthMode>(column.GetLengthMode, SetLengthMode, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Alignment mode"; }, new List<ScpInspectorComponent>()
            {
                new ScpEnumDropdownField<EColumnAlignementMode>(column.GetAlignementMode, SetAlignementMode, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Rotation"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField(column.SetCurrentRotation, column.GetCurrentRotation, new List<ScpInspectorComponent>(), "", 2, "°")
            }));

        CreateInspectorComponent(parentVisualElement, new ScpInspectorGroup(() => { return "Column"; }, elements));

        CreateInspectorComponent(parentVisualElement, new ScpInspectorFrame
        (
            () => { return "Column preset"; },
            new ScpDropZone(() => column.GetColumnPreset()?.GetPreviewSprite(), (asset) => asset.TryDroppingAssetOnEntity(column), CanDropColumnPreset),
            new List<ScpInspectorComponent>()
            {
                new ScpInspectorRow(() => { return "Preset"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpLibElementDropdownField<ScpSimpleColumnPreset, ScpSimpleColumnPresetLib>(column.GetColumnPreset, SetColumnPreset, new List<ScpInspectorComponent>())
                    })
            }
        ));
    }

    /// <summary>
    /// Filter for the drop zone: only column preset library assets are accepted.
    /// </summary>
    private bool CanDropColumnPreset(ScpLibraryAsset libraryAsset)
    {
        return libraryAsset is ScpColumnPresetLibraryAsset;
    }

    private void SetLengthMode(EColumnLengthMode lengthMode)
    {
        ScpFreeColumn column = targetEntity as ScpFreeColumn;
        // Choosing the mode already set returns here, so it adds no undo step.
        if (lengthMode == column.GetLengthMode())
        {
            return;
        }

        column.SetLengthMode(lengthMode);
        ScpUndoRedoManager.ActionDone();
    }

    private void SetAlignementMode(EColumnAlignementMode alignementMode)
    {
        ScpFreeColumn column = targetEntity as ScpFreeColumn;
        if (alignementMode == column.GetAlignementMode())
        {
            return;
        }

        column.SetAlignementMode(alignementMode);
        ScpUndoRedoManager.ActionDone();
    }

    private void SetColumnPreset(ScpSimpleColumnPreset columnPreset)
    {
        ScpFreeColumn column = targetEntity as ScpFreeColumn;
        if (columnPreset == column.GetColumnPreset())
        {
            return;
        }

        // After the column, the free column tool's current preset ID is also set; both ?.
        // operators skip this when there is no tool manager or the tool is not an
        // ScpFreeColumnTool.
        column.SetColumnPreset(columnPreset);
        (ScpToolManager.GetRef()?.GetToolOfType(EToolName.FREE_COLUMN) as ScpFreeColumnTool)?.SetCurrentColumnPresetID(columnPreset.GetElementID());
        ScpUndoRedoManager.ActionDone();
    }
}
