/*
 * Input bundle for roof generation: the bottom border segments, the top segments, a roof preset
 * and offsets for the bottom segments. The generation ID is passed to the base mesh params.
 */
using Habrador_Computational_Geometry;
using System.Collections.Generic;
using UnityEngine;

public class ScpRoofCreationParams : ScpMultiSurfaceMeshParams
{
    public ScpRoofPreset roofPreset;

    public List<Scp3DSegment> bottomBorderSegments = new List<Scp3DSegment>();
    public List<Scp3DSegment> roofTopSegments = new List<Scp3DSegment>();

    public List<float> roofBottomSegementExceedingOffsets = new List<float>();

    /// <summary>
    /// The given lists replace the empty defaults by reference; null arguments leave the fields
    /// null.
    /// </summary>
    public ScpRoofCreationParams(int generationID, List<Scp3DSegment> bottomBorderSegments, List<Scp3DSegment> roofTopSegments, ScpRoofPreset roofPreset, List<float> roofBottomSegementExceedingOffsets) : base(generationID)
    {
        this.bottomBorderSegments = bottomBorderSegments;
        this.roofTopSegments = roofTopSegments;
        this.roofPreset = roofPreset;
        this.roofBottomSegementExceedingOffsets = roofBottomSegementExceedingOffsets;
    }
}
