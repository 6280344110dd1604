/*
 * Builds or edits a surface opening from a params object: the validation override decides whether
 * the params are usable, and the setup override copies the wall, placement, size, designs and
 * seeds onto the created entity. A missing parent wall is accepted only for a creation preview.
 * Cleaning an edited entity does only what the base cleanup does.
 */
using System;


using UnityEngine;



//========================================================================= 
// OVERVIEW: Scp surface opening factory (Can be used for creating or editing openings).
//========================================================================= 
public class ScpSurfaceOpeningFactory<TOpeningType, TFactoryParamsType, TKeyInfosType> : ScpMBEntityFactory<TOpeningType, TFactoryParamsType, TKeyInfosType>
    where TOpeningType : ScpSurfaceOpening
    where TFactoryParamsType : ScpSurfaceOpeningFactoryParams<TOpeningType, TKeyInfosType>
    where TKeyInfosType : ScpSurfaceOpeningKeyInfos
{

    // -------------------------- PROTECTED METHODS -------------------------
    // Constructor
    public ScpSurfaceOpeningFactory(TFactoryParamsType factoryParams) : base(factoryParams) {}

    // Check if factory params are valid
    protected override bool AreFactoryParamsValid()
    {
        // A base validation failure returns false before the parent wall is checked.
        if (!base.AreFactoryParamsValid())
        {
            return false;
        }

        // Without a parent wall, a non-preview request throws instead of returning false.
        if (factoryParams.GetParentWall() == null && !factoryParams.GetIsCreationPreview())
        {
            throw new ArgumentException("There must be a parent wall for the opening to be created");
        }
        return true;
    }

    // Setup created entity general properties
    protected override void SetupEntityProperties()
    {
        // Base properties are set first, then the opening-specific values from the params.
        base.SetupEntityProperties();

        createdEntity.SetParentWall(factoryParams.GetParentWall());
        createdEntity.SetOpeningBaseSegment(factoryParams.GetBaseSegment());
        createdEntity.SetOpeningHeight(factoryParams.GetOpeningHeight(), false, true);
        createdEntity.SetBaseHeightOffset(factoryParams.GetBaseHeightOffset(), false, true);

        // The inside and frame designs each get their own key infos and, below, their own
        // generation seed.
        createdEntity.SetInsideCompositeDesign(factoryParams.GetInsideCompositeDesignKeyInfos());
        createdEntity.SetFrameCompositeDesign(factoryParams.GetFrameCompositeDesignKeyInfos());

        createdEntity.SetInsideGenerationSeed(factoryParams.GetInsideGenerationSeed());
        createdEntity.SetFrameGenerationSeed(factoryParams.GetFrameGenerationSeed());
    }

    // Clean existing entity data (If it's edit mode)
    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }
}
