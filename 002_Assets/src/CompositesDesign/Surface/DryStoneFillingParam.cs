/*
 * Serializable dry-stone surface filling parameters. It adds two integer settings,
 * linePrefillSeparation and maxDownOffset, to the tile filling parameters it inherits, and it
 * reports DRY_STONE as its filling type. The full constructor passes every other tile setting
 * unchanged to the base constructor.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class DryStoneFillingParam : ScpTileSurfaceFillingParam
{
    [SerializeField] int linePrefillSeparation = 8;
    [SerializeField] int maxDownOffset = 2;

    public int GetLinePrefillSeparation() { return linePrefillSeparation; }
    public void SetLinePrefillSeparation(int newLinePrefillSeparation) { linePrefillSeparation = newLinePrefillSeparation; }

    public int GetMaxDownOffset() { return maxDownOffset; }
    public void SetMaxDownOffset(int newMaxDownOffset) { maxDownOffset = newMaxDownOffset; }

    public override ESurfaceFillingType GetSurfaceFillingType() { return ESurfaceFillingType.DRY_STONE; }

    /// <summary>
    /// Keeps the field initializer values, 8 and 2, for both settings.
    /// </summary>
    public DryStoneFillingParam() : base() { }
    public DryStoneFillingParam(int linePrefillSeparation, int maxDownOffset,
        string name, Vector2 tileBaseSize, float tileMaxSizeFactor,
        float tileMinSizeFactor, List<SurfaceFillingBrick> possibleBricks, int jointFillingParamID) : base(name, tileBaseSize, tileMaxSizeFactor,
        tileMinSizeFactor, possibleBricks, jointFillingParamID)
    {
        this.linePrefillSeparation = linePrefillSeparation;
        this.maxDownOffset = maxDownOffset;
    }
}
