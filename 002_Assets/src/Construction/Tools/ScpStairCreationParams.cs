/*
 * Value bundle describing a stair to generate: which preset, along which main segment, its width,
 * a step-height override, a generation seed and how it aligns to that segment.
 */
using Habrador_Computational_Geometry;
using Unity.Mathematics;
using UnityEngine;

public struct ScpStairCreationParams
{
    public ScpStairPreset stairPreset;
    public Scp3DSegment mainSegment;
    public float width;
    public float overridenStepHeight;
    public int generationSeed;
    public EStairSegmentAlignmentMode alignmentMode;

    /// <summary>
    /// Copies each argument into the matching field unchanged.
    /// </summary>
    public ScpStairCreationParams(
        ScpStairPreset stairPreset,
        Scp3DSegment mainSegment,
        float width,
        float overridenStepHeight,
        int generationSeed,
        EStairSegmentAlignmentMode alignmentMode
    )
    {
        this.stairPreset = stairPreset;
        this.mainSegment = mainSegment;
        this.width = width;
        this.overridenStepHeight = overridenStepHeight;
        this.generationSeed = generationSeed;
        this.alignmentMode = alignmentMode;
    }
}
