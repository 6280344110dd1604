/*
 * Serializable saved state of a multi-surface mesh: the entity ID, the parent ID and the
 * generation seed. CreateEmpty fills all three with -1.
 */
using UnityEngine;

[System.Serializable]
public class ScpMultiSurfaceMeshKeyInfos : ScpEntityKeyInfos
{
    /// <summary>
    /// As on the entity, -1 stands for no seed, and passed to SetGenerationSeed it picks a random
    /// one.
    /// </summary>
    [SerializeField] protected int generationSeed = -1;

    public int GetGenerationSeed()
    {
        return generationSeed;
    }

    public static ScpMultiSurfaceMeshKeyInfos CreateEmpty()
    {
        return Create(-1, -1, -1);
    }

    public static ScpMultiSurfaceMeshKeyInfos Create(int entityID, int parentEntityID, int generationSeed)
    {
        return new ScpMultiSurfaceMeshKeyInfos(entityID, parentEntityID, generationSeed);
    }

    public ScpMultiSurfaceMeshKeyInfos(int entityID, int parentEntityID, int generationSeed): base(entityID, parentEntityID)
    {
        this.generationSeed = generationSeed;
    }
}
