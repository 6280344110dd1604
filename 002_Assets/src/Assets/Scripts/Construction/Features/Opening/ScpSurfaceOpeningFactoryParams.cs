/*
 * Serializable parameters for building a surface opening in a wall: base segment, height, base
 * height offset, inside and frame composite designs, and two generation seeds. The properties can
 * be written publicly but read only privately, so consumers go through the Get methods, which
 * unwrap the optional segment and design wrappers. One constructor serves new openings and turns
 * on entity registration. The other rebuilds parameters from key infos and pairs them with an
 * existing opening's segment when one is given.
 */
using UnityEngine;
using System;

[System.Serializable]
public class ScpSurfaceOpeningFactoryParams<TOpeningType, TKeyInfosType> : ScpMBEntityFactoryParams<TOpeningType, TKeyInfosType> where TOpeningType : ScpSurfaceOpening where TKeyInfosType : ScpSurfaceOpeningKeyInfos
{
    public ScpOptional3DSegment baseSegment { private get; set; } = new ScpOptional3DSegment();
    public float openingHeight { private get; set; }
    public float baseHeightOffset { private get; set; }

    public ScpOptionalCompositeDesignKeyInfos insideCompositeDesignKeyInfos { private get; set; } = new ScpOptionalCompositeDesignKeyInfos();
    public ScpOptionalCompositeDesignKeyInfos frameCompositeDesignKeyInfos { private get; set; } = new ScpOptionalCompositeDesignKeyInfos();

    /// <summary>
    /// Both seeds start at -1, and neither constructor changes them.
    /// </summary>
    public int insideGenerationSeed { private get; set; } = -1;
    public int frameGenerationSeed { private get; set; } = -1;

    public ScpWall GetParentWall()
    {
        // Returns null when the parent entity is not a ScpWall, because of the as-cast.
        return GetParentEntity() as ScpWall;
    }

    public Scp3DSegment GetBaseSegment()
    {
        return baseSegment.segment;
    }

    public float GetOpeningHeight()
    {
        return openingHeight;
    }

    public float GetBaseHeightOffset()
    {
        return baseHeightOffset;
    }

    public ScpCompositeDesignKeyInfos GetInsideCompositeDesignKeyInfos()
    {
        return insideCompositeDesignKeyInfos.GetCompositeDesignKeyInfos();
    }

    public ScpCompositeDesignKeyInfos GetFrameCompositeDesignKeyInfos()
    {
        return frameCompositeDesignKeyInfos.GetCompositeDesignKeyInfos();
    }

    public int GetInsideGenerationSeed()
    {
        return insideGenerationSeed;
    }

    public int GetFrameGenerationSeed()
    {
        return frameGenerationSeed;
    }

    public ScpSurfaceOpeningFactoryParams()
    {
        // Only this constructor sets shouldRegisterEntity; the key-infos one leaves it to the base
        // constructor.
        shouldRegisterEntity = true;
        shouldCreateEntityLinkPorts = true;
        allowToolOwnerOverride = true;
    }

    public ScpSurfaceOpeningFactoryParams(TKeyInfosType keyInfos, TOpeningType existingOpening) : base(keyInfos, existingOpening)
    {
        shouldCreateEntityLinkPorts = true;
        allowToolOwnerOverride = true;

        // The existing opening may be null; the optional segment is then built from the key infos
        // alone.
        Scp3DSegment segment = (existingOpening != null ? existingOpening.GetOpeningBaseSegment() : null);

        baseSegment = new ScpOptional3DSegment(keyInfos.GetSegmentKeyInfos(), segment);
        openingHeight = keyInfos.GetHeight();
        baseHeightOffset = keyInfos.GetBaseHeightOffset();

        // Only the design IDs are taken from the key infos, each wrapped in an optional holder.
        frameCompositeDesignKeyInfos = new ScpOptionalCompositeDesignKeyInfos(keyInfos.GetFrameCompositeDesignID());
        insideCompositeDesignKeyInfos = new ScpOptionalCompositeDesignKeyInfos(keyInfos.GetInsideCompositeDesignID());
    }

    public override void AssertCompareToEntity(TOpeningType entity)
    {
        base.AssertCompareToEntity(entity);

        GetFrameCompositeDesignKeyInfos()?.GetCompositeDesignID();
        GetInsideCompositeDesignKeyInfos()?.GetCompositeDesignID();
    }
}
