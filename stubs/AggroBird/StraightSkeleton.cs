// Stand-in for AggroBird's packages (AggroBird.StraightSkeleton, AggroBird.UnityExtend), outside code not available here.
// The straight skeleton of a simple polygon: the outline shrinks at unit speed (edge events, split events), and each outline
// edge gets the face its wavefront swept, its height (z) being the time it was reached.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace AggroBird.StraightSkeleton
{
    // Generate fills the output with one polygon per roof face: x, y are the outline plane, z the height.
    public class StraightSkeletonGenerator
    {
        private const double Epsilon = 1e-6;

        // A wavefront vertex: position origin + velocity * time, between its in and out outline edges.
        private class Vertex
        {
            public double originX, originY, velocityX, velocityY;
            public int inEdge, outEdge, node;
            public Vertex previous, next;

            public double X(double time) => originX + velocityX * time;
            public double Y(double time) => originY + velocityY * time;
        }

        private readonly List<double[]> nodes = new List<double[]>();
        private readonly HashSet<(int, int, int)> arcs = new HashSet<(int, int, int)>();
        private double[] normalX, normalY, offset;

        public void Generate(ReadOnlySpan<float2> outline, StraightSkeletonOutput output)
        {
            int count = outline.Length;
            double area = 0;
            for (int i = 0; i < count; i++)
            {
                area += outline[i].x * outline[(i + 1) % count].y - outline[(i + 1) % count].x * outline[i].y;
            }
            List<float2> points = new List<float2>(outline.ToArray());
            if (area < 0)
            {
                points.Reverse();
            }
            nodes.Clear();
            arcs.Clear();
            normalX = new double[count];
            normalY = new double[count];
            offset = new double[count];
            for (int i = 0; i < count; i++)
            {
                double dx = points[(i + 1) % count].x - points[i].x, dy = points[(i + 1) % count].y - points[i].y, length = Math.Sqrt(dx * dx + dy * dy);
                normalX[i] = -dy / length;
                normalY[i] = dx / length;
                offset[i] = normalX[i] * points[i].x + normalY[i] * points[i].y;
                nodes.Add(new double[] { points[i].x, points[i].y, 0 });
            }
            Vertex first = null, last = null;
            for (int i = 0; i < count; i++)
            {
                Vertex vertex = NewVertex((i + count - 1) % count, i, i, 0);
                if (first == null)
                {
                    first = vertex;
                }
                else
                {
                    Link(last, vertex);
                }
                last = vertex;
            }
            Link(last, first);
            Shrink(new List<Vertex> { first });

            for (int edge = 0; edge < count; edge++)
            {
                output.Add(FacePolygon(edge, (edge + 1) % count));
            }
        }

        //-------------- WAVEFRONT --------------

        private void Shrink(List<Vertex> loops)
        {
            double time = 0;
            for (int guard = 0; loops.Count > 0 && guard < 10000; guard++)
            {
                Vertex degenerate = loops.Find(loop => Area(loop, time) < Epsilon);
                if (degenerate != null)
                {
                    Finish(degenerate, time);
                    loops.Remove(degenerate);
                    continue;
                }
                double eventTime = double.MaxValue;
                Vertex eventVertex = null, splitEdgeStart = null;
                foreach (Vertex loop in loops)
                {
                    foreach (Vertex vertex in Ring(loop))
                    {
                        double edgeX = normalY[vertex.outEdge], edgeY = -normalX[vertex.outEdge];
                        double shrinkRate = edgeX * (vertex.next.velocityX - vertex.velocityX) + edgeY * (vertex.next.velocityY - vertex.velocityY);
                        double collapseTime = -(edgeX * (vertex.next.originX - vertex.originX) + edgeY * (vertex.next.originY - vertex.originY)) / shrinkRate;
                        if (shrinkRate < -Epsilon && collapseTime > time - Epsilon && collapseTime < eventTime)
                        {
                            (eventTime, eventVertex, splitEdgeStart) = (Math.Max(collapseTime, time), vertex, null);
                        }
                    }
                }
                foreach (Vertex loop in loops)
                {
                    foreach (Vertex vertex in Ring(loop))
                    {
                        if (normalX[vertex.inEdge] * normalY[vertex.outEdge] - normalY[vertex.inEdge] * normalX[vertex.outEdge] > -Epsilon)
                        {
                            continue;
                        }
                        foreach (Vertex edgeStart in Ring(loop))
                        {
                            double splitTime = SplitTime(vertex, edgeStart, time);
                            if (edgeStart != vertex && edgeStart != vertex.previous && splitTime < eventTime - Epsilon)
                            {
                                (eventTime, eventVertex, splitEdgeStart) = (Math.Max(splitTime, time), vertex, edgeStart);
                            }
                        }
                    }
                }
                if (eventVertex == null)
                {
                    loops.ForEach(loop => Finish(loop, time));
                    return;
                }
                time = eventTime;
                int node = Node(eventVertex.X(time), eventVertex.Y(time), time);
                loops.RemoveAll(loop => Ring(loop).Contains(eventVertex));
                if (splitEdgeStart == null)
                {
                    Vertex other = eventVertex.next;
                    Terminate(eventVertex, node);
                    Terminate(other, node);
                    Vertex merged = NewVertex(eventVertex.inEdge, other.outEdge, node, time);
                    Link(eventVertex.previous, merged);
                    Link(merged, other.next);
                    loops.Add(merged);
                }
                else
                {
                    Terminate(eventVertex, node);
                    Vertex left = NewVertex(eventVertex.inEdge, splitEdgeStart.outEdge, node, time);
                    Vertex right = NewVertex(splitEdgeStart.outEdge, eventVertex.outEdge, node, time);
                    Vertex edgeEnd = splitEdgeStart.next;
                    Link(eventVertex.previous, left);
                    Link(left, edgeEnd);
                    Link(splitEdgeStart, right);
                    Link(right, eventVertex.next);
                    loops.Add(left);
                    loops.Add(right);
                }
            }
        }

        // When the reflex vertex reaches the wavefront edge starting at edgeStart, within that edge's current ends.
        private double SplitTime(Vertex vertex, Vertex edgeStart, double time)
        {
            int edge = edgeStart.outEdge;
            double approach = normalX[edge] * vertex.velocityX + normalY[edge] * vertex.velocityY - 1;
            double hitTime = (offset[edge] - normalX[edge] * vertex.originX - normalY[edge] * vertex.originY) / approach;
            if (approach > -Epsilon || hitTime < time - Epsilon)
            {
                return double.MaxValue;
            }
            double edgeX = normalY[edge], edgeY = -normalX[edge];
            double fromStart = edgeX * (vertex.X(hitTime) - edgeStart.X(hitTime)) + edgeY * (vertex.Y(hitTime) - edgeStart.Y(hitTime));
            double toEnd = edgeX * (edgeStart.next.X(hitTime) - vertex.X(hitTime)) + edgeY * (edgeStart.next.Y(hitTime) - vertex.Y(hitTime));
            return fromStart > -Epsilon && toEnd > -Epsilon ? hitTime : double.MaxValue;
        }

        // A loop shrunk to nothing: its vertices end where they are and its edges are ridges.
        private void Finish(Vertex loop, double time)
        {
            List<Vertex> ring = Ring(loop);
            List<int> ends = ring.ConvertAll(vertex => Node(vertex.X(time), vertex.Y(time), time));
            for (int i = 0; i < ring.Count; i++)
            {
                Terminate(ring[i], ends[i]);
                AddArc(ends[i], ends[(i + 1) % ring.Count], ring[i].outEdge);
            }
        }

        private Vertex NewVertex(int inEdge, int outEdge, int node, double time)
        {
            Vertex vertex = new Vertex { inEdge = inEdge, outEdge = outEdge, node = node };
            double determinant = normalX[inEdge] * normalY[outEdge] - normalY[inEdge] * normalX[outEdge];
            if (Math.Abs(determinant) > 1e-9)
            {
                vertex.velocityX = (normalY[outEdge] - normalY[inEdge]) / determinant;
                vertex.velocityY = (normalX[inEdge] - normalX[outEdge]) / determinant;
            }
            else if (normalX[inEdge] * normalX[outEdge] + normalY[inEdge] * normalY[outEdge] > 0)
            {
                vertex.velocityX = normalX[inEdge];
                vertex.velocityY = normalY[inEdge];
            }
            vertex.originX = nodes[node][0] - vertex.velocityX * time;
            vertex.originY = nodes[node][1] - vertex.velocityY * time;
            return vertex;
        }

        private void Terminate(Vertex vertex, int node)
        {
            AddArc(vertex.node, node, vertex.inEdge);
            AddArc(vertex.node, node, vertex.outEdge);
        }

        //-------------- FACES --------------

        private void AddArc(int nodeA, int nodeB, int face)
        {
            if (nodeA != nodeB)
            {
                arcs.Add((Math.Min(nodeA, nodeB), Math.Max(nodeA, nodeB), face));
            }
        }

        // The face of an outline edge: the edge, then the skeleton arcs of that face from its end back to its start.
        private float3[] FacePolygon(int start, int end)
        {
            List<int> polygon = new List<int> { start, end };
            HashSet<(int, int, int)> used = new HashSet<(int, int, int)>();
            int current = end;
            while (current != start)
            {
                (int, int, int) arc = default;
                bool found = false;
                foreach ((int a, int b, int face) candidate in arcs)
                {
                    if (candidate.face == start && (candidate.a == current || candidate.b == current) && !used.Contains(candidate))
                    {
                        (arc, found) = (candidate, true);
                        break;
                    }
                }
                if (!found)
                {
                    break;
                }
                used.Add(arc);
                current = arc.Item1 == current ? arc.Item2 : arc.Item1;
                if (current != start)
                {
                    polygon.Add(current);
                }
            }
            return polygon.ConvertAll(node => new float3((float)nodes[node][0], (float)nodes[node][1], (float)nodes[node][2])).ToArray();
        }

        private int Node(double x, double y, double height)
        {
            int index = nodes.FindIndex(node => Math.Abs(node[0] - x) < 1e-4 && Math.Abs(node[1] - y) < 1e-4 && Math.Abs(node[2] - height) < 1e-4);
            if (index < 0)
            {
                nodes.Add(new double[] { x, y, height });
                index = nodes.Count - 1;
            }
            return index;
        }

        private static void Link(Vertex previous, Vertex next)
        {
            previous.next = next;
            next.previous = previous;
        }

        private static List<Vertex> Ring(Vertex loop)
        {
            List<Vertex> ring = new List<Vertex>();
            Vertex vertex = loop;
            do
            {
                ring.Add(vertex);
                vertex = vertex.next;
            }
            while (vertex != loop && ring.Count < 100000);
            return ring;
        }

        private static double Area(Vertex loop, double time)
        {
            List<Vertex> ring = Ring(loop);
            double area = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                area += ring[i].X(time) * ring[(i + 1) % ring.Count].Y(time) - ring[(i + 1) % ring.Count].X(time) * ring[i].Y(time);
            }
            return ring.Count < 3 ? 0 : area / 2;
        }
    }

    public class StraightSkeletonOutput
    {
        private readonly List<float3[]> polygons = new List<float3[]>();

        public int TotalPolygonCount => polygons.Count;

        public ReadOnlySpan<float3> this[int index] => polygons[index];

        internal void Add(float3[] polygon)
        {
            polygons.Add(polygon);
        }
    }
}

// Imported by IScpEntity.cs but nothing of it is used; the internal marker class lets `using` find the namespace.
namespace AggroBird.UnityExtend
{
    internal static class ImportedOnly
    {
    }
}
