/*
 * Abstract base for opening inspectors: each subclass supplies the group title and the preview
 * type used for composite design previews. The base builds a group of height, base height and
 * width fields bounded by constants on ScpSurfaceOpening. It then adds two frames, frame design
 * and inside design, each with a drop zone, a composite design ID field, a seed field and a
 * regenerate button. Bind and Unbind pair RefreshUI with five events on the opening. Typed IDs are
 * looked up in the composite design library from ScpLibManager; an unknown ID logs a warning and
 * leaves the opening unchanged.
 */
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine.UIElements;

/// <summary>
/// Inspector of a surface opening (door or window): its size in the wall and its frame and inside composite designs.
/// </summary>
public abstract class ScpSurfaceOpeningInspectorDescriptor : ScpInspectorDescriptor
{
    public ScpSurfaceOpeningInspectorDescriptor(ScpSurfaceOpening opening) : base(opening)
    {
    }

    /// <summary>
    /// The group header asks for this title through a delegate rather than a fixed string.
    /// </summary>
    protected abstract string GetOpeningTitle();

    /// <summary>
    /// Both drop zones pass this value to GetPreviewSprite, so frame and inside previews use the
    /// same preview type.
    /// </summary>
    protected abstract ECompositeDesignPreviewType GetPreviewType();

    public override void BindRefreshUIOnTarget()
    {
        ScpSurfaceOpening opening = targetEntity as ScpSurfaceOpening;

        // The target must be an ScpSurfaceOpening; otherwise the as-cast yields null and this line
        // throws.
        opening.onOpeningHeightChanged += RefreshUI;
        opening.onBaseHeightOffsetChanged += RefreshUI;
        opening.onOpeningWidthChanged += RefreshUI;
        opening.onGenerationSeedChanged += RefreshUI;
        opening.onEndModification += RefreshUI;
    }

    public override void UnbindRefreshUIOnTarget()
    {
        ScpSurfaceOpening opening = targetEntity as ScpSurfaceOpening;

        opening.onOpeningHeightChanged -= RefreshUI;
        opening.onBaseHeightOffsetChanged -= RefreshUI;
        opening.onOpeningWidthChanged -= RefreshUI;
        opening.onGenerationSeedChanged -= RefreshUI;
        opening.onEndModification -= RefreshUI;
    }

    public override void CreateInspectorComponents(VisualElement parentVisualElement)
    {
        ScpSurfaceOpening opening = targetEntity as ScpSurfaceOpening;
        // A wrong target type or a missing parent builds nothing.
        if (opening == null || parentVisualElement == null)
        {
            return;
        }

        List<ScpInspectorComponent> elements = new List<ScpInspectorComponent>();

        elements.Add(new ScpInspectorRow(() => { return "Height"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => opening.SetOpeningHeight(value, true), opening.GetOpeningHeight, new List<ScpInspectorComponent>(), "", 2, "",
                    new ScpFloatField.FloatRange(ScpSurfaceOpening.MIN_OPENING_HEIGHT, ScpSurfaceOpening.MAX_OPENING_HEIGHT))
            }));

        elements.Add(new ScpInspectorRow(() => { return "Base height"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => opening.SetBaseHeightOffset(value, true), opening.GetBaseHeightOffset, new List<ScpInspectorComponent>(), "", 2, "",
                    new ScpFloatField.FloatRange(ScpSurfaceOpening.MIN_BASE_HEIGHT_OFFSET, ScpSurfaceOpening.MAX_BASE_HEIGHT_OFFSET))
            }));

        elements.Add(new ScpInspectorRow(() => { return "Width"; }, new List<ScpInspectorComponent>()
            {
                new ScpFloatField((value) => opening.SetOpeningWidth(value, false, true), opening.GetOpeningWidth, new List<ScpInspectorComponent>(), "", 2, "",
                    new ScpFloatField.FloatRange(ScpSurfaceOpening.MIN_OPENING_WIDTH, ScpSurfaceOpening.MAX_OPENING_WIDTH))
            }));

        // GetOpeningTitle is passed as a method group, so the title comes from the subclass each
        // time the header is drawn.
        CreateInspectorComponent(parentVisualElement, new ScpInspectorGroup(GetOpeningTitle, elements));

        // Frame design
        CreateInspectorComponent(parentVisualElement, new ScpInspectorFrame
        (
            () => { return "Frame design"; },
            new ScpDropZone(() => opening.GetFrameCompositeDesign()?.GetPreviewSprite(GetPreviewType()), (asset) => asset.TryDroppingAssetOnEntity(opening), CanDropCompositeDesign),
            new List<ScpInspectorComponent>()
            {
                new ScpInspectorRow(() => { return "Composite design ID"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpIntField(SetFrameCompositeDesignID, opening.GetFrameCompositeDesignID, new List<ScpInspectorComponent>())
                    }),
                new ScpInspectorRow(() => { return "Generation seed"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpIntField(opening.SetFrameGenerationSeed, opening.GetFrameGenerationSeed, new List<ScpInspectorComponent>())
                    }),
                new ScpInspectorRow(() => { return "Regenerate"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpSimpleButton(() => { opening.SetFrameGenerationSeed(-1); ScpUndoRedoManager.ActionDone(); }, new List<ScpInspectorComponent>())
                    })
            }
        ));

        // Inside design
        CreateInspectorComponent(parentVisualElement, new ScpInspectorFrame
        (
            () => { return "Inside design"; },
            new ScpDropZone(() => opening.GetInsideCompositeDesign()?.GetPreviewSprite(GetPreviewType()), (asset) => SetInsideCompositeDesign((asset as ScpCompositeDesignLibraryAsset).GetCompositeDesign()), CanDropCompositeDesign),
            new List<ScpInspectorComponent>()
            {
                new ScpInspectorRow(() => { return "Composite design ID"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpIntField(SetInsideCompositeDesignID, opening.GetInsideCompositeDesignID, new List<ScpInspectorComponent>())
                    }),
                new ScpInspectorRow(() => { return "Generation seed"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpIntField(opening.SetInsideGenerationSeed, opening.GetInsideGenerationSeed, new List<ScpInspectorComponent>())
                    }),
                new ScpInspectorRow(() => { return "Regenerate"; }, new List<ScpInspectorComponent>()
                    {
                        new ScpSimpleButton(() => { opening.SetInsideGenerationSeed(-1); ScpUndoRedoManager.ActionDone(); }, new List<ScpInspectorComponent>())
                    })
            }
        ));
    }

    /// <summary>
    /// Filter for both drop zones: only composite design library assets are accepted.
    /// </summary>
    private bool CanDropCompositeDesign(ScpLibraryAsset libraryAsset)
    {
        return libraryAsset is ScpCompositeDesignLibraryAsset;
    }

    private void SetFrameCompositeDesignID(int compositeDesignID)
    {
        // Resolves the typed number to a design; when no design has that ID, a warning is logged
        // and the frame design stays as it was.
        ScpCompositeDesignKeyInfos compositeDesign = ScpLibManager.GetCompositeDesignLib().GetCompositeDesignByID(compositeDesignID);
        if (compositeDesign == null)
        {
            Log.Warning("No composite design with the ID " + compositeDesignID);
            return;
        }

        (targetEntity as ScpSurfaceOpening).SetFrameCompositeDesign(compositeDesign);
    }

    private void SetInsideCompositeDesignID(int compositeDesignID)
    {
        // Same lookup as for the frame, applied to the inside design.
        ScpCompositeDesignKeyInfos compositeDesign = ScpLibManager.GetCompositeDesignLib().GetCompositeDesignByID(compositeDesignID);
        if (compositeDesign == null)
        {
            Log.Warning("No composite design with the ID " + compositeDesignID);
            return;
        }

        (targetEntity as ScpSurfaceOpening).SetInsideCompositeDesign(compositeDesign);
    }

    private void SetInsideCompositeDesign(ScpCompositeDesignKeyInfos compositeDesign)
    {
        (targetEntity as ScpSurfaceOpening).SetInsideCompositeDesign(compositeDesign);
        // Drops on the inside slot record an undo step here, with no check against the current
        // design.
        ScpUndoRedoManager.ActionDone();
    }
}
