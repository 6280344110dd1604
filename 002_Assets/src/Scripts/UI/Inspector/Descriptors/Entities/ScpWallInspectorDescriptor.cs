/*
 * Builds the inspector for one wall: a "Wall" group (height, thickness, length, generation seed, a
 * regenerate button, side filling), then a frame each for the forward and backward faces with a
 * drop zone, a filling dropdown and a texture scale field. Each field gets a setter and a getter
 * delegate on the wall, so it writes straight to the entity and reads back from it on refresh.
 * BindRefreshUIOnTarget and UnbindRefreshUIOnTarget subscribe and unsubscribe RefreshUI on the
 * wall's change events and must be called in pairs on the same wall. The three filling setters
 * ignore a re-pick of the current param, apply the new one and record an undo step; the two face
 * setters also pass the new param's ID to the wall tool.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScpWallInspectorDescriptor : ScpInspectorDescriptor
{
    public ScpWallInspectorDescriptor(ScpWall wall) : base(wall)
    {
    }

    public override void BindRefreshUIOnTarget()
    {
        // The constructor only accepts a ScpWall, so this cast yields the wall the descriptor was
        // built for.
        ScpWall wall = targetEntity as ScpWall;

        // Any of these wall events (height, thickness, length, filling, end of a modification)
        // refreshes every kept component, so values changed elsewhere show up in the fields.
        wall.onWallHeightChanged += RefreshUI;
        wall.onWallThicknessChanged += RefreshUI;
        wall.onWallLengthChanged += RefreshUI;
        wall.onFillingParamChanged += RefreshUI;
        wall.onEndModification += RefreshUI;
    }

    /// <summary>
    /// Removes exactly the handlers added in BindRefreshUIOnTarget; without it, the wall would keep
    /// calling RefreshUI on components already deleted.
    /// </summary>
    public override void UnbindRefreshUIOnTarget()
    {
        ScpWall wall = targetEntity as ScpWall;

        wall.onWallHeightChanged -= RefreshUI;
        wall.onWallThicknessChanged -= RefreshUI;
        wall.onWallLengthChanged -= RefreshUI;
        wall.onFillingParamChanged -= RefreshUI;
        wall.onEndModification -= RefreshUI;
    }

    public override void CreateInspectorComponents(VisualElement parentVisualElement)
    {
        ScpWall wall = targetEntity as ScpWall;
        // With no wall or no parent, nothing is built and the descriptor keeps no components.
        if (wall == null || parentVisualElement == null)
        {
            return;
        }

        List<ScpInspectorComponent> elements = new List<ScpInspectorComponent>();

        // Labels are passed as delegates; each row holds its field as a child component.
        elements.Add(new ScpInspectorRow(() => { return "Height"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => wall.SetWallHeight(value, true), wall.GetWallHeight, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Thickness"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => wall.SetWallGlobalThickness(value, true), wall.GetGlobalWallThickness, new List<ScpInspectorComponent>())
            }));

        // Unlike height and thickness, length goes through a three-argument setter, with false and
        // then true after the value.
        elements.Add(new ScpInspectorRow(() => { return "Length"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => wall.SetWallLength(value, false, true), wall.GetWallLength, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Generation seed"; }, new List<ScpInspectorComponent>()
            {
                new ScpIntField(wall.SetGenerationSeed, wall.GetGenerationSeed, new List<ScpInspectorComponent>())
            }));

        // The button passes -1 to SetGenerationSeed and then records an undo step.
        elements.Add(new ScpInspectorRow(() => { return "Regenerate"; }, new List<ScpInspectorComponent>()
            {
                new ScpSimpleButton(() => { wall.SetGenerationSeed(-1); ScpUndoRedoManager.ActionDone(); }, new List<ScpInspectorComponent>())
            }));

        // The dropdown takes the getter first and the setter second, the reverse of the number
        // fields; its choices come from ScpSurfaceFillingParamLib.
        elements.Add(new ScpInspectorRow(() => { return "Side filling"; }, new List<ScpInspectorComponent>()
            {
                new ScpLibElementDropdownField<ScpSurfaceFillingParam, ScpSurfaceFillingParamLib>(wall.GetSideSurfaceFillingParam, SetSideSurfaceFillingParam, new List<ScpInspectorComponent>())
            }));

        // Only this group and the two frames below go through CreateInspectorComponent, so these
        // three are what the descriptor's RefreshUI and Delete iterate over.
        CreateInspectorComponent(parentVisualElement, new ScpInspectorGroup(() => { return "Wall"; }, elements));

        // Forward side
        CreateInspectorComponent(parentVisualElement, new ScpInspectorFrame
        (
            () => { return "Forward side"; },
            new ScpDropZone(() => wall.GetForwardSurfaceFillingParam()?.GetPreviewSprite(true, false), (asset) => SetForwardSurfaceFillingParam(GetDroppedFillingParam(asset)), CanDropFillingParam),
            new List<ScpInspectorComponent>()
            {
                new ScpInspectorRow(() => { return "Filling"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpLibElementDropdownField<ScpSurfaceFillingParam, ScpSurfaceFillingParamLib>(wall.GetForwardSurfaceFillingParam, SetForwardSurfaceFillingParam, new List<ScpInspectorComponent>())
                    }),
                new ScpInspectorRow(() => { return "Texture scale"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpFloatField(wall.SetForwardTextureScaleModifier, wall.GetForwardTextureScaleModifier, new List<ScpInspectorComponent>())
                    })
            }
        ));

        // Backward side
        CreateInspectorComponent(parentVisualElement, new ScpInspectorFrame
        (
            () => { return "Backward side"; },
            new ScpDropZone(() => wall.GetBackwardSurfaceFillingParam()?.GetPreviewSprite(true, false), (asset) => SetBackwardSurfaceFillingParam(GetDroppedFillingParam(asset)), CanDropFillingParam),
            new List<ScpInspectorComponent>()
            {
                new ScpInspectorRow(() => { return "Filling"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpLibElementDropdownField<ScpSurfaceFillingParam, ScpSurfaceFillingParamLib>(wall.GetBackwardSurfaceFillingParam, SetBackwardSurfaceFillingParam, new List<ScpInspectorComponent>())
                    }),
                new ScpInspectorRow(() => { return "Texture scale"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpFloatField(wall.SetBackwardTextureScaleModifier, wall.GetBackwardTextureScaleModifier, new List<ScpInspectorComponent>())
                    })
            }
        ));
    }

    /// <summary>
    /// Accepts only filling-param library assets whose param reports IsUsableOnWalls; any other
    /// asset, or null, gives false.
    /// </summary>
    private bool CanDropFillingParam(ScpLibraryAsset libraryAsset)
    {
        ScpFillingParamLibraryAsset fillingParamAsset = libraryAsset as ScpFillingParamLibraryAsset;
        return fillingParamAsset != null && fillingParamAsset.GetFillingParam().IsUsableOnWalls();
    }

    /// <summary>
    /// Expects an asset that CanDropFillingParam has accepted, since the as-cast is not checked
    /// here.
    /// </summary>
    private ScpSurfaceFillingParam GetDroppedFillingParam(ScpLibraryAsset libraryAsset)
    {
        return (libraryAsset as ScpFillingParamLibraryAsset).GetFillingParam();
    }

    private void SetForwardSurfaceFillingParam(ScpSurfaceFillingParam fillingParam)
    {
        ScpWall wall = targetEntity as ScpWall;
        // Compares by reference: picking the param already applied changes nothing and records no
        // undo step.
        if (fillingParam == wall.GetForwardSurfaceFillingParam())
        {
            return;
        }

        // Applies the param, passes its element ID to the wall tool when both a tool manager and a
        // wall tool exist, and only then records the undo step.
        wall.SetForwardSurfaceFillingParam(fillingParam);
        (ScpToolManager.GetRef()?.GetToolOfType(EToolName.WALL) as ScpWallTool)?.SetForwardSurfaceFillingParamID(fillingParam.GetElementID());
        ScpUndoRedoManager.ActionDone();
    }

    private void SetBackwardSurfaceFillingParam(ScpSurfaceFillingParam fillingParam)
    {
        ScpWall wall = targetEntity as ScpWall;
        if (fillingParam == wall.GetBackwardSurfaceFillingParam())
        {
            return;
        }

        // Mirrors SetForwardSurfaceFillingParam for the backward face, with the same same-value
        // check, tool update and undo step.
        wall.SetBackwardSurfaceFillingParam(fillingParam);
        (ScpToolManager.GetRef()?.GetToolOfType(EToolName.WALL) as ScpWallTool)?.SetBackwardSurfaceFillingParamID(fillingParam.GetElementID());
        ScpUndoRedoManager.ActionDone();
    }

    private void SetSideSurfaceFillingParam(ScpSurfaceFillingParam fillingParam)
    {
        ScpWall wall = targetEntity as ScpWall;
        if (fillingParam == wall.GetSideSurfaceFillingParam())
        {
            return;
        }

        // Unlike the two face setters, the side filling is not passed to the wall tool.
        wall.SetSideSurfaceFillingParam(fillingParam);
        ScpUndoRedoManager.ActionDone();
    }
}
