using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;


[Serializable]
public class LantavoAutoBuildingInfos
{
    // Prompts for training
    public string generalPrompt;
    public string perFloorPrompt;

    // Building Informations
    public List<LantavoAutoBuildingFloorInfos> floors = new();

    public LantavoAutoBuildingInfos(List<LantavoAutoBuildingFloorInfos> floors, string generalPrompt, string perFloorPrompt)
    {
        this.floors = floors;
        this.generalPrompt = generalPrompt;
        this.perFloorPrompt = perFloorPrompt;
    }
}

[Serializable]
public class LantavoAutoSimpleBuildingInfosWrapper
{
    public string instruction;
    public LantavoAutoSimpleBuildingInfos output;

    public LantavoAutoSimpleBuildingInfosWrapper(LantavoAutoBuildingInfos buildingInfos)
    {
        instruction = buildingInfos.generalPrompt;
        output = new LantavoAutoSimpleBuildingInfos(buildingInfos);
    }
}

[Serializable]
public class LantavoAutoSimpleBuildingInfos
{
    // Building Informations
    public List<LantavoAutoSimpleWallInfos> walls = new();

    public LantavoAutoSimpleBuildingInfos(LantavoAutoBuildingInfos buildingInfos)
    {
        foreach (LantavoAutoBuildingFloorInfos floor in buildingInfos.floors)
        {
            foreach (LantavoAutoWallInfos wall in floor.walls)
            {
                walls.Add(new LantavoAutoSimpleWallInfos(wall));
            }
        }
    }
}

[Serializable]
public class LantavoAutoSimpleWallInfos
{
    public int[] from = new int[2];
    public int[] to = new int[2];

    public LantavoAutoSimpleWallInfos(LantavoAutoWallInfos wallInfos)
    {
        int positionFromX = Mathf.FloorToInt(wallInfos.positionFrom.x * 10);
        int positionFromY = Mathf.FloorToInt(wallInfos.positionFrom.y * 10);
        int positionToX = Mathf.FloorToInt(wallInfos.positionTo.x * 10);
        int positionToY = Mathf.FloorToInt(wallInfos.positionTo.y * 10);

        from[0] = positionFromX;
        from[1] = positionFromY;
        to[0] = positionToX;
        to[1] = positionToY;

        if ((positionFromX == positionToX) && (positionFromY == positionToY))
        {
            Log.Warning("x1 " + positionFromX + " == x2 " + positionToX + " / and positionFromX " + wallInfos.positionFrom.x + " == positionToX " + wallInfos.positionTo.x);
            Log.Warning("y1 " + positionFromY + " == y2 " + positionToY + " / and positionFromY " + wallInfos.positionFrom.y + " == positionToY " + wallInfos.positionTo.y);
        }
    }
}

[Serializable]
public class LantavoAutoBuildingFloorInfos
{
    public float floorHeight;
    public int roomCount;
    public List<LantavoAutoWallInfos> walls = new();
    public List<LantavoAutoDoorInfos> doors = new();
    public List<LantavoAutoWindowInfos> windows = new();
    public List<LantavoAutoFloorInfos> floors = new();
    public List<LantavoAutoStairInfos> stairs = new();

    public LantavoAutoBuildingFloorInfos(float floorHeight, List<LantavoAutoWallInfos> walls, List<LantavoAutoDoorInfos> doors, List<LantavoAutoWindowInfos> windows, List<LantavoAutoFloorInfos> floors, List<LantavoAutoStairInfos> stairs, int roomCount)
    {
        this.floorHeight = floorHeight;
        this.walls = walls;
        this.doors = doors;
        this.windows = windows;
        this.floors = floors;
        this.stairs = stairs;
        this.roomCount = roomCount;
    }
}

[Serializable]
public class LantavoAutoWallInfos
{
    public Vector2 positionFrom;
    public Vector2 positionTo;
    public float thickness;
    public float height;
    public string styleName;

    public bool IsSameAs(LantavoAutoWallInfos otherWallInfos)
    {
        return (positionFrom.AlmostEqual(otherWallInfos.positionFrom, 0.0001f) &&
            positionTo.AlmostEqual(otherWallInfos.positionTo, 0.0001f)) ||
            (positionFrom.AlmostEqual(otherWallInfos.positionTo, 0.0001f) &&
            positionTo.AlmostEqual(otherWallInfos.positionFrom, 0.0001f));
    }

    public LantavoAutoWallInfos(Vector2 positionFrom, Vector2 positionTo, float thickness, float height, string styleName)
    {
        this.positionFrom = positionFrom;
        this.positionTo = positionTo;
        this.thickness = thickness;
        this.height = height;
        this.styleName = styleName;
    }
}
[Serializable]
public class LantavoAutoDoorInfos
{
    public Vector2 position;
    public Vector2 direction;
    public float width;
    public float height;
    public string styleName;

    public LantavoAutoDoorInfos(Vector2 position, Vector2 direction, float width, float height, string styleName)
    {
        this.position = position;
        this.direction = direction;
        this.width = width;
        this.height = height;
        this.styleName = styleName;
    }
}
