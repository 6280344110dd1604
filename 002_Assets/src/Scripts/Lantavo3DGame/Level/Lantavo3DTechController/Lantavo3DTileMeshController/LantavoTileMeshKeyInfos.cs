/*
 * Holds a tile mesh as a serializable snapshot with only a generation seed besides the base entity
 * and parent IDs. The seed starts at -1 unless the constructor sets it, and the base's third
 * argument is false.
 */
using System;
using UnityEngine;
[Serializable]
public class ScpTileMeshKeyInfos : ScpEntityKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected int generationSeed = -1;

    //-------------- GETTERS/SETTERS --------------
    public int GetGenerationSeed() { return generationSeed; }

    //-------------- STATIC METHODS --------------
    public static ScpTileMeshKeyInfos Create(int entityID, int generationSeed, int parentEntityID)
    {
        return new ScpTileMeshKeyInfos(entityID, generationSeed, parentEntityID);
    }

    //-------------- FUNCTIONS --------------
    public ScpTileMeshKeyInfos(int entityID, int generationSeed, int parentEntityID) : base(entityID, parentEntityID, false)
    {
        this.generationSeed = generationSeed;
    }
}
