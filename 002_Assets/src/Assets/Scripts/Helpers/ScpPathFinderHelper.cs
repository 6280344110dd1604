using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds closed loops of walls. The walls' base segments make a plan graph: its nodes are the wall ends (ends at the same
/// place are one node, an end lying on another wall splits that wall there). The smallest loop through a wall, on one of
/// its sides, is found by walking along the wall and always taking the sharpest right turn at each node.
/// </summary>
public static class ScpPathFinderHelper
{
    public class ScpPathPoint
    {
        public ScpWorldPoint worldPoint;
        public ScpEntityLinkPort correspondingPort;

        public ScpPathPoint(ScpWorldPoint worldPoint, ScpEntityLinkPort correspondingPort)
        {
            this.worldPoint = worldPoint;
            this.correspondingPort = correspondingPort;
        }
    }

    private class ScpWallEnd
    {
        public ScpWall wall;
        public bool isPointA;

        public ScpWorldPoint GetWorldPoint()
        {
            return isPointA ? wall.GetWallBaseSegment().GetPointA() : wall.GetWallBaseSegment().GetPointB();
        }

        public ScpEntityLinkPort GetPort()
        {
            return wall.GetEntityLinksPort(isPointA ? ScpWall.POINT_A_PORT : ScpWall.POINT_B_PORT);
        }
    }

    private class ScpWallNode
    {
        public Vector3 position;
        public List<ScpWallEnd> wallEnds = new List<ScpWallEnd>();
        public List<ScpWallEdge> edges = new List<ScpWallEdge>();
    }

    private class ScpWallEdge
    {
        public ScpWall wall;
        public ScpWallNode nodeA;
        public ScpWallNode nodeB;

        public ScpWallNode GetOtherNode(ScpWallNode node)
        {
            return node == nodeA ? nodeB : nodeA;
        }
    }

    private const float POSITION_EPSILON = 0.001f;

    //-------------- CLOSED LOOPS --------------

    /// <summary>
    /// Smallest closed loop of walls through startWall, on the right of the wall walked from point A to point B (clockwise)
    /// or walked from B to A. Turning right at each node, a loop around a room comes out clockwise seen from above, and
    /// the outline of the walls around the outside comes out counter-clockwise. Returns null if there is no loop.
    /// </summary>
    public static List<ScpPathPoint> FindClosedLoopFromWalls(List<ScpWall> walls, ScpWall startWall, bool clockwise = true)
    {
        List<ScpWallNode> nodes = CreateWallNodes(walls);
        List<ScpWallEdge> edges = CreateWallEdges(walls, nodes);
        RemoveDeadEnds(nodes, edges);

        // The start wall's first piece from point A
        ScpWallEdge startEdge = edges.Find(edge => edge.wall == startWall);
        if (startEdge == null)
        {
            return null;
        }

        List<ScpWallNode> loopNodes = new List<ScpWallNode>();
        List<ScpWallEdge> loopEdges = new List<ScpWallEdge>();
        ScpWallNode startNode = clockwise ? startEdge.nodeA : startEdge.nodeB;
        ScpWallNode fromNode = startNode;
        ScpWallEdge currentEdge = startEdge;
        for (int step = 0; step <= edges.Count * 2; step++)
        {
            loopNodes.Add(fromNode);
            loopEdges.Add(currentEdge);

            ScpWallNode toNode = currentEdge.GetOtherNode(fromNode);
            currentEdge = GetNextEdge(currentEdge, fromNode, toNode);
            fromNode = toNode;
            if (currentEdge == startEdge && fromNode == startNode)
            {
                return CreatePathPoints(loopNodes, loopEdges);
            }
        }
        return null;
    }

    // The edge leaving toNode with the sharpest turn to the right
    private static ScpWallEdge GetNextEdge(ScpWallEdge currentEdge, ScpWallNode fromNode, ScpWallNode toNode)
    {
        Vector2 incomingDirection = GetPlanDirection(fromNode, toNode);
        ScpWallEdge nextEdge = null;
        float nextTurnAngle = 0f;
        foreach (ScpWallEdge edge in toNode.edges)
        {
            if (edge == currentEdge)
            {
                continue;
            }
            // Positive when turning left (counter-clockwise seen from above)
            float turnAngle = Vector2.SignedAngle(incomingDirection, GetPlanDirection(toNode, edge.GetOtherNode(toNode)));
            if (nextEdge == null || turnAngle < nextTurnAngle)
            {
                nextEdge = edge;
                nextTurnAngle = turnAngle;
            }
        }
        return nextEdge;
    }

    private static Vector2 GetPlanDirection(ScpWallNode fromNode, ScpWallNode toNode)
    {
        Vector3 direction = toNode.position - fromNode.position;
        return new Vector2(direction.x, direction.z);
    }

    // One point per corner of the loop: the end of the wall leaving the node, else of the wall arriving at it. A node in
    // the middle of a wall (where another wall ends) is passed straight through and gives no point
    private static List<ScpPathPoint> CreatePathPoints(List<ScpWallNode> loopNodes, List<ScpWallEdge> loopEdges)
    {
        List<ScpPathPoint> pathPoints = new List<ScpPathPoint>();
        for (int i = 0; i < loopNodes.Count; i++)
        {
            ScpWallNode node = loopNodes[i];
            ScpWall outgoingWall = loopEdges[i].wall;
            ScpWall incomingWall = loopEdges[(i + loopEdges.Count - 1) % loopEdges.Count].wall;
            ScpWallEnd wallEnd = node.wallEnds.Find(end => end.wall == outgoingWall)
                                 ?? node.wallEnds.Find(end => end.wall == incomingWall);
            if (wallEnd != null)
            {
                pathPoints.Add(new ScpPathPoint(wallEnd.GetWorldPoint(), wallEnd.GetPort()));
            }
        }
        return pathPoints;
    }

    //-------------- WALLS GRAPH --------------

    private static List<ScpWallNode> CreateWallNodes(List<ScpWall> walls)
    {
        List<ScpWallNode> nodes = new List<ScpWallNode>();
        foreach (ScpWall wall in walls)
        {
            AddWallEnd(nodes, new ScpWallEnd() { wall = wall, isPointA = true });
            AddWallEnd(nodes, new ScpWallEnd() { wall = wall, isPointA = false });
        }
        return nodes;
    }

    private static void AddWallEnd(List<ScpWallNode> nodes, ScpWallEnd wallEnd)
    {
        Vector3 position = wallEnd.GetWorldPoint().GetWorldPosition();
        ScpWallNode node = nodes.Find(n => Vector3.Distance(n.position, position) <= POSITION_EPSILON);
        if (node == null)
        {
            node = new ScpWallNode() { position = position };
            nodes.Add(node);
        }
        node.wallEnds.Add(wallEnd);
    }

    // Each wall gives one edge per piece between the nodes lying on it, from point A to point B
    private static List<ScpWallEdge> CreateWallEdges(List<ScpWall> walls, List<ScpWallNode> nodes)
    {
        List<ScpWallEdge> edges = new List<ScpWallEdge>();
        foreach (ScpWall wall in walls)
        {
            Vector3 pointA = wall.GetWallBaseSegment().GetPointAWorldPosition();
            Vector3 pointB = wall.GetWallBaseSegment().GetPointBWorldPosition();

            List<ScpWallNode> wallNodes = nodes.FindAll(node => GeometryHelper.Is3DPointOnSegment(node.position, pointA, pointB, POSITION_EPSILON));
            wallNodes.Sort((node1, node2) => Vector3.Distance(pointA, node1.position).CompareTo(Vector3.Distance(pointA, node2.position)));

            for (int i = 0; i < wallNodes.Count - 1; i++)
            {
                ScpWallEdge edge = new ScpWallEdge() { wall = wall, nodeA = wallNodes[i], nodeB = wallNodes[i + 1] };
                edge.nodeA.edges.Add(edge);
                edge.nodeB.edges.Add(edge);
                edges.Add(edge);
            }
        }
        return edges;
    }

    // Walls that lead nowhere can't be part of a loop
    private static void RemoveDeadEnds(List<ScpWallNode> nodes, List<ScpWallEdge> edges)
    {
        ScpWallNode deadEnd = nodes.Find(node => node.edges.Count == 1);
        while (deadEnd != null)
        {
            ScpWallEdge edge = deadEnd.edges[0];
            edge.nodeA.edges.Remove(edge);
            edge.nodeB.edges.Remove(edge);
            edges.Remove(edge);
            deadEnd = nodes.Find(node => node.edges.Count == 1);
        }
    }
}
