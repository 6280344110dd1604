// Stand-in for AggroBird's packages (AggroBird.StraightSkeleton, AggroBird.UnityExtend), outside code not available here.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace AggroBird.StraightSkeleton
{
    // Generate fills the output with one polygon per roof face: x, y are the outline plane, z the height.
    public class StraightSkeletonGenerator
    {
        public void Generate(ReadOnlySpan<float2> outline, StraightSkeletonOutput output)
        {
            // TODO: the straight skeleton algorithm is written by issue 8.
            throw new NotImplementedException("straight skeleton: issue 8");
        }
    }

    public class StraightSkeletonOutput
    {
        private readonly List<float3[]> polygons = new List<float3[]>();

        public int TotalPolygonCount => polygons.Count;

        public ReadOnlySpan<float3> this[int index] => polygons[index];
    }
}

// Imported by IScpEntity.cs but nothing of it is used; the internal marker class lets `using` find the namespace.
namespace AggroBird.UnityExtend
{
    internal static class ImportedOnly
    {
    }
}
