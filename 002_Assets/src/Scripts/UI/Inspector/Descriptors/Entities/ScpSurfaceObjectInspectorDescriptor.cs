/*
 * Builds the inspector for a surface object: a "Surface" group with seed, regenerate, texture
 * rotation, double-sided and reverse-side rows, then a "Filling" frame with a drop zone and a
 * library dropdown. Bind and Unbind pair RefreshUI with the surface's onEndModification event. The
 * regenerate button, the double-sided toggle and the reverse button each record an undo step right
 * after their call. The filling setter does so only when the value differs from the current one.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class ScpSurfaceObjectInspectorDescriptor : ScpInspectorDescriptor
{
    public ScpSurfaceObjectInspectorDescriptor(ScpSurfaceObject surfaceObject) : base(surfaceObject)
    {
    }

    public override void BindRefreshUIOnTarget()
    {
        // The target must be an ScpSurfaceObject; otherwise the as-cast yields null and this line
        // throws.
        ScpSurfaceObject surfaceObject = targetEntity as ScpSurfaceObject;

        surfaceObject.onEndModification += RefreshUI;
    }

    public override void UnbindRefreshUIOnTarget()
    {
        ScpSurfaceObject surfaceObject = targetEntity as ScpSurfaceObject;

        surfaceObject.onEndModification -= RefreshUI;
    }

    public override void CreateInspectorComponents(VisualElement parentVisualElement)
    {
        ScpSurfaceObject surfaceObject = targetEntity as ScpSurfaceObject;
        // A wrong target type or a missing parent builds nothing.
        if (surfaceObject == null || parentVisualElement == null)
        {
            return;
        }

        List<ScpInspectorComponent> elements = new List<ScpInspectorComponent>();

        elements.Add(new ScpInspectorRow(() => { return "Generation seed"; }, new List<ScpInspectorComponent>()
            {
                new ScpIntField(surfaceObject.SetGenerationSeed, surfaceObject.GetGenerationSeed, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Regenerate"; }, new List<ScpInspectorComponent>()
            {
                new ScpSimpleButton(() => { surfaceObject.SetGenerationSeed(-1); ScpUndoRedoManager.ActionDone(); }, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Texture rotation"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField(surfaceObject.SetTextureRotation, surfaceObject.GetTextureRotation, new List<ScpInspectorComponent>(), "", 2, "°")
            }));

        elements.Add(new ScpInspectorRow(() => { return "Double sided"; }, new List<ScpInspectorComponent>()
            {
                new ScpBoolField(surfaceObject.GetIsDoubleSided, (value) => { surfaceObject.SetIsDoubleSided(value); ScpUndoRedoManager.ActionDone(); }, new List<ScpInspectorComponent>())
            }));

        elements.Add(new ScpInspectorRow(() => { return "Reverse side"; }, new List<ScpInspectorComponent>()
            {
                new ScpSimpleButton(() => { surfaceObject.ReverseSide(); ScpUndoRedoManager.ActionDone(); }, new List<ScpInspectorComponent>())
            }));

        CreateInspectorComponent(parentVisualElement, new ScpInspectorGroup(() => { return "Surface"; }, elements));

        CreateInspectorComponent(parentVisualElement, new ScpInspectorFrame
        (
            () => { return "Filling"; },
            new ScpDropZone(() => surfaceObject.GetSurfaceFillingParam()?.GetPreviewSprite(true, false), (asset) => SetSurfaceFillingParam((asset as ScpFillingParamLibraryAsset).GetFillingParam()), CanDropFillingParam),
            new List<ScpInspectorComponent>()
            {
                new ScpInspectorRow(() => { return "Filling"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpLibElementDropdownField<ScpSurfaceFillingParam, ScpSurfaceFillingParamLib>(surfaceObject.GetSurfaceFillingParam, SetSurfaceFillingParam, new List<ScpInspectorComponent>())
                    })
            }
        ));
    }

    /// <summary>
    /// Filter for the drop zone: only filling parameter library assets are accepted.
    /// </summary>
    private bool CanDropFillingParam(ScpLibraryAsset libraryAsset)
    {
        return libraryAsset is ScpFillingParamLibraryAsset;
    }

    private void SetSurfaceFillingParam(ScpSurfaceFillingParam fillingParam)
    {
        ScpSurfaceObject surfaceObject = targetEntity as ScpSurfaceObject;
        // Choosing the filling already set returns here, so it adds no undo step.
        if (fillingParam == surfaceObject.GetSurfaceFillingParam())
        {
            return;
        }

        surfaceObject.SetSurfaceFillingParam(fillingParam);
        ScpUndoRedoManager.ActionDone();
    }
}
