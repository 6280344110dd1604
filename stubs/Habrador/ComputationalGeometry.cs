// Stand-in for Habrador's Computational Geometry (Habrador_Computational_Geometry: MyVector2, Normalizer2, GreinerHormann), outside code not available here.
using System;
using System.Collections.Generic;
using Clipper2Lib;
using UnityEngine;

namespace Habrador_Computational_Geometry
{
    public struct MyVector2
    {
        public float x;
        public float y;

        public MyVector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public MyVector2 Normalized()
        {
            float length = MathF.Sqrt(x * x + y * y);
            return length > 0f ? new MyVector2(x / length, y / length) : new MyVector2(0f, 0f);
        }

        public bool AlmostEqual(MyVector2 other, float tolerance = 0.00001f)
        {
            return MathF.Abs(x - other.x) <= tolerance && MathF.Abs(y - other.y) <= tolerance;
        }

        public static MyVector2 operator +(MyVector2 a, MyVector2 b)
        {
            return new MyVector2(a.x + b.x, a.y + b.y);
        }

        public static MyVector2 operator -(MyVector2 a, MyVector2 b)
        {
            return new MyVector2(a.x - b.x, a.y - b.y);
        }

        public static MyVector2 operator -(MyVector2 a)
        {
            return new MyVector2(-a.x, -a.y);
        }

        public static MyVector2 operator *(MyVector2 a, float s)
        {
            return new MyVector2(a.x * s, a.y * s);
        }

        public static MyVector2 operator *(float s, MyVector2 a)
        {
            return new MyVector2(a.x * s, a.y * s);
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }

    public static class MyVectorConversions
    {
        public static MyVector2 ToMyVector2(this Vector2 v)
        {
            return new MyVector2(v.x, v.y);
        }

        public static Vector2 ToVector2(this MyVector2 v)
        {
            return new Vector2(v.x, v.y);
        }
    }

    // Maps points into the unit square (offset by the bounding box minimum, divided by its largest side) and back.
    public class Normalizer2
    {
        private readonly float minX;
        private readonly float minY;
        private readonly float scale;

        public Normalizer2(List<MyVector2> points)
        {
            if (points == null || points.Count == 0)
            {
                scale = 1f;
                return;
            }
            minX = float.MaxValue;
            minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            foreach (MyVector2 p in points)
            {
                minX = MathF.Min(minX, p.x);
                minY = MathF.Min(minY, p.y);
                maxX = MathF.Max(maxX, p.x);
                maxY = MathF.Max(maxY, p.y);
            }
            scale = MathF.Max(maxX - minX, maxY - minY);
            if (scale <= 0f)
            {
                scale = 1f;
            }
        }

        public MyVector2 Normalize(MyVector2 p)
        {
            return new MyVector2((p.x - minX) / scale, (p.y - minY) / scale);
        }

        public MyVector2 UnNormalize(MyVector2 p)
        {
            return new MyVector2(p.x * scale + minX, p.y * scale + minY);
        }

        public List<MyVector2> Normalize(List<MyVector2> points)
        {
            return points.ConvertAll(Normalize);
        }

        public List<MyVector2> UnNormalize(List<MyVector2> points)
        {
            return points.ConvertAll(UnNormalize);
        }
    }

    public enum BooleanOperation
    {
        INTERSECTION,
        DIFFERENCE
    }

    public static class GreinerHormann
    {
        // The clip is done by the Clipper2 package (non-zero fill), in doubles kept to 8 decimals.
        // The only caller (ScpPolygonClipper) passes true after normalizing both polygons into the unit square and
        // checking them for degeneracies: the flag says the input is normalized; the result does not depend on it.
        // Result: one point list per output ring (outer rings and, where the clip cuts a hole, hole rings).
        public static List<List<MyVector2>> ClipPolygons(List<MyVector2> poly, List<MyVector2> clipPoly, BooleanOperation booleanOperation, bool inputIsNormalized)
        {
            PathsD subject = new PathsD { ToPath(poly) };
            PathsD clip = new PathsD { ToPath(clipPoly) };
            ClipType clipType = booleanOperation == BooleanOperation.INTERSECTION ? ClipType.Intersection : ClipType.Difference;
            PathsD solution = Clipper.BooleanOp(clipType, subject, clip, FillRule.NonZero, 8);

            List<List<MyVector2>> result = new List<List<MyVector2>>();
            foreach (PathD path in solution)
            {
                List<MyVector2> polygon = new List<MyVector2>(path.Count);
                foreach (PointD point in path)
                {
                    polygon.Add(new MyVector2((float)point.x, (float)point.y));
                }
                result.Add(polygon);
            }
            return result;
        }

        private static PathD ToPath(List<MyVector2> points)
        {
            PathD path = new PathD(points.Count);
            foreach (MyVector2 p in points)
            {
                path.Add(new PointD(p.x, p.y));
            }
            return path;
        }
    }

    public static class _Geometry
    {
        // True when p lies to the left of the directed line a -> b (or on it): the 2D cross product (b - a) x (p - a) is not negative.
        public static bool IsPointLeftOfVector(MyVector2 a, MyVector2 b, MyVector2 p)
        {
            float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
            return cross >= 0f;
        }
    }
}
