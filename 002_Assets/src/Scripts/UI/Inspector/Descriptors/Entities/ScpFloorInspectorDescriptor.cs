/*
 * Builds the inspector panel for a floor object and keeps it refreshed. While bound, thickness
 * changes and the end of a modification call RefreshUI. CreateInspectorComponents lays out a Floor
 * group with rows for thickness, seed, regenerate and side filling. It then adds Top side and
 * Bottom side frames, each with a drop zone, a filling dropdown and a texture-scale field. Filling
 * changes go through private setters that ignore reselection and record an undo step.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScpFloorInspectorDescriptor : ScpInspectorDescriptor
{
    public ScpFloorInspectorDescriptor(ScpFloorObject floorObject) : base(floorObject)
    {
    }

    /// <summary>
    /// Each bind adds the handlers again, so it must be paired with one unbind or RefreshUI runs
    /// more than once per change.
    /// </summary>
    public override void BindRefreshUIOnTarget()
    {
        ScpFloorObject floorObject = targetEntity as ScpFloorObject;

        floorObject.onThicknessChanged += RefreshUI;
        floorObject.onEndModification += RefreshUI;
    }

    public override void UnbindRefreshUIOnTarget()
    {
        ScpFloorObject floorObject = targetEntity as ScpFloorObject;

        floorObject.onThicknessChanged -= RefreshUI;
        floorObject.onEndModification -= RefreshUI;
    }

    public override void CreateInspectorComponents(VisualElement parentVisualElement)
    {
        ScpFloorObject floorObject = targetEntity as ScpFloorObject;
        // Builds nothing when the target is not a floor or there is no parent element.
        if (floorObject == null || parentVisualElement == null)
        {
            return;
        }

        List<ScpInspectorComponent> elements = new List<ScpInspectorComponent>();

        // Both thickness fields are given the floor's MIN_FLOOR_THICKNESS to MAX_FLOOR_THICKNESS
        // range, and their setter passes true as its second argument.
        elements.Add(new ScpInspectorRow(() => { return "Top thickness"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => floorObject.SetPositiveThickness(value, true), floorObject.GetPositiveThickness, new List<ScpInspectorComponent>(), "", 2, "",
                    new ScpFloatField.FloatRange(ScpFloorObject.MIN_FLOOR_THICKNESS, ScpFloorObject.MAX_FLOOR_THICKNESS))
            }));

        elements.Add(new ScpInspectorRow(() => { return "Bottom thickness"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => floorObject.SetNegativeThickness(value, true), floorObject.GetNegativeThickness, new List<ScpInspectorComponent>(), "", 2, "",
                    new ScpFloatField.FloatRange(ScpFloorObject.MIN_FLOOR_THICKNESS, ScpFloorObject.MAX_FLOOR_THICKNESS))
            }));

        elements.Add(new ScpInspectorRow(() => { return "Generation seed"; }, new List<ScpInspectorComponent>()
            {
                new ScpIntField(floorObject.SetGenerationSeed, floorObject.GetGenerationSeed, new List<ScpInspectorComponent>())
            }));

        // Sets the seed to -1 and then records an undo step; what -1 does is left to the floor.
        elements.Add(new ScpInspectorRow(() => { return "Regenerate"; }, new List<ScpInspectorComponent>()
            {
                new ScpSimpleButton(() => { floorObject.SetGenerationSeed(-1); ScpUndoRedoManager.ActionDone(); }, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Side filling"; }, new List<ScpInspectorComponent>()
            {
                new ScpLibElementDropdownField<ScpSurfaceFillingParam, ScpSurfaceFillingParamLib>(floorObject.GetSideSurfaceFillingParam, SetSideSurfaceFillingParam, new List<ScpInspectorComponent>())
            }));

        CreateInspectorComponent(parentVisualElement, new ScpInspectorGroup(() => { return "Floor"; }, elements));

        // Top side
        CreateInspectorComponent(parentVisualElement, new ScpInspectorFrame
        (
            () => { return "Top side"; },
            new ScpDropZone(() => floorObject.GetTopSurfaceFillingParam()?.GetPreviewSprite(false, true), (asset) => SetTopSurfaceFillingParam(GetDroppedFillingParam(asset)), CanDropFillingParam),
            new List<ScpInspectorComponent>()
            {
                new ScpInspectorRow(() => { return "Filling"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpLibElementDropdownField<ScpSurfaceFillingParam, ScpSurfaceFillingParamLib>(floorObject.GetTopSurfaceFillingParam, SetTopSurfaceFillingParam, new List<ScpInspectorComponent>())
                    }),
                new ScpInspectorRow(() => { return "Texture scale"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpFloatField(floorObject.SetTopTextureScaleModifier, floorObject.GetTopTextureScaleModifier, new List<ScpInspectorComponent>())
                    })
            }
        ));

        // Bottom side
        CreateInspectorComponent(parentVisualElement, new ScpInspectorFrame
        (
            () => { return "Bottom side"; },
            new ScpDropZone(() => floorObject.GetBottomSurfaceFillingParam()?.GetPreviewSprite(false, true), (asset) => SetBottomSurfaceFillingParam(GetDroppedFillingParam(asset)), CanDropFillingParam),
            new List<ScpInspectorComponent>()
            {
                new ScpInspectorRow(() => { return "Filling"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpLibElementDropdownField<ScpSurfaceFillingParam, ScpSurfaceFillingParamLib>(floorObject.GetBottomSurfaceFillingParam, SetBottomSurfaceFillingParam, new List<ScpInspectorComponent>())
                    }),
                new ScpInspectorRow(() => { return "Texture scale"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpFloatField(floorObject.SetBottomTextureScaleModifier, floorObject.GetBottomTextureScaleModifier, new List<ScpInspectorComponent>())
                    })
            }
        ));
    }

    /// <summary>
    /// Accepts only filling-param library assets whose filling is usable on floors.
    /// </summary>
    private bool CanDropFillingParam(ScpLibraryAsset libraryAsset)
    {
        ScpFillingParamLibraryAsset fillingParamAsset = libraryAsset as ScpFillingParamLibraryAsset;
        return fillingParamAsset != null && fillingParamAsset.GetFillingParam().IsUsableOnFloors();
    }

    /// <summary>
    /// Relies on CanDropFillingParam having accepted the asset, since the cast result is used
    /// without a check.
    /// </summary>
    private ScpSurfaceFillingParam GetDroppedFillingParam(ScpLibraryAsset libraryAsset)
    {
        return (libraryAsset as ScpFillingParamLibraryAsset).GetFillingParam();
    }

    private void SetTopSurfaceFillingParam(ScpSurfaceFillingParam fillingParam)
    {
        ScpFloorObject floorObject = targetEntity as ScpFloorObject;
        // Reselecting the current filling returns early, so no tool change or undo step is
        // recorded.
        if (fillingParam == floorObject.GetTopSurfaceFillingParam())
        {
            return;
        }

        // Besides the floor, the floor tool, if present, also stores the chosen filling's element
        // ID.
        floorObject.SetTopSurfaceFillingParam(fillingParam);
        (ScpToolManager.GetRef()?.GetToolOfType(EToolName.FLOOR) as ScpFloorObjectTool)?.SetTopSurfaceFillingParamID(fillingParam.GetElementID());
        ScpUndoRedoManager.ActionDone();
    }

    private void SetBottomSurfaceFillingParam(ScpSurfaceFillingParam fillingParam)
    {
        ScpFloorObject floorObject = targetEntity as ScpFloorObject;
        // As for the top side, reselecting the current filling records nothing.
        if (fillingParam == floorObject.GetBottomSurfaceFillingParam())
        {
            return;
        }

        floorObject.SetBottomSurfaceFillingParam(fillingParam);
        (ScpToolManager.GetRef()?.GetToolOfType(EToolName.FLOOR) as ScpFloorObjectTool)?.SetBottomSurfaceFillingParamID(fillingParam.GetElementID());
        ScpUndoRedoManager.ActionDone();
    }

    private void SetSideSurfaceFillingParam(ScpSurfaceFillingParam fillingParam)
    {
        ScpFloorObject floorObject = targetEntity as ScpFloorObject;
        if (fillingParam == floorObject.GetSideSurfaceFillingParam())
        {
            return;
        }

        // Unlike top and bottom, no element ID is stored on the floor tool for the side filling.
        floorObject.SetSideSurfaceFillingParam(fillingParam);
        ScpUndoRedoManager.ActionDone();
    }
}
