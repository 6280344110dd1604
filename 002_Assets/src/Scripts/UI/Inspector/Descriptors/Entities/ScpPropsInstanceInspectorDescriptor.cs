/*
 * Builds the inspector for a props instance: a "Props" group with one float field per axis for
 * local size and one per axis for relative rotation, then a "Design item" frame with a drop zone
 * and a library dropdown. Bind subscribes RefreshUI to four events: design item, local size,
 * relative rotation and end of modification. Unbind removes the same four, so the two lists must
 * stay matched. Each axis field reads the whole Vector3, replaces one component and writes the
 * vector back. Picking a new design item also sets the props tool's current design item ID and
 * records an undo step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ScpPropsInstanceInspectorDescriptor : ScpInspectorDescriptor
{
    public ScpPropsInstanceInspectorDescriptor(ScpPropsInstance propsInstance) : base(propsInstance)
    {
    }

    public override void BindRefreshUIOnTarget()
    {
        ScpPropsInstance propsInstance = targetEntity as ScpPropsInstance;

        // The target must be an ScpPropsInstance; otherwise the as-cast yields null and this line
        // throws.
        propsInstance.onDesignItemChanged += RefreshUI;
        propsInstance.onLocalSizeChanged += RefreshUI;
        propsInstance.onRelativeRotationChanged += RefreshUI;
        propsInstance.onEndModification += RefreshUI;
    }

    public override void UnbindRefreshUIOnTarget()
    {
        ScpPropsInstance propsInstance = targetEntity as ScpPropsInstance;

        propsInstance.onDesignItemChanged -= RefreshUI;
        propsInstance.onLocalSizeChanged -= RefreshUI;
        propsInstance.onRelativeRotationChanged -= RefreshUI;
        propsInstance.onEndModification -= RefreshUI;
    }

    public override void CreateInspectorComponents(VisualElement parentVisualElement)
    {
        ScpPropsInstance propsInstance = targetEntity as ScpPropsInstance;
        // A wrong target type or a missing parent builds nothing.
        if (propsInstance == null || parentVisualElement == null)
        {
            return;
        }

        List<ScpInspectorComponent> elements = new List<ScpInspectorComponent>();

        // Size
        for (int axis = 0; axis < 3; axis++)
        {
            // A C# for loop shares one variable across iterations, so without this copy every
            // closure would see axis == 3 when it runs, and indexing a Vector3 with 3 throws.
            int axisIndex = axis;
            elements.Add(new ScpInspectorRow(() => { return "Size " + GetAxisName(axisIndex); }, new List<ScpInspectorComponent>()
                {
                    new ScpFloatField((value) =>
                    {
                        // Vector3 is a struct, so this is a copy; editing it has no effect until
                        // SetLocalSize. For example, size (1, 2, 3) with Y set to 5 is written
                        // back as (1, 5, 3).
                        Vector3 localSize = propsInstance.GetLocalSize();
                        localSize[axisIndex] = value;
                        propsInstance.SetLocalSize(localSize);
                    },
                    () => propsInstance.GetLocalSize()[axisIndex],
                    new List<ScpInspectorComponent>(), "", 2)
                }));
        }

        // Rotation
        for (int axis = 0; axis < 3; axis++)
        {
            // Per-iteration copy for the closures, as in the size loop.
            int axisIndex = axis;
            elements.Add(new ScpInspectorRow(() => { return "Rotation " + GetAxisName(axisIndex); }, new List<ScpInspectorComponent>()
                {
                    new ScpFloatField((value) =>
                    {
                        // Same read-modify-write as size, on the relative rotation vector; the
                        // field shows a degree suffix.
                        Vector3 relativeRotation = propsInstance.GetRelativeRotation();
                        relativeRotation[axisIndex] = value;
                        propsInstance.SetRelativeRotation(relativeRotation);
                    },
                    () => propsInstance.GetRelativeRotation()[axisIndex],
                    new List<ScpInspectorComponent>(), "", 2, "°")
                }));
        }

        CreateInspectorComponent(parentVisualElement, new ScpInspectorGroup(() => { return "Props"; }, elements));

        CreateInspectorComponent(parentVisualElement, new ScpInspectorFrame
        (
            () => { return "Design item"; },
            new ScpDropZone(() => propsInstance.GetDesignItem()?.GetPreviewSprite(), (asset) => SetDesignItem((asset as ScpDesignItemLibraryAsset).GetDesignItem()), CanDropDesignItem),
            new List<ScpInspectorComponent>()
            {
                new ScpInspectorRow(() => { return "Design item"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpLibElementDropdownField<ScpDesignItem, ScpDesignItemLib>(propsInstance.GetDesignItem, SetDesignItem, new List<ScpInspectorComponent>())
                    })
            }
        ));
    }

    private string GetAxisName(int axisIndex)
    {
        // Maps 0 to "X" and 1 to "Y"; any other index, including 2, gives "Z".
        return axisIndex == 0 ? "X" : axisIndex == 1 ? "Y" : "Z";
    }

    /// <summary>
    /// Filter for the drop zone: only design item library assets are accepted.
    /// </summary>
    private bool CanDropDesignItem(ScpLibraryAsset libraryAsset)
    {
        return libraryAsset is ScpDesignItemLibraryAsset;
    }

    private void SetDesignItem(ScpDesignItem designItem)
    {
        ScpPropsInstance propsInstance = targetEntity as ScpPropsInstance;
        // Choosing the item already set returns here, so it adds no undo step.
        if (designItem == propsInstance.GetDesignItem())
        {
            return;
        }

        // The props tool's current design item ID follows the selection; the ?. operators skip
        // this when there is no tool manager or the tool is not an ScpPropsTool.
        propsInstance.SetDesignItem(designItem);
        (ScpToolManager.GetRef()?.GetToolOfType(EToolName.PROPS) as ScpPropsTool)?.SetCurrentDesignItemID(designItem.GetElementID());
        ScpUndoRedoManager.ActionDone();
    }
}
