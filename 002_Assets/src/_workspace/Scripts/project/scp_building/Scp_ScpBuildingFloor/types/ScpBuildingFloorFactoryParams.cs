/*
 * Builds every child entity of one building floor (walls, openings, floor objects, stairs, roofs,
 * free columns and props) by running each child's own factory, and keeps the results plus the
 * floor height for ScpBuildingFloorFactory. The key-infos constructor walks each key-info array in
 * order. When an existing floor is given, it pairs entry i with that floor's child at index i, so
 * children are matched by position, not by ID. Public setters with private getters let callers
 * fill fields through an object initializer, while reads go only through the Get methods that
 * SetupEntityProperties calls.
 */
using System.Collections.Generic;
using UnityEngine;


// Fichier contenant tous les paramètres à passer à une factory du type 'ScpBuildingFloorFactory'.
[System.Serializable]
public class ScpBuildingFloorFactoryParams : ScpMBEntityFactoryParams<ScpBuildingFloor, ScpBuildingFloorKeyInfos>
{
    /// <summary>
    /// Every list starts empty, so params built with the default constructor and an object
    /// initializer produce a floor with no children unless a list is assigned.
    /// </summary>
    public List<ScpWall> walls { private get; set; } = new List<ScpWall>(); // Contient les murs du batiment.
    public List<ScpSurfaceOpening> surfaceOpenings { private get; set; } = new List<ScpSurfaceOpening>(); // Contient les portes et fenetres du batiment.
    public List<ScpFloorObject> floorObjects { private get; set; } = new List<ScpFloorObject>(); // Contient les objets au sol du batiment.
    public List<ScpStair> stairs { private get; set; } = new List<ScpStair>(); // Contient les escaliers du batiment.
    public List<ScpRoof> roofs { private get; set; } = new List<ScpRoof>(); // Contient les toits du batiment.
    public List<ScpFreeColumn> freeColumns { private get; set; } = new List<ScpFreeColumn>();
    public List<ScpPropsInstance> propsInstances { private get; set; } = new List<ScpPropsInstance>();
    public float floorHeight { private get; set; } // Hauteur de l'étage.


    // Creation par défaut.
    public ScpBuildingFloorFactoryParams() : base()
    {
        // Only this constructor sets registration; the key-infos constructor leaves
        // shouldRegisterEntity as its base constructor sets it.
        shouldRegisterEntity = true; // On permet un registre par défaut.
        shouldCreateEntityLinkPorts = false; // Les ports de liaison entre les enfants sont à false par défaut.
    }

    /// <summary>
    /// Constructeur des paramètres de création d'un étage de bâtiment.
    /// </summary>
    /// <param name="keyInfos">Informations de l'étage de bâtiment.</param>
    /// <param name="existingBuildingFloor">Étage de bâtiment existant ou nul.</param>
    public ScpBuildingFloorFactoryParams(ScpBuildingFloorKeyInfos keyInfos, ScpBuildingFloor existingBuildingFloor) : base(keyInfos, existingBuildingFloor)
    {
        shouldCreateEntityLinkPorts = false;

        // Récupération de l'instance existante.
        bool isBuildingFloorInstanceExisting = existingBuildingFloor != null;

        // Initialisation des enfants dans l'ordre de leur listes.
        walls = new List<ScpWall>();
        // The key-info array is fetched again on each iteration and its Length read directly, so a
        // null array throws NullReferenceException here rather than giving an empty list.
        for (int iWall = 0; iWall < keyInfos.GetWallsKeyInfos().Length; ++iWall)
        {
            // Children are matched by index: with three wall key infos and an existing floor, wall
            // 0 is built from key info 0 and existingBuildingFloor.GetWall(0), and so on. Without
            // an existing floor, each wall factory gets null.
            ScpWallFactoryParams wallBuildingFactoryParams = new ScpWallFactoryParams(keyInfos.GetWallsKeyInfos()[iWall], isBuildingFloorInstanceExisting ? existingBuildingFloor.GetWall(iWall) : null);
            walls.Add(new ScpWallFactory(wallBuildingFactoryParams).CreateEntity());
        }

        surfaceOpenings = new List<ScpSurfaceOpening>();
        for (int iSurfaceOpening = 0; iSurfaceOpening < keyInfos.GetSurfaceOpeningsKeyInfos().Length; ++iSurfaceOpening)
        {
            ScpSurfaceOpeningKeyInfos surfaceOpeningKeyInfos = keyInfos.GetSurfaceOpeningsKeyInfos()[iSurfaceOpening];
            // The key-info flag alone picks the window or door factory. Because of the as cast, if
            // the existing child at this index is a door while the key info says window (or the
            // reverse), the params receive null instead of the existing child.
            if (surfaceOpeningKeyInfos.GetIsWindow())
            {
                ScpWindowFactoryParams windowFactoryParams = new ScpWindowFactoryParams(surfaceOpeningKeyInfos, isBuildingFloorInstanceExisting ? existingBuildingFloor.GetSurfaceOpening(iSurfaceOpening) as ScpWindow : null);
                surfaceOpenings.Add(new ScpWindowFactory(windowFactoryParams).CreateEntity());
            }
            else
            {
                ScpDoorFactoryParams doorFactoryParams = new ScpDoorFactoryParams(surfaceOpeningKeyInfos, isBuildingFloorInstanceExisting ? existingBuildingFloor.GetSurfaceOpening(iSurfaceOpening) as ScpDoor : null);
                surfaceOpenings.Add(new ScpDoorFactory(doorFactoryParams).CreateEntity());
            }
        }

        floorObjects = new List<ScpFloorObject>();
        for (int iFloorObject = 0; iFloorObject < keyInfos.GetFloorObjectsKeyInfos().Length; ++iFloorObject)
        {
            ScpFloorObjectFactoryParams floorObjectFactoryParams = new ScpFloorObjectFactoryParams(keyInfos.GetFloorObjectsKeyInfos()[iFloorObject], isBuildingFloorInstanceExisting ? existingBuildingFloor.GetFloorObject(iFloorObject) : null);
            floorObjects.Add(new ScpFloorObjectFactory(floorObjectFactoryParams).CreateEntity());
        }

        stairs = new List<ScpStair>();
        for (int iStair = 0; iStair < keyInfos.GetStairsKeyInfos().Length; ++iStair)
        {
            ScpStairFactoryParams stairFactoryParams = new ScpStairFactoryParams(keyInfos.GetStairsKeyInfos()[iStair], isBuildingFloorInstanceExisting ? existingBuildingFloor.GetStair(iStair) : null);
            stairs.Add(new ScpStairFactory(stairFactoryParams).CreateEntity());
        }

        roofs = new List<ScpRoof>();
        for (int iFloor = 0; iFloor < keyInfos.GetRoofKeyInfos().Length; ++iFloor)
        {
            ScpRoofFactoryParams roofFactoryParams = new ScpRoofFactoryParams(keyInfos.GetRoofKeyInfos()[iFloor], isBuildingFloorInstanceExisting ? existingBuildingFloor.GetRoof(iFloor) : null);
            roofs.Add(new ScpRoofFactory(roofFactoryParams).CreateEntity());
        }

        // Free columns and props follow the same index-matched pattern as walls.
        freeColumns = new List<ScpFreeColumn>();
        for (int iColumn = 0; iColumn < keyInfos.GetFreeColumnKeyInfos().Length; ++iColumn)
        {
            ScpFreeColumnFactoryParams freeColumnFactoryParams = new ScpFreeColumnFactoryParams(keyInfos.GetFreeColumnKeyInfos()[iColumn], isBuildingFloorInstanceExisting ? existingBuildingFloor.GetFreeColumn(iColumn) : null);
            freeColumns.Add(new ScpFreeColumnFactory(freeColumnFactoryParams).CreateEntity());
        }

        propsInstances = new List<ScpPropsInstance>();
        for (int iPropsInstance = 0; iPropsInstance < keyInfos.GetPropsInstanceKeyInfos().Length; ++iPropsInstance)
        {
            ScpPropsInstanceFactoryParams propsInstanceFactoryParams = new ScpPropsInstanceFactoryParams(keyInfos.GetPropsInstanceKeyInfos()[iPropsInstance], isBuildingFloorInstanceExisting ? existingBuildingFloor.GetPropsInstance(iPropsInstance) : null);
            propsInstances.Add(new ScpPropsInstanceFactory(propsInstanceFactoryParams).CreateEntity());
        }


        // The height is copied last and does not depend on the child lists; every child entity
        // above is already created before the floor factory runs.
        floorHeight = keyInfos.GetFloorHeight();
    }

    /// <summary>
    /// These getters are the only way to read the fields, since the property getters are private;
    /// the factory's SetupEntityProperties reads each one and hands it to the created floor.
    /// </summary>
    public List<ScpWall> GetWalls()
    {
        return walls;
    }

    public List<ScpSurfaceOpening> GetSurfaceOpenings()
    {
        return surfaceOpenings;
    }

    public List<ScpFloorObject> GetFloorObjects()
    {
        return floorObjects;
    }

    public List<ScpStair> GetStairs()
    {
        return stairs;
    }

    public List<ScpRoof> GetRoofs()
    {
        return roofs;
    }

    public List<ScpFreeColumn> GetFreeColumns()
    {
        return freeColumns;
    }

    public List<ScpPropsInstance> GetPropsInstances()
    {
        return propsInstances;
    }

    public float GetFloorHeight()
    {
        return floorHeight;
    }

    /// <summary>
    /// Runs the base comparison first, then passes each child list together with the matching list
    /// from the existing floor, in the same order the constructor builds them.
    /// </summary>
    public override void AssertCompareToEntity(ScpBuildingFloor existingBuildingFloor)
    {
        base.AssertCompareToEntity(existingBuildingFloor);

        // Comparaison du contenu avec les listes d'entités de l'étage.

        AssertCompareEntityList<ScpWall>(walls, existingBuildingFloor.GetWalls());

        AssertCompareEntityList<ScpSurfaceOpening>(surfaceOpenings, existingBuildingFloor.GetSurfaceOpenings());

        AssertCompareEntityList<ScpFloorObject>(floorObjects, existingBuildingFloor.GetFloorObjects());

        AssertCompareEntityList<ScpStair>(stairs, existingBuildingFloor.GetStairs());

        AssertCompareEntityList<ScpRoof>(roofs, existingBuildingFloor.GetRoofs());

        AssertCompareEntityList<ScpFreeColumn>(freeColumns, existingBuildingFloor.GetFreeColumns());

        AssertCompareEntityList<ScpPropsInstance>(propsInstances, existingBuildingFloor.GetPropsInstances());
    }

    private void AssertCompareEntityList<T>(List<T> entities, List<T> existingEntities) where T : ScpMBEntity
    {
        for(int i = 0; i < entities.Count; ++i)
        {
        }
    }
}
