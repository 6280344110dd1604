/*
 * Stateless helpers: comparisons with a tolerance, conversions between a 3D point and 2D plane
 * coordinates, plane and list utilities, event binding, and GetCreationString overloads that print
 * values as C# source literals. The comparison helpers share DEFAULT_EPSILON as their default
 * tolerance. The array and list printers call the scalar int and float printers, so every number
 * they print uses the invariant culture. Pop, Shuffle and ReorderToHaveFirstIndexAs change the
 * list they are given. SafeBind and SafeUnbind return a new delegate, which the caller must store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ByteCobra.Logging;
using UnityEngine;
using UnityEngine.Events;

// Small helpers and extension methods on Unity and System types used all over the project.
public static class UnityExtensions
{
    /// <summary>
    /// Absolute tolerance, used as the default by every epsilon and maxDistance parameter in this
    /// class.
    /// </summary>
    public const float DEFAULT_EPSILON = 0.0001f;

    //-------------- COMPARISONS --------------

    public static bool AlmostEqual(this float a, float b, float epsilon = DEFAULT_EPSILON)
    {
        // The bound is inclusive: with the default, 2 and 2.00005 count as equal.
        return Mathf.Abs(a - b) <= epsilon;
    }

    public static bool AlmostEqual(this Vector2 a, Vector2 b, float maxDistance = DEFAULT_EPSILON)
    {
        return Vector2.Distance(a, b) <= maxDistance;
    }

    public static bool AlmostEqual(this Vector3 a, Vector3 b, float maxDistance = DEFAULT_EPSILON)
    {
        // This is Euclidean distance, so the tolerance is a radius and not a per-axis limit:
        // (0,0,0) and (0.00008,0.00008,0) are about 0.000113 apart and are not equal, although
        // each axis is within 0.0001.
        return Vector3.Distance(a, b) <= maxDistance;
    }

    public static bool AlmostEqual(this Color a, Color b, float epsilon = DEFAULT_EPSILON)
    {
        // Each channel, alpha included, must be within epsilon on its own.
        return a.r.AlmostEqual(b.r, epsilon) && a.g.AlmostEqual(b.g, epsilon) && a.b.AlmostEqual(b.b, epsilon)
               && a.a.AlmostEqual(b.a, epsilon);
    }

    public static void AssertAlmostEqual(Vector3 a, Vector3 b, string message, float maxDistance = DEFAULT_EPSILON)
    {
        if (!a.AlmostEqual(b, maxDistance))
        {
            // Only logs the error; execution continues.
            Log.Error(message + " (" + a + " != " + b + ")");
        }
    }

    public static bool IsLessThan(this float a, float b, float epsilon = DEFAULT_EPSILON)
    {
        // True only when a is below b by more than epsilon, so 1.0 against 1.00005 gives false.
        return a < b - epsilon;
    }

    public static bool IsGreaterThan(this float a, float b, float epsilon = DEFAULT_EPSILON)
    {
        return a > b + epsilon;
    }

    public static bool IsOutside(this int value, int min, int max)
    {
        // Both bounds count as inside, so value == min or value == max returns false.
        return value < min || value > max;
    }

    public static int Mod(int value, int modulo)
    {
        // C# % keeps the sign of the dividend, so adding modulo moves the result into [0, modulo)
        // for a positive modulo: Mod(-1, 5) gives -1 % 5 = -1, then -1 + 5 = 4, then 4 % 5 = 4.
        return ((value % modulo) + modulo) % modulo;
    }

    //-------------- VECTORS --------------

    // (horizontalDirection, verticalDirection) are orthogonal (unit in the callers): the coordinates of point in the base
    // (origin, horizontalDirection, verticalDirection). ConvertIn3DBase is the inverse.
    public static Vector2 ConvertIn2DBase(this Vector3 point, Vector3 origin, Vector3 horizontalDirection, Vector3 verticalDirection)
    {
        Vector3 fromOrigin = point - origin;
        float horizontalSquared = Vector3.Dot(horizontalDirection, horizontalDirection);
        float verticalSquared = Vector3.Dot(verticalDirection, verticalDirection);
        // Dividing by the squared length keeps the result right for non-unit directions. With
        // horizontal (2,0,0) and an offset of (4,0,0), x = 8 / 4 = 2, and ConvertIn3DBase gives
        // back origin + 2 * (2,0,0). A zero-length direction yields 0 instead of dividing by zero.
        float x = horizontalSquared > 0 ? Vector3.Dot(fromOrigin, horizontalDirection) / horizontalSquared : 0f;
        float y = verticalSquared > 0 ? Vector3.Dot(fromOrigin, verticalDirection) / verticalSquared : 0f;
        return new Vector2(x, y);
    }

    public static Vector3 ConvertIn3DBase(this Vector2 point, Vector3 origin, Vector3 horizontalDirection, Vector3 verticalDirection)
    {
        return origin + horizontalDirection * point.x + verticalDirection * point.y;
    }

    public static bool IsOnSegment2D(this Vector2 point, Vector2 segmentStart, Vector2 segmentEnd, float epsilon = DEFAULT_EPSILON)
    {
        return GeometryHelper.Is2DPointOnSegment(point, segmentStart, segmentEnd, epsilon);
    }

    public static bool IsParallelTo(this Vector2 direction, Vector2 otherDirection, float epsilon = DEFAULT_EPSILON)
    {
        Vector2 a = direction.normalized;
        Vector2 b = otherDirection.normalized;
        // For unit vectors the 2D cross product is the sine of the angle between them, so epsilon
        // bounds that sine. Opposite directions count as parallel, and a zero vector normalizes to
        // zero and so counts as parallel to any direction.
        return Mathf.Abs(a.x * b.y - a.y * b.x) <= epsilon;
    }

    public static bool HasSameDirection(this Vector2 direction, Vector2 otherDirection, float epsilon = DEFAULT_EPSILON)
    {
        // The positive dot product rules out opposite directions, and a zero vector gives a dot of
        // 0, so it returns false.
        return direction.IsParallelTo(otherDirection, epsilon) && Vector2.Dot(direction, otherDirection) > 0;
    }

    public static Vector2 Clamp(this Vector2 vector, float min, float max)
    {
        // The same bounds apply to every component.
        return new Vector2(Mathf.Clamp(vector.x, min, max), Mathf.Clamp(vector.y, min, max));
    }

    public static Vector3 Clamp(this Vector3 vector, float min, float max)
    {
        return new Vector3(Mathf.Clamp(vector.x, min, max), Mathf.Clamp(vector.y, min, max), Mathf.Clamp(vector.z, min, max));
    }

    public static Vector3 Divide(this Vector3 vector, Vector3 divisor)
    {
        // Divides each component by its own divisor; a zero component follows float rules and
        // gives infinity or NaN.
        return new Vector3(vector.x / divisor.x, vector.y / divisor.y, vector.z / divisor.z);
    }

    //-------------- PLANES --------------

    // Direction of steepest descent inside the plane (zero for a horizontal plane).
    public static Vector3 GetMostDescendingVectorFromPlane(this Plane plane)
    {
        Vector3 normal = plane.normal;
        Vector3 down = Vector3.down;
        // Removes the normal part of down. For normal (0, 0.707, 0.707), Dot(down, normal) =
        // -0.707, so down + normal * 0.707 = (0, -0.5, 0.5), which normalizes to (0, -0.707,
        // 0.707).
        return (down - normal * Vector3.Dot(down, normal)).normalized;
    }

    public static void DebugPlane(this Plane plane, Vector3 center, Vector2 size, Color color, float duration)
    {
        Vector3 normal = plane.normal;
        // Crossing with up would give a near-zero vector when the normal is close to vertical, so
        // right is used once |normal.y| reaches 0.99.
        Vector3 horizontal = Vector3.Cross(normal, Mathf.Abs(normal.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
        Vector3 vertical = Vector3.Cross(normal, horizontal).normalized;
        // size.x spans the horizontal axis and size.y the vertical one, half on each side of
        // center.
        Vector3 halfHorizontal = horizontal * (size.x / 2f);
        Vector3 halfVertical = vertical * (size.y / 2f);
        Vector3 corner0 = center - halfHorizontal - halfVertical;
        Vector3 corner1 = center + halfHorizontal - halfVertical;
        Vector3 corner2 = center + halfHorizontal + halfVertical;
        Vector3 corner3 = center - halfHorizontal + halfVertical;
        Debug.DrawLine(corner0, corner1, color, duration);
        Debug.DrawLine(corner1, corner2, color, duration);
        Debug.DrawLine(corner2, corner3, color, duration);
        Debug.DrawLine(corner3, corner0, color, duration);
        // Also draws the normal as a line from the center.
        Debug.DrawLine(center, center + normal, color, duration);
    }

    //-------------- LISTS --------------

    public static T Pop<T>(this List<T> list)
    {
        // On an empty list the index is -1, so the indexer throws ArgumentOutOfRangeException.
        T last = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
        return last;
    }

    public static void Shuffle<T>(this List<T> list)
    {
        // Fisher–Yates shuffle from the end. The int Random.Range excludes its maximum, so i + 1
        // lets the element at i stay in place. It draws from UnityEngine.Random's global state.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    public static bool HasCommonElement<T>(this List<T> list, List<T> otherList)
    {
        foreach (T element in list)
        {
            // Contains uses default equality, so the cost grows with the product of the two list
            // sizes.
            if (otherList.Contains(element))
            {
                return true;
            }
        }

        return false;
    }

    // Rotates the list in place so that the element at firstIndex comes first, keeping the cyclic order.
    public static void ReorderToHaveFirstIndexAs<T>(this List<T> list, int firstIndex)
    {
        if (list.Count == 0)
        {
            return;
        }

        // Mod accepts negative or too large indices: for [a,b,c,d] and firstIndex -1, start is 3
        // and the result is [d,a,b,c].
        int start = Mod(firstIndex, list.Count);
        // Building a separate list avoids overwriting items in place before they have been read.
        List<T> rotated = new List<T>(list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            rotated.Add(list[(start + i) % list.Count]);
        }

        list.Clear();
        list.AddRange(rotated);
    }

    public static List<TChild> ConvertToChildList<TParent, TChild>(this List<TParent> list) where TChild : TParent
    {
        List<TChild> children = new List<TChild>(list.Count);
        foreach (TParent element in list)
        {
            // An element whose runtime type is not TChild throws InvalidCastException.
            children.Add((TChild)element);
        }

        return children;
    }

    //-------------- COLORS AND TEXTURES --------------

    public static List<Color> GetRandomColorSequence(int count)
    {
        List<Color> colors = new List<Color>();
        for (int i = 0; i < count; i++)
        {
            // Each colour channel is uniform in [0,1], and alpha is 1. A count of zero or less
            // gives an empty list.
            colors.Add(new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), 1f));
        }

        return colors;
    }

    // A new texture of the same size and format holding the same pixels.
    public static Texture2D Copy(this Texture2D texture)
    {
        // The copy has no mipmaps, even if the source has them.
        Texture2D copy = new Texture2D(texture.width, texture.height, texture.format, false);
        // GetPixels needs the source texture to be readable on the CPU.
        copy.SetPixels(texture.GetPixels());
        copy.Apply();
        return copy;
    }

    //-------------- EVENTS AND OBJECTS --------------

    public static Action SafeBind(Action action, Action listener)
    {
        // Removing first means a listener bound twice is still called once. Delegates are
        // immutable, so the caller must assign the returned value back.
        action -= listener;
        action += listener;
        return action;
    }

    public static Action SafeUnbind(Action action, Action listener)
    {
        // Removing a listener that is absent changes nothing; removing the last one returns null.
        action -= listener;
        return action;
    }

    public static void RebindListener(this UnityEvent unityEvent, UnityAction listener)
    {
        // RemoveAllListeners clears only listeners added from code, not persistent ones set in the
        // Inspector.
        unityEvent.RemoveAllListeners();
        unityEvent.AddListener(listener);
    }

    public static void EnableColliders(this GameObject gameObject, bool isEnabled, bool dynamicRecursive = false)
    {
        // The recursive search includes the object's own colliders and, by default, skips inactive
        // children.
        Collider[] colliders = dynamicRecursive ? gameObject.GetComponentsInChildren<Collider>() : gameObject.GetComponents<Collider>();
        foreach (Collider collider in colliders)
        {
            collider.enabled = isEnabled;
        }
    }

    //-------------- CODE GENERATION --------------

    public static string GetCreationString(this int value)
    {
        // The invariant culture keeps the output independent of the machine's locale.
        return value.ToString(CultureInfo.InvariantCulture);
    }

    public static string GetCreationString(this float value)
    {
        // "R" keeps enough digits for the value to parse back exactly, and the "f" suffix makes it
        // a float literal: 0.5f prints as "0.5f" and 1e-7f as "1E-07f".
        return value.ToString("R", CultureInfo.InvariantCulture) + "f";
    }

    public static string GetCreationString(this string value)
    {
        if (value == null)
        {
            return "null";
        }

        // Backslashes are doubled first, so the backslashes added for quotes and newlines are not
        // doubled again: a"b becomes "a\"b".
        return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\"";
    }

    public static string GetCreationString(this Vector2[] values)
    {
        if (values == null)
        {
            return "null";
        }

        List<string> elements = new List<string>();
        foreach (Vector2 value in values)
        {
            elements.Add("new Vector2(" + value.x.GetCreationString() + ", " + value.y.GetCreationString() + ")");
        }

        return "new Vector2[] { " + string.Join(", ", elements) + " }";
    }

    public static string GetCreationString(this float[] values)
    {
        if (values == null)
        {
            return "null";
        }

        List<string> elements = new List<string>();
        foreach (float value in values)
        {
            elements.Add(value.GetCreationString());
        }

        return "new float[] { " + string.Join(", ", elements) + " }";
    }

    public static string GetCreationString(this int[] values)
    {
        if (values == null)
        {
            return "null";
        }

        List<string> elements = new List<string>();
        foreach (int value in values)
        {
            elements.Add(value.GetCreationString());
        }

        return "new int[] { " + string.Join(", ", elements) + " }";
    }

    public static string GetCreationString(this List<int> values)
    {
        if (values == null)
        {
            return "null";
        }

        List<string> elements = new List<string>();
        foreach (int value in values)
        {
            elements.Add(value.GetCreationString());
        }

        return "new List<int> { " + string.Join(", ", elements) + " }";
    }

    public static string GetClassCreationString(this object value, string fieldsCreation)
    {
        // GetType().Name is the runtime type's short name without its namespace. fieldsCreation is
        // inserted as given, after a newline.
        return "new " + value.GetType().Name + "(\n" + fieldsCreation + ")";
    }
}
