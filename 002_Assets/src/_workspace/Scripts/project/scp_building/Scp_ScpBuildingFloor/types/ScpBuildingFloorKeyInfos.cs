using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// ScpBuildingFloorKeyInfos permet de contenir les informations concernant un étage d'un batiment 
/// personnalisable pour les menus locaux et distants, editables en temps réel lors d'une session distante avec des clients et un editeur distant/local.
/// </summary>
[Serializable]
public class ScpBuildingFloorKeyInfos : ScpEntityKeyInfos
{
    [SerializeField] protected ScpWallKeyInfos[] wallsKeyInfos; // Les informations des murs de l'étage du batiment.
    [SerializeField] protected ScpSurfaceOpeningKeyInfos[] surfaceOpeningsKeyInfos; // Les informations des ouvertures de l'étage du batiment.
    [SerializeField] protected ScpFloorObjectKeyInfos[] floorObjectsKeyInfos; // Les informations des objets au sol de l'étage du batiment.
    [SerializeField] protected ScpStairKeyInfos[] stairsKeyInfos; // Les informations des escaliers de l'étage du batiment.
    [SerializeField] protected ScpRoofKeyInfos[] roofKeyInfos; // Les informations des toits de l'étage du batiment.
    [SerializeField] protected ScpFreeColumnKeyInfos[] _freeColumnKeyInfosArray; // Les informations des colonnes libres de l'étage du batiment.
    /// <summary>
    /// FormerlySerializedAs keeps data that was saved under the old field name loading into this
    /// field.
    /// </summary>
    [SerializeField, FormerlySerializedAs("propsInstanceKeyInfos")] protected ScpPropsInstanceKeyInfos[] _propsInstanceKeyInfos; // Les informations des props de l'étage du batiment.

    [SerializeField] protected float floorHeight; // Hauteur de l'étage du batiment.

    public ScpWallKeyInfos[] GetWallsKeyInfos()
    {
        return wallsKeyInfos;
    }

    public ScpSurfaceOpeningKeyInfos[] GetSurfaceOpeningsKeyInfos()
    {
        return surfaceOpeningsKeyInfos;
    }

    public ScpFloorObjectKeyInfos[] GetFloorObjectsKeyInfos()
    {
        return floorObjectsKeyInfos;
    }

    public ScpStairKeyInfos[] GetStairsKeyInfos()
    {
        return stairsKeyInfos;
    }

    public ScpRoofKeyInfos[] GetRoofKeyInfos()
    {
        return roofKeyInfos;
    }

    public ScpFreeColumnKeyInfos[] GetFreeColumnKeyInfos()
    {
        return _freeColumnKeyInfosArray;
    }

    public ScpPropsInstanceKeyInfos[] GetPropsInstanceKeyInfos()
    {
        return _propsInstanceKeyInfos;
    }

    /// <summary>
    /// Returns the height stored in the key infos. The factory params copy this value into the
    /// floor.
    /// </summary>
    public float GetFloorHeight()
    {
        return floorHeight;
    }

    /// <summary>
    /// Static shortcut with the same argument order as the constructor.
    /// </summary>
    public static ScpBuildingFloorKeyInfos Create(int entityID, ScpWallKeyInfos[] wallsKeyInfos, ScpSurfaceOpeningKeyInfos[] surfaceOpeningsKeyInfos, ScpFloorObjectKeyInfos[] floorObjectsKeyInfos, ScpStairKeyInfos[] stairKeyInfosArray, ScpRoofKeyInfos[] roofKeyInfosArray, ScpFreeColumnKeyInfos[] freeColumnKeyInfosArray, ScpPropsInstanceKeyInfos[] propsInstanceKeyInfos, float floorHeight, int parentEntityID)
    {
        return new ScpBuildingFloorKeyInfos(entityID, wallsKeyInfos, surfaceOpeningsKeyInfos, floorObjectsKeyInfos, stairKeyInfosArray, roofKeyInfosArray, freeColumnKeyInfosArray, propsInstanceKeyInfos, floorHeight, parentEntityID);
    }

    /// <summary>
    /// Constructeur de base de ScpBuildingFloorKeyInfos contenant la définition des informations d'un élément d'étage du batiment.
    /// </summary>
    /// <param name="entityID">Id unique de l'étage.</param>
    /// <param name="wallsKeyInfos">Les informations des murs de l'étage du batiment.</param>
    /// <param name="surfaceOpeningsKeyInfos">Les informations des ouverture de l'étage du batiment.</param>
    /// <param name="floorObjectsKeyInfos">Les informations des objets au sol de l'étage du batiment.</param>
    /// <param name="stairsKeyInfos">Les informations des escaliers de l'étage du batiment.</param>
    /// <param name="floorHeight">Hauteur de l'étage du batiment.</param>
    /// <param name="parentEntityID">Id du parent de l'étage.</param>
    public ScpBuildingFloorKeyInfos(int entityID, ScpWallKeyInfos[] wallsKeyInfos, ScpSurfaceOpeningKeyInfos[] surfaceOpeningsKeyInfos, ScpFloorObjectKeyInfos[] floorObjectsKeyInfos, ScpStairKeyInfos[] stairsKeyInfos, ScpRoofKeyInfos[] roofKeyInfosArray, ScpFreeColumnKeyInfos[] freeColumnKeyInfosArray, ScpPropsInstanceKeyInfos[] propsInstanceKeyInfos, float floorHeight, int parentEntityID) 
        : base(entityID, parentEntityID, false)
    {
        this.wallsKeyInfos = wallsKeyInfos;
        this.surfaceOpeningsKeyInfos = surfaceOpeningsKeyInfos;
        this.floorObjectsKeyInfos = floorObjectsKeyInfos;
        this.stairsKeyInfos = stairsKeyInfos;
        this.roofKeyInfos = roofKeyInfosArray;
        this._freeColumnKeyInfosArray = freeColumnKeyInfosArray;
        this._propsInstanceKeyInfos = propsInstanceKeyInfos;

        this.floorHeight = floorHeight;
    }

    /// <summary>
    /// Collects IDs from the children first, in the same category order as the factory params, then
    /// adds this floor's own IDs through the base. Duplicates are not removed. Every child array
    /// must be non-null.
    /// </summary>
    public override List<int> GetAllEntityIDs()
    {
        List<int> entityIDs = new List<int>();

        foreach(ScpWallKeyInfos wallKeyInfos in wallsKeyInfos)
        {
            entityIDs.AddRange(wallKeyInfos.GetAllEntityIDs());
        }

        foreach (var surfaceOpeningKeyInfos in surfaceOpeningsKeyInfos)
        {
            entityIDs.AddRange(surfaceOpeningKeyInfos.GetAllEntityIDs());
        }

        foreach(ScpFloorObjectKeyInfos floorObjectKeyInfos in floorObjectsKeyInfos)
        {
            entityIDs.AddRange(floorObjectKeyInfos.GetAllEntityIDs());
        }

        foreach(ScpStairKeyInfos stairKeyInfos in stairsKeyInfos)
        {
            entityIDs.AddRange(stairKeyInfos.GetAllEntityIDs());
        }

        foreach (ScpRoofKeyInfos roofKeyInfos in roofKeyInfos)
        {
            entityIDs.AddRange(roofKeyInfos.GetAllEntityIDs());
        }

        foreach (ScpFreeColumnKeyInfos freeColumnKeyInfos in _freeColumnKeyInfosArray)
        {
            entityIDs.AddRange(freeColumnKeyInfos.GetAllEntityIDs());
        }

        foreach (ScpPropsInstanceKeyInfos propsInstanceKeyInfos in _propsInstanceKeyInfos)
        {
            entityIDs.AddRange(propsInstanceKeyInfos.GetAllEntityIDs());
        }

        entityIDs.AddRange(base.GetAllEntityIDs());

        return entityIDs;
    }

    /// <summary>
    /// Redirects every child's IDs before the floor's own IDs are redirected by the base call.
    /// </summary>
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        foreach (ScpWallKeyInfos wallKeyInfos in wallsKeyInfos)
        {
            wallKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        }

        foreach (var surfaceOpeningKeyInfos in surfaceOpeningsKeyInfos)
        {
            surfaceOpeningKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        }

        foreach (ScpFloorObjectKeyInfos floorObjectKeyInfos in floorObjectsKeyInfos)
        {
            floorObjectKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        }

        foreach (ScpStairKeyInfos stairKeyInfos in stairsKeyInfos)
        {
            stairKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        }

        foreach (ScpRoofKeyInfos roofKeyInfos in roofKeyInfos)
        {
            roofKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        }

        foreach (ScpFreeColumnKeyInfos freeColumnKeyInfos in _freeColumnKeyInfosArray)
        {
            freeColumnKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        }

        foreach (ScpPropsInstanceKeyInfos propsInstanceKeyInfos in _propsInstanceKeyInfos)
        {
            propsInstanceKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        }

        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }

    /// <summary>
    /// Two steps: reuse a matching floor if one is found, otherwise create a bare floor with only
    /// its ID and height.
    /// </summary>
    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        ScpBuildingFloor buildingFloorInstance = FindExistingEntity(existingEntity as ScpBuildingFloor);

        if (buildingFloorInstance == null)
        {
            buildingFloorInstance = new ScpBuildingFloorFactory(new ScpBuildingFloorFactoryParams()
            {
                entityID = entityID,
                floorHeight = floorHeight,
            }).CreateEntity();
        }

        // The second pass builds the full params against the instance from the first step, so
        // children are created or matched by index on that floor.
        return new ScpBuildingFloorFactory(new ScpBuildingFloorFactoryParams(this, buildingFloorInstance)).CreateEntity();
    }
}
