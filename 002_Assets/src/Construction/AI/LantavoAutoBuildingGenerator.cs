/*
 * Procedurally lays out a multi-storey building on a square grid and turns it into geometry
 * records plus text prompts. A random tree of grid nodes is grown from the origin to fix the
 * footprint. Every floor is then laid out over that footprint: it claims stair cells first, groups
 * the remaining nodes into rooms, merges undersized rooms, and adds doors between rooms that share
 * a wall and windows on outer walls. A stair room chosen on one floor is handed to the next floor,
 * which reserves a matching arrival room above it. Each finished floor becomes wall, floor, door,
 * window and stair records, and any exception thrown along the way makes the public entry point
 * discard the attempt and start over.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

public static class ScpAutoBuildingGenerator
{
    /// <summary>
    /// Returns the first attempt that yields a result, retrying up to 1000 times. An exception,
    /// such as the one CreateDoorLinks throws when a room gets no door, is logged and counts as a
    /// failed attempt. Null is returned once all attempts are used.
    /// </summary>
    public static ScpAutoBuildingInfos GenerateAutoBuildingInfos(int desiredRoomCount, int roomCountMargin, (int, int) roomSizesRange, int floorCount, float floorHeight, string buildingStyle)
    {
        for(int i=0;i <1000;i++)
        {
            try
            {
                ScpAutoBuildingInfos infos = _GenerateAutoBuildingInfos(desiredRoomCount, roomCountMargin, roomSizesRange, floorCount, floorHeight, buildingStyle);
                if (infos != null) return infos;
            }
            catch (Exception e)
            {
                Log.Warning("Error while generating building: " + e.Message);
            }
        }
        Log.Warning("Could not generate a building after " + 1000 + " iterations");
        return null;
    }

    private static ScpAutoBuildingInfos _GenerateAutoBuildingInfos(int desiredRoomCount, int roomCountMargin, (int, int) roomSizesRange, int floorCount, float floorHeight, string buildingStyle)
    {
        // Integer mean of the size bounds, used to turn the wanted room count into a node count:
        // with sizes (2, 5) and 6 rooms, the average is 3 and 18 nodes are requested, with
        // roomCountMargin as the tolerated shortfall.
        int averageRoomSize = (roomSizesRange.Item1 + roomSizesRange.Item2) / 2;
        ScpAutoRoomNodeGrid roomNodesGrid = ComputeRoomNodes(desiredRoomCount * averageRoomSize, roomCountMargin);

        List<ScpAutoStairRoom> stairRooms = new();

        // Compute floor 0
        int roomCount = 0;
        // Floor 0 has nothing below it, so it gets no arrival room; it gets a stair room only when
        // another floor exists above.
        List<ScpAutoRoom> rooms = CreateRoomsFromNodes(roomNodesGrid, roomSizesRange, null, floorCount > 1, out ScpAutoStairRoom stairRoom);
        roomCount += rooms.Count;
        if(stairRoom != null) stairRooms.Add(stairRoom);
        List<ScpAutoRoomDoorLink> doorLinks = CreateDoorLinks(rooms);
        List<ScpAutoRoomWindowLink> windowLinks = CreateWindowLinks(rooms);
        ScpAutoBuildingFloorInfos floor0Infos = GenerateBuildingFloorInfos(rooms, doorLinks, windowLinks, stairRooms, 0f, buildingStyle);
        // stairRooms only ever holds the stair that starts on the floor just processed, so it is
        // emptied before the next floor is built.
        stairRooms.Clear();

        List<ScpAutoBuildingFloorInfos> floors = new() { floor0Infos };

        for (int i = 1; i < floorCount; i++)
        {
            float height = i * floorHeight;
            ScpAutoRoomNodeGrid nodesGrid = roomNodesGrid.Clone();
            // prevStairRoom is the stair from the floor below, and the arrival room is placed over
            // it. The top floor (i == floorCount - 1) asks for no stair room, so stairRoom becomes
            // null there.
            ScpAutoStairRoom prevStairRoom = stairRoom;
            List<ScpAutoRoom> floorRooms = CreateRoomsFromNodes(nodesGrid, roomSizesRange, prevStairRoom, i < floorCount - 1, out stairRoom);
            if(stairRoom != null) stairRooms.Add(stairRoom);
            roomCount += floorRooms.Count;
            List<ScpAutoRoomDoorLink> floorDoorLinks = CreateDoorLinks(floorRooms);
            List<ScpAutoRoomWindowLink> floorWindowLinks = CreateWindowLinks(floorRooms);
            ScpAutoBuildingFloorInfos floorInfos = GenerateBuildingFloorInfos(floorRooms, floorDoorLinks, floorWindowLinks, stairRooms, height, buildingStyle);
            stairRooms.Clear();
            floors.Add(floorInfos);
        }

        // Generate the general prompt
        string generalPrompt = "Building with " + roomCount + " rooms";

        // With two floors of 4 and 5 rooms this reads "Building with 2 floors and 4 rooms on the
        // floor 0, 5 rooms on the floor 1". The counts are the final room lists after merging, so
        // stair and arrival rooms are included.
        string perFloorPrompt = "Building with " + floorCount + " floors and " + floors[0].roomCount + " rooms on " +
            "the floor 0";
        for(int i=1;i <floorCount;i++)
        {
            perFloorPrompt += ", " + floors[i].roomCount + " rooms on " +
            "the floor " + i;
        }

        return new ScpAutoBuildingInfos(floors, generalPrompt, perFloorPrompt);
    }
    /// <summary>
    /// Grows a random node tree from (0,0) and regenerates it from scratch, up to 100 more times,
    /// while the node count plus margin is below the requested count. The last grid is returned
    /// even if it still falls short, with a warning once all retries are spent. The argument is a
    /// node count, since _GenerateAutoBuildingInfos multiplies rooms by average size.
    /// </summary>
    public static ScpAutoRoomNodeGrid ComputeRoomNodes(int desiredRoomCount, int margin)
    {
        ScpAutoRoomNodeGrid roomNodesGrid = new();
        ScpAutoRoomNode startNode = new(Vector2Int.zero, roomNodesGrid);
        roomNodesGrid.AddNode(startNode);

        // The start node is already placed, hence the budget of desiredRoomCount - 1.
        ComputeRoomNodes(startNode, Vector2Int.zero, desiredRoomCount - 1, roomNodesGrid);

        int tryCount = 0;
        while(roomNodesGrid.GetNodes().Count + margin < desiredRoomCount && tryCount < 100)
        {
            tryCount++;
            roomNodesGrid = new();
            startNode = new(Vector2Int.zero, roomNodesGrid);
            roomNodesGrid.AddNode(startNode);
            ComputeRoomNodes(startNode, Vector2Int.zero, desiredRoomCount - 1, roomNodesGrid);
        }

        if(tryCount == 100)
        {
            Debug.LogWarning("Could not find a valid room plan");
        }

        return roomNodesGrid;
    }

    /// <summary>
    /// Depth-first growth that returns how many nodes of its budget it could not place. It picks a
    /// random number of children among the free neighbours, always taking them in the order
    /// GetNextPossiblePositions lists them. It then hands each child an even share of what is left,
    /// passing unplaced nodes on to later siblings and finally back to the caller.
    /// </summary>
    private static int ComputeRoomNodes(ScpAutoRoomNode currentNode, Vector2Int previousDir, int remainingRoomCount, ScpAutoRoomNodeGrid grid)
    {
        if(remainingRoomCount == 0) return 0;

        List<Vector2Int> possiblePositions = GetNextPossiblePositions(currentNode.gridPosition, previousDir, grid);
        if(possiblePositions.Count == 0)
        {
            return remainingRoomCount;
        }

        // The int overload of Random.Range excludes its upper bound, so the child count is 1 to
        // min(budget, free neighbours) inclusive.
        int nextNodesCount = UnityEngine.Random.Range(1, Mathf.Min(remainingRoomCount, possiblePositions.Count) + 1);
        remainingRoomCount -= nextNodesCount;

        for (int i = 0; i < nextNodesCount; i++)
        {
            Vector2Int nextPosition = possiblePositions[i];
            ScpAutoRoomNode nextNode = new(nextPosition, grid);
            currentNode.nextNodes.Add(nextNode);
            grid.AddNode(nextNode);

            // Even split of the remaining budget over the children not yet visited. Budget 7 with
            // 3 children leaves 4, giving shares 4/3=1, then 3/2=1, then 2/1=2, with any amount a
            // child returns added back before the next split.
            int nextRemainingRoomCount = remainingRoomCount / (nextNodesCount - i);
            remainingRoomCount -= nextRemainingRoomCount;

            int childRemainingRoomCount = ComputeRoomNodes(nextNode, nextPosition - currentNode.gridPosition, nextRemainingRoomCount, grid);

            // Add the remaining rooms to the next iteration
            remainingRoomCount += childRemainingRoomCount;
        }

        return remainingRoomCount;
    }

    private static List<Vector2Int> GetNextPossiblePositions(Vector2Int currentPosition, Vector2Int previousDir, ScpAutoRoomNodeGrid grid)
    {
        // Candidates come in the fixed order left, up, right, down, and the child order in
        // ComputeRoomNodes follows it.
        List<Vector2Int> possiblePositions = new() { currentPosition + Vector2Int.left, currentPosition + Vector2Int.up, currentPosition + Vector2Int.right, currentPosition + Vector2Int.down };

        // For the start node previousDir is zero, so backPosition equals the node itself and
        // nothing is removed.
        Vector2Int backPosition = currentPosition - previousDir;
        foreach (Vector2Int position in possiblePositions)
        {
            if (position == backPosition)
            {
                possiblePositions.Remove(position);
                // Stopping right after Remove keeps the foreach from advancing over a modified
                // list, which would throw.
                break;
            }
        }

        List<Vector2Int> availablePositions = new();
        foreach (Vector2Int position in possiblePositions)
        {
            if (grid.IsPositionAvailable(position))
            {
                availablePositions.Add(position);
            }
        }

        return availablePositions;
    }
    public static List<ScpAutoRoom> CreateRoomsFromNodes(ScpAutoRoomNodeGrid nodeGrid, (int, int) roomSizesRange, ScpAutoStairRoom belowStairRoom, out ScpAutoStairRoom stairRoom)
    {
        return CreateRoomsFromNodes(nodeGrid, roomSizesRange, belowStairRoom, true, out stairRoom);
    }

    /// <summary>
    /// Builds one floor's rooms, creating the stair-related rooms first. TryCreatingRoomFromNode
    /// and FindRoomNodes skip any node whose room is already set. CreateStairRoom only accepts
    /// unclaimed nodes, so cells already taken by the arrival room are left out of the stair
    /// search.
    /// </summary>
    private static List<ScpAutoRoom> CreateRoomsFromNodes(ScpAutoRoomNodeGrid nodeGrid, (int, int) roomSizesRange, ScpAutoStairRoom belowStairRoom, bool createStairRoom, out ScpAutoStairRoom stairRoom)
    {
        List<ScpAutoRoom> rooms = new();

        // Create stair arrival room if needed
        ScpAutoStairArrivalRoom stairArrivalRoom = CreateStairArrivalRoom(nodeGrid, belowStairRoom);
        if (stairArrivalRoom != null) rooms.Add(stairArrivalRoom);

        // Create stair room
        stairRoom = createStairRoom ? CreateStairRoom(nodeGrid) : null;
        if (stairRoom != null) rooms.Add(stairRoom);

        foreach (ScpAutoRoomNode node in nodeGrid.GetNodes())
        {
            ScpAutoRoom newRoom = TryCreatingRoomFromNode(node, roomSizesRange);
            if (newRoom != null) rooms.Add(newRoom);
        }

        // Merge rooms that are too small (not stair room)
        for (int i = 0; i < rooms.Count; i++)
        {
            ScpAutoRoom roomA = rooms[i];
            // Stair and arrival rooms are never merged. Any other room below the minimum size is
            // folded into its smallest eligible neighbour, and stays undersized if it has none.
            if (roomA is not ScpAutoStairRoom && roomA is not ScpAutoStairArrivalRoom && roomA.GetNodes().Count < roomSizesRange.Item1)
            {
                ScpAutoRoom smallestNeighbouringRoom = FindSmallestNeighbouringRoom(roomA);
                if (smallestNeighbouringRoom != null)
                {
                    rooms.Remove(roomA);
                    roomA.MergeInto(smallestNeighbouringRoom);
                    // The list shifted down after Remove, so index i is checked again.
                    i--;
                }
            }
        }

        return rooms;
    }

    /// <summary>
    /// Grows a room from a node not yet in a room. FindRoomNodes fills roomNodes in place and may
    /// stop short of the drawn size when the subtree runs out of free nodes. The room still gets
    /// whatever was gathered, and the merge step in CreateRoomsFromNodes handles rooms below the
    /// minimum.
    /// </summary>
    private static ScpAutoRoom TryCreatingRoomFromNode(ScpAutoRoomNode node, (int, int) roomSizesRange)
    {
        if (node.room != null) return null;

        // The upper bound gets + 1 because the int overload of Random.Range excludes its maximum,
        // so (2, 5) draws 2 to 5.
        int desiredRoomSize = UnityEngine.Random.Range(roomSizesRange.Item1, roomSizesRange.Item2 + 1);

        // Find all nodes that are not already part of a room
        List<ScpAutoRoomNode> roomNodes = new() { node };
        FindRoomNodes(node, desiredRoomSize, ref roomNodes);

        // Create a new room from this node
        ScpAutoRoom room = new();
        room.SetRoomNodes(roomNodes);
        return room;
    }

    // Recursive
    private static List<ScpAutoRoomNode> FindRoomNodes(ScpAutoRoomNode node, int roomSize, ref List<ScpAutoRoomNode> roomNodes)
    {
        // Only follows nextNodes, so a room extends from the node outward along the growth tree
        // and never toward its parent. With size 3, a node A whose child B has child C gives [A,
        // B]; the call on B then adds C and returns the list. Null means the size was not reached,
        // although roomNodes keeps what was added.
        if (roomNodes.Count == roomSize) return roomNodes;

        foreach (ScpAutoRoomNode nextNode in node.nextNodes)
        {
            if (nextNode.room != null) continue;

            roomNodes.Add(nextNode);
            if (roomNodes.Count >= roomSize) return roomNodes;

            List<ScpAutoRoomNode> result = FindRoomNodes(nextNode, roomSize, ref roomNodes);
            if (result != null) return result;
        }

        return null;
    }

    private static ScpAutoRoom FindSmallestNeighbouringRoom(ScpAutoRoom roomFrom)
    {
        // Stair and arrival rooms are skipped. On equal sizes the first neighbour listed wins, and
        // null means there is no eligible neighbour.
        List<ScpAutoRoom> neighbours = roomFrom.GetNeighbours();
        ScpAutoRoom smallestRoom = null;
        int smallestRoomSize = int.MaxValue;

        foreach (ScpAutoRoom neighbour in neighbours)
        {
            if (neighbour is ScpAutoStairArrivalRoom || neighbour is ScpAutoStairRoom) continue;
            int neighbourSize = neighbour.GetNodes().Count;
            if (neighbourSize < smallestRoomSize)
            {
                smallestRoomSize = neighbourSize;
                smallestRoom = neighbour;
            }
        }
        return smallestRoom;
    }

    /// <summary>
    /// Reserves, on the floor above, the two cells over the stair below: its stairPosition and the
    /// next cell along stairDirection. With a stair line (0,0), (1,0), (2,0) below, stairPosition
    /// is (1,0), and the arrival room takes (1,0) and (2,0).
    /// </summary>
    private static ScpAutoStairArrivalRoom CreateStairArrivalRoom(ScpAutoRoomNodeGrid grid, ScpAutoStairRoom bellowStairRoom)
    {
        if (bellowStairRoom == null) return null;

        ScpAutoStairArrivalRoom stairRoom = new(bellowStairRoom.stairPosition, bellowStairRoom.stairDirection);

        Vector2Int stairArrivalPosition = stairRoom.bellowStairPosition;
        Vector2Int stairArrivalDirection = stairRoom.bellowStairDirection;

        Vector2Int stairNextPosition = stairArrivalPosition + stairArrivalDirection;

        ScpAutoRoomNode stairArrivalNode = grid.FindNode(stairArrivalPosition);
        ScpAutoRoomNode stairNextNode = grid.FindNode(stairNextPosition);
        stairRoom.SetRoomNodes(new List<ScpAutoRoomNode> { stairArrivalNode, stairNextNode });

        return stairRoom;
    }

    /// <summary>
    /// Claims a straight run of three free nodes and sets the stair at the middle one, pointing
    /// from the first node to the middle. It keeps only the first two nodes, so the third is not in
    /// any room on this floor and can join an ordinary room, while on the floor above that cell is
    /// part of the arrival room. Returns null when no such run exists, and the floor above then
    /// gets no arrival room.
    /// </summary>
    private static ScpAutoStairRoom CreateStairRoom(ScpAutoRoomNodeGrid grid)
    {
        List<ScpAutoRoomNode> stairRoomNodes = FindRoomNodes(grid);
        if (stairRoomNodes == null) return null;

        Vector2Int stairPosition = stairRoomNodes[1].gridPosition;
        Vector2Int stairDirection = stairPosition - stairRoomNodes[0].gridPosition;

        ScpAutoStairRoom stairRoom = new(stairPosition, stairDirection);

        // Remove last node for the next stair room room
        stairRoomNodes.RemoveAt(stairRoomNodes.Count - 1);

        stairRoom.SetRoomNodes(stairRoomNodes);

        return stairRoom;
    }

    /// <summary>
    /// Visits every node once, starting at a random index and wrapping with the modulo, and returns
    /// the first line of three free nodes found from one of them.
    /// </summary>
    private static List<ScpAutoRoomNode> FindRoomNodes(ScpAutoRoomNodeGrid grid)
    {
        List<ScpAutoRoomNode> allNodes = grid.GetNodes();

        // Loop on all nodes starting at random index
        int index = UnityEngine.Random.Range(0, allNodes.Count);
        for (int i = 0; i < allNodes.Count; i++)
        {
            ScpAutoRoomNode node = allNodes[(index + i) % allNodes.Count];

            List<ScpAutoRoomNode> list = FindThreeNodesInLineFromNode(node, grid);
            if(list != null) return list;
        }

        return null;
    }
    private static List<ScpAutoRoomNode> FindThreeNodesInLineFromNode(ScpAutoRoomNode node, ScpAutoRoomNodeGrid grid)
    {
        Vector2Int[] directions = { Vector2Int.left, Vector2Int.up, Vector2Int.right, Vector2Int.down };
        
        // Directions are tried from a random start, wrapping around, so each of the four is tested
        // once.
        int index = UnityEngine.Random.Range(0, directions.Length);
        for (int i = 0; i < directions.Length; i++)
        {
            Vector2Int dir = directions[(index + i) % directions.Length];
            List<ScpAutoRoomNode> list = FindNodesInLineFromNode(node, dir, grid);
            if(list != null && list.Count >= 3)
            {
                return list;
            }
        }
        return null;
    }

    /// <summary>
    /// Non-null only when the node, the next cell and the one after along direction all exist and
    /// none belongs to a room; the list then holds exactly those three nodes in order.
    /// </summary>
    private static List<ScpAutoRoomNode> FindNodesInLineFromNode(ScpAutoRoomNode node, Vector2Int direction, ScpAutoRoomNodeGrid grid)
    {
        if(node == null) return null;

        ScpAutoRoomNode startNode = node;

        ScpAutoRoomNode secondNode = grid.FindNode(startNode.gridPosition + direction);
        ScpAutoRoomNode thirdNode = grid.FindNode(startNode.gridPosition + direction * 2);
        if(secondNode == null || thirdNode == null) return null;
        if (startNode.room != null || secondNode.room != null || thirdNode.room != null) return null;

        return new() { startNode, secondNode, thirdNode };
    }
    /// <summary>
    /// Tries every ordered pair of rooms. A pair already joined counts as linked, so each pair gets
    /// at most one door. A room with no door throws, which GenerateAutoBuildingInfos catches and
    /// answers with a new attempt. The check is per room, not on the whole floor being connected.
    /// </summary>
    public static List<ScpAutoRoomDoorLink> CreateDoorLinks(List<ScpAutoRoom> rooms)
    {
        List<ScpAutoRoomDoorLink> doorLinks = new();

        // Create doors between rooms
        for(int i=0;i < rooms.Count;i++)
        {
            ScpAutoRoom roomA = rooms[i];
            int roomALinks = 0;

            for(int j = 0; j < rooms.Count;j++) 
            { 
                if(j == i) continue;
                ScpAutoRoom roomB = rooms[j];
                roomALinks += TryCreatingRoomLink(roomA, roomB, ref doorLinks);
            }

            if(roomALinks == 0)
            {
                // This is BAD
                throw new Exception("Generation failed");
            }
        }

        return doorLinks;
    }
    /// <summary>
    /// Returns 1 when roomA and roomB are joined, either by an existing door or by a new one placed
    /// on a randomly chosen shared edge, and 0 when they share no usable edge.
    /// </summary>
    private static int TryCreatingRoomLink(ScpAutoRoom roomA, ScpAutoRoom roomB, ref List<ScpAutoRoomDoorLink> doorLinks)
    {
        // Test if the door already exists
        foreach(var existingDoorLink in doorLinks)
        {
            if(existingDoorLink.IsBetweenRooms(roomA, roomB)) return 1;
        }

        // Find a common edge between the two rooms
        List<(Vector2, Vector2)> commonEdges = FindCommonEdgesBetweenRooms(roomA, roomB);

        // There is no common edge between the two rooms
        if(commonEdges.Count == 0) return 0;

        // Create a new door between the two rooms
        var edge = commonEdges[UnityEngine.Random.Range(0, commonEdges.Count)];
        // The door sits at the edge midpoint and its direction runs along the wall: edge
        // (1,0)-(1,1) gives position (1, 0.5) and direction (0, 1).
        Vector2 direction = (edge.Item2 - edge.Item1).normalized;
        Vector2 position = (edge.Item1 + edge.Item2) / 2;

        ScpAutoRoomDoorLink doorLink = new(roomA, roomB, position, direction);
        doorLinks.Add(doorLink);

        return 1;
    }


    /// <summary>
    /// Border points form a closed loop, so each point is paired with the next and the last with
    /// the first. An edge counts as shared when both rooms allow an opening on it and its ends
    /// match within 0.0001 in either orientation, since neighbouring rooms may list it in opposite
    /// directions.
    /// </summary>
    private static List<(Vector2, Vector2)> FindCommonEdgesBetweenRooms(ScpAutoRoom roomA, ScpAutoRoom roomB)
    {
        List<(Vector2, Vector2)> commonEdges = new();

        var roomAPoints = roomA.GetRoomBorderPoints();
        var roomBPoints = roomB.GetRoomBorderPoints();
        for(int i=0;i< roomAPoints.Count;i++)
        {
            Vector2 aPoint1 = roomAPoints[i];
            Vector2 aPoint2 = roomAPoints[(i + 1) % roomAPoints.Count];
            if(!roomA.CanCreateOpeningOnWall(aPoint1,aPoint2))continue;

            for (int j=0;j< roomBPoints.Count;j++)
            {
                Vector2 bPoint1 = roomBPoints[j];
                Vector2 bPoint2 = roomBPoints[(j + 1) % roomBPoints.Count];

                if (!roomB.CanCreateOpeningOnWall(bPoint1,bPoint2)) continue;

                bool edgesAreEqual = (aPoint1.AlmostEqual(bPoint1, maxDistance: 0.0001f) &&
                    aPoint2.AlmostEqual(bPoint2, maxDistance: 0.0001f)) ||
                    (aPoint1.AlmostEqual(bPoint2, maxDistance: 0.0001f) &&
                    aPoint2.AlmostEqual(bPoint1, maxDistance: 0.0001f));                                
                if (edgesAreEqual)
                {
                    commonEdges.Add((aPoint1, aPoint2));
                }
            }
        }

        return commonEdges;
    }

    public static List<ScpAutoRoomWindowLink> CreateWindowLinks(List<ScpAutoRoom> rooms)
    {
        List<ScpAutoRoomWindowLink> windowLinks = new();

        foreach(var room in rooms)
        {
            TryCreatingWindowsInRoom(room, ref windowLinks);
        }

        return windowLinks;
    }
    private static void TryCreatingWindowsInRoom(ScpAutoRoom room, ref List<ScpAutoRoomWindowLink> windowLinks)
    {
        // Find all edges that are not linked to another room
        List<ScpAutoRoomEdge> roomEdges = room.GetRoomEdges();
        List<ScpAutoRoomEdge> freeRoomEdges = new();
        foreach(var edge in roomEdges)
        {
            if(!room.CanCreateOpeningOnWall(edge.pointA, edge.pointB)) continue;
            // An edge with no room on one of its sides is treated as an outer wall.
            if(edge.roomA == null || edge.roomB == null) freeRoomEdges.Add(edge);
        }

        // Randomly create windows on free edges
        int windowCount = UnityEngine.Random.Range(0, freeRoomEdges.Count + 1);

        for(int i = 0; i < windowCount; i++)
        {
            ScpAutoRoomEdge randomEdge = freeRoomEdges[UnityEngine.Random.Range(0, freeRoomEdges.Count)];
            Vector2 position = (randomEdge.pointA + randomEdge.pointB) / 2;
            Vector2 direction = (randomEdge.pointB - randomEdge.pointA).normalized;
            freeRoomEdges.Remove(randomEdge);

            ScpAutoRoomWindowLink windowLink = new(room, position, direction);
            windowLinks.Add(windowLink);
        }
    }

    /// <summary>
    /// roomCount is the size of the final room list, stair and arrival rooms included. floorHeight
    /// here is this floor's elevation, i * floorHeight from the caller.
    /// </summary>
    public static ScpAutoBuildingFloorInfos GenerateBuildingFloorInfos(List<ScpAutoRoom> rooms, List<ScpAutoRoomDoorLink> doorLinks, List<ScpAutoRoomWindowLink> windowLinks, List<ScpAutoStairRoom> stairRooms, float floorHeight, string buildingStyle)
    {
        int roomCount = rooms.Count;
        List<ScpAutoFloorInfos> floors = GenerateFloorInfos(rooms, buildingStyle);
        List<ScpAutoWallInfos> walls = GenerateWallInfos(rooms, buildingStyle);
        List<ScpAutoDoorInfos> doors = GenerateDoorInfos(doorLinks, buildingStyle);
        List<ScpAutoWindowInfos> windows = GenerateWindowInfos(windowLinks, buildingStyle);
        List<ScpAutoStairInfos> stairs = GenerateStairInfos(stairRooms, floorHeight, buildingStyle);

        return new ScpAutoBuildingFloorInfos(floorHeight, walls, doors, windows, floors, stairs, roomCount);
    }
    /// <summary>
    /// Neighbouring rooms both emit their shared wall, so each new wall is kept only if no kept
    /// wall matches it in either orientation; the check scans all kept walls for each new one.
    /// </summary>
    private static List<ScpAutoWallInfos> GenerateWallInfos(List<ScpAutoRoom> rooms, string wallStyle)
    {
        List<ScpAutoWallInfos> wallInfos = new();
        foreach(var room in rooms)
        {
            var roomWalls = GenerateRoomWallInfos(room, wallStyle);
            foreach(var wallInfo in roomWalls)
            {
                if (wallInfo.positionFrom.AlmostEqual(wallInfo.positionTo, maxDistance: 0.0001f)) Log.Warning("Wall with same start and end position");

                // Test is the wall already exists
                bool alreadyExists = false;
                foreach(var existingWallInfo in wallInfos)
                {
                    if (existingWallInfo.IsSameAs(wallInfo))
                    {
                        alreadyExists = true;
                        break;
                    }
                }
                if(!alreadyExists) wallInfos.Add(wallInfo);
            }
        }

        return wallInfos;
    }
    /// <summary>
    /// One wall per consecutive border-point pair, with the last point joined back to the first.
    /// </summary>
    private static List<ScpAutoWallInfos> GenerateRoomWallInfos(ScpAutoRoom room, string wallStyle)
    {
        List<ScpAutoWallInfos> wallInfos = new();

        var roomBorderPoints = room.GetRoomBorderPoints();
        for(int i=0;i < roomBorderPoints.Count;i++)
        {
            Vector2 p1 = roomBorderPoints[i];
            Vector2 p2 = roomBorderPoints[(i + 1) % roomBorderPoints.Count];

            ScpAutoWallInfos wallInfo = new(p1, p2, .3f, 2.5f, wallStyle);
            wallInfos.Add(wallInfo);
        }

        return wallInfos;
    }
    private static List<ScpAutoFloorInfos> GenerateFloorInfos(List<ScpAutoRoom> rooms, string floorStyle)
    {
        List<ScpAutoFloorInfos> floorInfos = new();
        foreach(var room in rooms)
        {
            var roomFloorInfo = GenerateRoomFloorInfos(room.GetRoomBorderPoints(true), floorStyle);
            floorInfos.Add(roomFloorInfo);
        }

        return floorInfos;
    }

    private static ScpAutoFloorInfos GenerateRoomFloorInfos(List<Vector2> roomBorderPoints, string floorStyle)
    {
        return new ScpAutoFloorInfos(roomBorderPoints, .11f, floorStyle);
    }

    private static List<ScpAutoDoorInfos> GenerateDoorInfos(List<ScpAutoRoomDoorLink> doorLinks, string doorStyle)
    {
        List<ScpAutoDoorInfos> doorInfos = new ();
        foreach(var link in doorLinks)
        {
            ScpAutoDoorInfos doorInfo = new(link.doorPosition, link.doorDirection, 1.0f, 1.9f, doorStyle);
            doorInfos.Add(doorInfo);
        }

        return doorInfos;
    }

    private static List<ScpAutoWindowInfos> GenerateWindowInfos(List<ScpAutoRoomWindowLink> windowLinks, string windowStyle)
    {
        List<ScpAutoWindowInfos> windowInfos = new();

        foreach(var link in windowLinks)
        {
            ScpAutoWindowInfos windowInfo = new(link.windowPosition, link.windowDirection, 1.0f, 1.5f, .4f, windowStyle);
            windowInfos.Add(windowInfo);
        }

        return windowInfos;
    }

    private static List<ScpAutoStairInfos> GenerateStairInfos(List<ScpAutoStairRoom> stairRooms, float floorHeight, string stairStyle)
    {
        List<ScpAutoStairInfos> stairInfos = new();

        foreach(var stairRoom in stairRooms)
        {
            // The stair spans one cell length centred on stairPosition along stairDirection:
            // position (1,0) and direction (1,0) give from (0.5, 0) and to (1.5, 0).
            Vector2 from = stairRoom.stairPosition - (Vector2)stairRoom.stairDirection / 2;
            Vector2 to = (Vector2)stairRoom.stairPosition + (Vector2)stairRoom.stairDirection / 2;
            ScpAutoStairInfos stairInfo = new(from, to, 2f, stairStyle);
            stairInfos.Add(stairInfo);
        }

        return stairInfos;
    }

    static string[] wallStyles = { "Brick", "Wood", "Stone" };
    static string[] doorStyles = { "Stone", "Wood" };
    static string[] windowStyles = { "Stone", "Wood" };
    static string[] floorStyles = { "Wood", "Brick", "Stone" };
    static string[] stairStyles = { "Wood", "Stone" };
}
