using System;
using UnityEngine;
[Serializable]
public class LantavoTileMeshKeyInfos : LantavoEntityKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected int generationSeed = -1;

    //-------------- GETTERS/SETTERS --------------
    public int GetGenerationSeed() { return generationSeed; }

    //-------------- STATIC METHODS --------------
    public static LantavoTileMeshKeyInfos Create(int entityID, int generationSeed, int parentEntityID)
    {
        return new LantavoTileMeshKeyInfos(entityID, generationSeed, parentEntityID);
    }

    //-------------- FUNCTIONS --------------
    public LantavoTileMeshKeyInfos(int entityID, int generationSeed, int parentEntityID) : base(entityID, parentEntityID, false)
    {
        this.generationSeed = generationSeed;
    }
}
