/*
 * Builds the inspector for a linked column, whose two inner columns come from GetColumnA and
 * GetColumnB. Every field reads its value from column A alone, and the length, alignment, rotation
 * and preset setters write the same value to A and then B. Seed edits go to the linked column
 * itself through ChangeGenerationSeed. Bind and Unbind attach RefreshUI to the linked column's own
 * onEndModification, not to the inner columns. Except for rotation, each setter returns early when
 * the value matches column A's and otherwise records one undo step after both writes.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

/// <summary>
/// Inspector of a linked column: the values of its two columns, edited together.
/// </summary>
public class ScpLinkedColumnInspectorDescriptor : ScpInspectorDescriptor
{
    public ScpLinkedColumnInspectorDescriptor(ScpLinkedColumn linkedColumn) : base(linkedColumn)
    {
    }

    public override void BindRefreshUIOnTarget()
    {
        ScpLinkedColumn linkedColumn = targetEntity as ScpLinkedColumn;

        // The target must be an ScpLinkedColumn; otherwise the as-cast gives null and this line
        // throws.
        linkedColumn.onEndModification += RefreshUI;
    }

    public override void UnbindRefreshUIOnTarget()
    {
        ScpLinkedColumn linkedColumn = targetEntity as ScpLinkedColumn;

        linkedColumn.onEndModification -= RefreshUI;
    }

    public override void CreateInspectorComponents(VisualElement parentVisualElement)
    {
        ScpLinkedColumn linkedColumn = targetEntity as ScpLinkedColumn;
        // A wrong target type or a missing parent builds nothing.
        if (linkedColumn == null || parentVisualElement == null)
        {
            return;
        }

        List<ScpInspectorComponent> elements = new List<ScpInspectorComponent>();

        elements.Add(new ScpInspectorRow(() => { return "Generation seed"; }, new List<ScpInspectorComponent>()
            {
                new ScpIntField((value) => linkedColumn.ChangeGenerationSeed(value), linkedColumn.GetGenerationSeed, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Regenerate"; }, new List<ScpInspectorComponent>()
            {
                new ScpSimpleButton(() => { linkedColumn.ChangeGenerationSeed(); ScpUndoRedoManager.ActionDone(); }, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Length mode"; }, new List<ScpInspectorComponent>()
            {
                new ScpEnumDropdownField<EColumnLengthMode>(() => linkedColumn.GetColumnA().GetLengthMode(), SetLengthMode, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Alignment mode"; }, new List<ScpInspectorComponent>()
            {
                new ScpEnumDropdownField<EColumnAlignementMode>(() => linkedColumn.GetColumnA().GetAlignementMode(), SetAlignementMode, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Rotation"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField(SetCurrentRotation, () => linkedColumn.GetColumnA().GetCurrentRotation(), new List<ScpInspectorComponent>(), "", 2, "°")
            }));

        CreateInspectorComponent(parentVisualElement, new ScpInspectorGroup(() => { return "Linked Column"; }, elements));

        CreateInspectorComponent(parentVisualElement, new ScpInspectorFrame
        (
            () => { return "Column preset"; },
            new ScpDropZone(() => linkedColumn.GetColumnA().GetColumnPreset()?.GetPreviewSprite(), (asset) => SetColumnPreset((asset as ScpColumnPresetLibraryAsset).GetColumnPreset()), CanDropColumnPreset),
            new List<ScpInspectorComponent>()
            {
                new ScpInspectorRow(() => { return "Preset"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpLibElementDropdownField<ScpSimpleColumnPreset, ScpSimpleColumnPresetLib>(() => linkedColumn.GetColumnA().GetColumnPreset(), SetColumnPreset, new List<ScpInspectorComponent>())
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
        ScpLinkedColumn linkedColumn = targetEntity as ScpLinkedColumn;
        // The check looks at column A alone: if A already has the mode, the method returns without
        // writing to B.
        if (lengthMode == linkedColumn.GetColumnA().GetLengthMode())
        {
            return;
        }

        // A is written before B, and a single ActionDone follows both writes.
        linkedColumn.GetColumnA().SetLengthMode(lengthMode);
        linkedColumn.GetColumnB().SetLengthMode(lengthMode);
        ScpUndoRedoManager.ActionDone();
    }

    private void SetAlignementMode(EColumnAlignementMode alignementMode)
    {
        ScpLinkedColumn linkedColumn = targetEntity as ScpLinkedColumn;
        if (alignementMode == linkedColumn.GetColumnA().GetAlignementMode())
        {
            return;
        }

        linkedColumn.GetColumnA().SetAlignementMode(alignementMode);
        linkedColumn.GetColumnB().SetAlignementMode(alignementMode);
        ScpUndoRedoManager.ActionDone();
    }

    private void SetCurrentRotation(float currentRotation)
    {
        ScpLinkedColumn linkedColumn = targetEntity as ScpLinkedColumn;

        // Both columns are written with no equality check, and this setter calls no ActionDone.
        linkedColumn.GetColumnA().SetCurrentRotation(currentRotation);
        linkedColumn.GetColumnB().SetCurrentRotation(currentRotation);
    }

    private void SetColumnPreset(ScpSimpleColumnPreset columnPreset)
    {
        ScpLinkedColumn linkedColumn = targetEntity as ScpLinkedColumn;
        // Same column-A-only check as the other setters.
        if (columnPreset == linkedColumn.GetColumnA().GetColumnPreset())
        {
            return;
        }

        // Both columns get the preset; unlike the free column inspector, no tool's current preset
        // ID is changed.
        linkedColumn.GetColumnA().SetColumnPreset(columnPreset);
        linkedColumn.GetColumnB().SetColumnPreset(columnPreset);
        ScpUndoRedoManager.ActionDone();
    }
}
