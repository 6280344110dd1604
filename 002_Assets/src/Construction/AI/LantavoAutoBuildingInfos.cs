/*
 * Holds the serializable result of building generation and a reduced form of it.
 * ScpAutoBuildingInfos keeps one ScpAutoBuildingFloorInfos per floor, with its wall, door, window,
 * floor and stair records, plus the two prompt strings. ScpAutoSimpleBuildingInfosWrapper pairs
 * the general prompt with ScpAutoSimpleBuildingInfos, which flattens the walls of every floor into
 * integer endpoints.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;


[Serializable]
public class ScpAutoBuildingInfos
{
    // Prompts for training
    public string generalPrompt;
    public string perFloorPrompt;

    // Building Informations
    public List<ScpAutoBuildingFloorInfos> floors = new();

    public ScpAutoBuildingInfos(List<ScpAutoBuildingFloorInfos> floors, string generalPrompt, string perFloorPrompt)
    {
        this.floors = floors;
        this.generalPrompt = generalPrompt;
        this.perFloorPrompt = perFloorPrompt;
    }
}

/// <summary>
/// Only generalPrompt is carried over; perFloorPrompt and everything except walls are left out.
/// </summary>
[Serializable]
public class ScpAutoSimpleBuildingInfosWrapper
{
    public string instruction;
    public ScpAutoSimpleBuildingInfos output;

    public ScpAutoSimpleBuildingInfosWrapper(ScpAutoBuildingInfos buildingInfos)
    {
        instruction = buildingInfos.generalPrompt;
        output = new ScpAutoSimpleBuildingInfos(buildingInfos);
    }
}

[Serializable]
public class ScpAutoSimpleBuildingInfos
{
    // Building Informations
    public List<ScpAutoSimpleWallInfos> walls = new();

    /// <summary>
    /// Floor heights are dropped, so walls of all floors land in one plane, and a wall lying at the
    /// same spot on several floors appears once per floor.
    /// </summary>
    public ScpAutoSimpleBuildingInfos(ScpAutoBuildingInfos buildingInfos)
    {
        foreach (ScpAutoBuildingFloorInfos floor in buildingInfos.floors)
        {
            foreach (ScpAutoWallInfos wall in floor.walls)
            {
                walls.Add(new ScpAutoSimpleWallInfos(wall));
            }
        }
    }
}

[Serializable]
public class ScpAutoSimpleWallInfos
{
    public int[] from = new int[2];
    public int[] to = new int[2];

    public ScpAutoSimpleWallInfos(ScpAutoWallInfos wallInfos)
    {
        // Coordinates are scaled by 10 and floored toward negative infinity: (1.5, -0.25) becomes
        // (15, -3).
        int positionFromX = Mathf.FloorToInt(wallInfos.positionFrom.x * 10);
        int positionFromY = Mathf.FloorToInt(wallInfos.positionFrom.y * 10);
        int positionToX = Mathf.FloorToInt(wallInfos.positionTo.x * 10);
        int positionToY = Mathf.FloorToInt(wallInfos.positionTo.y * 10);

        from[0] = positionFromX;
        from[1] = positionFromY;
        to[0] = positionToX;
        to[1] = positionToY;

        // Fires when both ends fall in the same 0.1 cell, such as a wall from (0.02, 0) to (0.08,
        // 0), which maps to (0, 0) at both ends.
        if ((positionFromX == positionToX) && (positionFromY == positionToY))
        {
            Log.Warning("x1 " + positionFromX + " == x2 " + positionToX + " / and positionFromX " + wallInfos.positionFrom.x + " == positionToX " + wallInfos.positionTo.x);
            Log.Warning("y1 " + positionFromY + " == y2 " + positionToY + " / and positionFromY " + wallInfos.positionFrom.y + " == positionToY " + wallInfos.positionTo.y);
        }
    }
}

[Serializable]
public class ScpAutoBuildingFloorInfos
{
    /// <summary>
    /// Elevation of the floor, i * floorHeight as set by the generator; roomCount includes stair
    /// and arrival rooms.
    /// </summary>
    public float floorHeight;
    public int roomCount;
    public List<ScpAutoWallInfos> walls = new();
    public List<ScpAutoDoorInfos> doors = new();
    public List<ScpAutoWindowInfos> windows = new();
    public List<ScpAutoFloorInfos> floors = new();
    public List<ScpAutoStairInfos> stairs = new();

    public ScpAutoBuildingFloorInfos(float floorHeight, List<ScpAutoWallInfos> walls, List<ScpAutoDoorInfos> doors, List<ScpAutoWindowInfos> windows, List<ScpAutoFloorInfos> floors, List<ScpAutoStairInfos> stairs, int roomCount)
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
public class ScpAutoWallInfos
{
    public Vector2 positionFrom;
    public Vector2 positionTo;
    public float thickness;
    public float height;
    public string styleName;

    /// <summary>
    /// Matches walls in either direction within 0.0001 per end; GenerateWallInfos uses it to drop
    /// walls shared by two rooms.
    /// </summary>
    public bool IsSameAs(ScpAutoWallInfos otherWallInfos)
    {
        return (positionFrom.AlmostEqual(otherWallInfos.positionFrom, 0.0001f) &&
            positionTo.AlmostEqual(otherWallInfos.positionTo, 0.0001f)) ||
            (positionFrom.AlmostEqual(otherWallInfos.positionTo, 0.0001f) &&
            positionTo.AlmostEqual(otherWallInfos.positionFrom, 0.0001f));
    }

    public ScpAutoWallInfos(Vector2 positionFrom, Vector2 positionTo, float thickness, float height, string styleName)
    {
        this.positionFrom = positionFrom;
        this.positionTo = positionTo;
        this.thickness = thickness;
        this.height = height;
        this.styleName = styleName;
    }
}
[Serializable]
public class ScpAutoDoorInfos
{
    /// <summary>
    /// position is the midpoint of the shared edge and direction the unit vector along that edge,
    /// as TryCreatingRoomLink computes them.
    /// </summary>
    public Vector2 position;
    public Vector2 direction;
    public float width;
    public float height;
    public string styleName;

    public ScpAutoDoorInfos(Vector2 position, Vector2 direction, float width, float height, string styleName)
    {
        this.position = position;
        this.direction = direction;
        this.width = width;
        this.height = height;
        this.styleName = styleName;
    }
}
