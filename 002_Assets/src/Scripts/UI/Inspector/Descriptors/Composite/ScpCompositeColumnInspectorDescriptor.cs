/*
 * Builds the inspector panel for a composite column: one titled group whose rows each bind a field
 * to a getter and setter pair on the target column, for the generation seed, length mode,
 * alignment mode, rotation and preset. The fields read and write the column through those
 * delegates when the user edits them. A preset choice is also passed to the composite design
 * column tool, so the tool tracks the same preset ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpCompositeColumnInspectorDescriptor : ScpInspectorDescriptor
{
    public ScpCompositeColumnInspectorDescriptor(ScpSimpleColumn column) : base(column)
    {
    }

    public override void BindRefreshUIOnTarget()
    {
        
    }

    public override void UnbindRefreshUIOnTarget()
    {
        
    }

    public override void CreateInspectorComponents(VisualElement parentVisualElement)
    {
        // The target is set through the base constructor. If it is not a ScpSimpleColumn, or no
        // parent element was given, nothing is built.
        ScpSimpleColumn column = targetEntity as ScpSimpleColumn;
        if(column == null || parentVisualElement == null)
        {
            return;
        }

        VisualElement elementsContainer = parentVisualElement;
        ScpInspectorElementsContainer.GetLabelValueDelegate labelDelegate = () => { return "Composite Column"; };

        List<ScpInspectorComponent> elements = new List<ScpInspectorComponent>();

        // Rows
        elements.Add(new ScpInspectorRow(() => { return "Generation seed"; }, new List<ScpInspectorComponent>()
            {
                new ScpIntField(column.SetGenerationSeed, column.GetGenerationSeed, new List<ScpInspectorComponent> ())
            }));


        elements.Add(new ScpInspectorRow(() => { return "Length mode"; }, new List<ScpInspectorComponent>()
            {
                new ScpEnumDropdownField<EColumnLengthMode>(column.GetLengthMode, column.SetLengthMode, new List<ScpInspectorComponent> ())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Alignment mode"; }, new List<ScpInspectorComponent>()
            {
                new ScpEnumDropdownField<EColumnAlignementMode>(column.GetAlignementMode, column.SetAlignementMode, new List<ScpInspectorComponent> ())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Rotation"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField(column.SetCurrentRotation, column.GetCurrentRotation, new List<ScpInspectorComponent>(), "", 2, "°")
            }));

        elements.Add(new ScpInspectorRow(() => { return "Column Preset"; }, new List<ScpInspectorComponent>()
            {
                new ScpLibElementDropdownField<ScpSimpleColumnPreset, ScpSimpleColumnPresetLib>(
                    column.GetColumnPreset,
                    SetColumnPreset,
                    new List<ScpInspectorComponent>())
            }));


        // All five rows are handed over as children of a single group, and the label delegate
        // gives that group its title.
        CreateInspectorComponent(elementsContainer, new ScpInspectorGroup(labelDelegate, elements));
    }

    private void SetColumnPreset(ScpSimpleColumnPreset columnPreset)
    {
        ScpSimpleColumn column = targetEntity as ScpSimpleColumn;
        if (column != null)
        {
            column.SetColumnPreset(columnPreset);
            // The lookup yields null when the manager returns nothing or another type; in that
            // case only the column is changed.
            ScpCompositeDesignColumnTool tool = ScpToolManager.GetRef().GetToolOfType(EToolName.COMPOSITE_DESIGN_COLUMN) as ScpCompositeDesignColumnTool;
            if(tool != null)
            {
                tool.SetCurrentColumnPresetID(columnPreset.GetElementID());
            }
        }
    }
}
