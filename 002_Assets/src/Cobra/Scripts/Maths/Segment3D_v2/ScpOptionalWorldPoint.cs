/*
 * Holds an ScpWorldPoint that is either passed in or built by ScpWorldPointFactory from factory
 * params, mirroring ScpOptional3DSegment. Constructors cover defaults, a position, an existing
 * point, and key infos with an existing point.
 */
using Habrador_Computational_Geometry;
using UnityEngine;

public class ScpOptionalWorldPoint
{
    public ScpWorldPoint worldPoint;

    // CONSTRUCTORS
    public ScpOptionalWorldPoint()
    {
        ScpWorldPointFactoryParams factoryParams = new ScpWorldPointFactoryParams();
        ScpWorldPointFactory worldPointFactory = new ScpWorldPointFactory(factoryParams);
        this.worldPoint = worldPointFactory.CreateEntity();
    }
    public ScpOptionalWorldPoint(ScpPosition position)
    {
        ScpWorldPointFactoryParams factoryParams = new ScpWorldPointFactoryParams() { position = position };
        ScpWorldPointFactory worldPointFactory = new ScpWorldPointFactory(factoryParams);
        this.worldPoint = worldPointFactory.CreateEntity();
    }
    public ScpOptionalWorldPoint(ScpWorldPoint worldPoint)
    {
        this.worldPoint = worldPoint;
    }
    public ScpOptionalWorldPoint(ScpWorldPointKeyInfos worldPointKeyInfos, ScpWorldPoint existingWorldPoint, bool shouldCreateIfExisting = true)
    {
        // When an existing point is given and shouldCreateIfExisting is false, it is kept without
        // reading the key infos; this check runs before the null-key check. The default of true
        // means an existing point does not stop creation.
        if(existingWorldPoint != null && !shouldCreateIfExisting)
        {
            this.worldPoint = existingWorldPoint;
            return;
        }

        // Null key infos keep the existing point, which may be null.
        if (worldPointKeyInfos.GetIsKeyInfoNull())
        {
            this.worldPoint = existingWorldPoint;
            return;
        }

        // Otherwise the factory receives both the key infos and the existing point.
        ScpWorldPointFactoryParams factoryParams = new ScpWorldPointFactoryParams(worldPointKeyInfos, existingWorldPoint);

        ScpWorldPointFactory worldPointFactory = new ScpWorldPointFactory(factoryParams);
        this.worldPoint = worldPointFactory.CreateEntity();
    }
}
