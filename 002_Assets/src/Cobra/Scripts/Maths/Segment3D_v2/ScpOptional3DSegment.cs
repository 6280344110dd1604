/*
 * Holds a Scp3DSegment that is either passed in or built by Scp3DSegmentFactory from factory
 * params. Each constructor fills the params a different way: defaults, key infos with an existing
 * segment, two optional world points, or two positions. The segment is assigned once in each
 * constructor.
 */
using Habrador_Computational_Geometry;
using UnityEngine;

public class ScpOptional3DSegment
{
    public Scp3DSegment segment;

    // CONSTRUCTORS
    public ScpOptional3DSegment()
    {
        Scp3DSegmentFactoryParams factoryParams = new Scp3DSegmentFactoryParams();
        Scp3DSegmentFactory segmentFactory = new Scp3DSegmentFactory(factoryParams);
        this.segment = segmentFactory.CreateEntity();
    }
    public ScpOptional3DSegment(Scp3DSegment segment)
    {
        this.segment = segment;
    }
    public ScpOptional3DSegment(Scp3DSegmentKeyInfos segmentKeyInfos, Scp3DSegment existingSegment)
    {
        // Null key infos leave the existing segment as is, which may itself be null, and no
        // factory runs.
        if (segmentKeyInfos.GetIsKeyInfoNull())
        {
            this.segment = existingSegment;
            return;
        }

        // Otherwise the factory receives both the key infos and the existing segment.
        Scp3DSegmentFactoryParams factoryParams = new Scp3DSegmentFactoryParams(segmentKeyInfos, existingSegment);

        Scp3DSegmentFactory segmentFactory = new Scp3DSegmentFactory(factoryParams);
        this.segment = segmentFactory.CreateEntity();
    }
    public ScpOptional3DSegment(ScpOptionalWorldPoint fromWorldPoint, ScpOptionalWorldPoint toWorldPoint, bool hasControlOverPoints = true)
    {
        Scp3DSegmentFactoryParams factoryParams = new Scp3DSegmentFactoryParams() { pointA = fromWorldPoint, pointB = toWorldPoint, hasControlOverPoints = hasControlOverPoints };
        Scp3DSegmentFactory segmentFactory = new Scp3DSegmentFactory(factoryParams);
        this.segment = segmentFactory.CreateEntity();
    }
    public ScpOptional3DSegment(ScpPosition fromPosition, ScpPosition toPosition, bool hasControlOverPoints = true)
    {
        // Each position is wrapped in ScpOptionalWorldPoint, which builds a world point through
        // its own factory before the segment is made.
        Scp3DSegmentFactoryParams factoryParams = new Scp3DSegmentFactoryParams() { pointA = new ScpOptionalWorldPoint(fromPosition), pointB = new ScpOptionalWorldPoint(toPosition), hasControlOverPoints = hasControlOverPoints };
        Scp3DSegmentFactory segmentFactory = new Scp3DSegmentFactory(factoryParams);
        this.segment = segmentFactory.CreateEntity();
    }
}
