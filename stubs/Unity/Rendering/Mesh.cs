// Stand-in for UnityEngine.Mesh (Unity engine, not available outside the editor): vertex data kept in arrays, nothing uploaded.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector4[] _tangents = new Vector4[0];
        private Color[] _colors = new Color[0];
        private readonly Vector4[][] _uvs = new Vector4[8][];
        private readonly List<int[]> _subMeshes = new List<int[]> { new int[0] };
        private Bounds _bounds;

        public Mesh()
        {
            name = "";
            for (int i = 0; i < _uvs.Length; i++)
            {
                _uvs[i] = new Vector4[0];
            }
        }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public int vertexCount => _vertices.Length;

        public Bounds bounds
        {
            get => _bounds;
            set => _bounds = value;
        }

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                // With indexFormat UInt16 this setter puts no cap on the vertex count, whereas
                // Unity refuses more than 65535 vertices in that format.
                Vector3[] v = value ?? new Vector3[0];
                int maxIndex = MaxIndex();
                if (maxIndex >= v.Length)
                {
                    Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                    return;
                }
                if (v.Length != _vertices.Length)
                {
                    // other channels no longer match the vertex count
                    _normals = new Vector3[0];
                    _tangents = new Vector4[0];
                    _colors = new Color[0];
                    for (int i = 0; i < _uvs.Length; i++)
                    {
                        _uvs[i] = new Vector4[0];
                    }
                }
                _vertices = (Vector3[])v.Clone();
            }
        }

        public Vector3[] normals
        {
            get => (Vector3[])_normals.Clone();
            set { if (CheckChannel(value?.Length ?? 0, "normals")) _normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector4[] tangents
        {
            get => (Vector4[])_tangents.Clone();
            set { if (CheckChannel(value?.Length ?? 0, "tangents")) _tangents = value == null ? new Vector4[0] : (Vector4[])value.Clone(); }
        }

        public Color[] colors
        {
            get => (Color[])_colors.Clone();
            set { if (CheckChannel(value?.Length ?? 0, "colors")) _colors = value == null ? new Color[0] : (Color[])value.Clone(); }
        }

        public Vector2[] uv { get => GetUV2(0); set => SetUV2(0, value, "uv"); }
        public Vector2[] uv2 { get => GetUV2(1); set => SetUV2(1, value, "uv2"); }
        public Vector2[] uv3 { get => GetUV2(2); set => SetUV2(2, value, "uv3"); }
        public Vector2[] uv4 { get => GetUV2(3); set => SetUV2(3, value, "uv4"); }
        public Vector2[] uv5 { get => GetUV2(4); set => SetUV2(4, value, "uv5"); }
        public Vector2[] uv6 { get => GetUV2(5); set => SetUV2(5, value, "uv6"); }
        public Vector2[] uv7 { get => GetUV2(6); set => SetUV2(6, value, "uv7"); }
        public Vector2[] uv8 { get => GetUV2(7); set => SetUV2(7, value, "uv8"); }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            Vector4[] data = new Vector4[uvs?.Count ?? 0];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = new Vector4(uvs[i].x, uvs[i].y, 0f, 0f);
            }
            SetUVChannel(channel, data);
        }

        public void SetUVs(int channel, List<Vector3> uvs)
        {
            Vector4[] data = new Vector4[uvs?.Count ?? 0];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = new Vector4(uvs[i].x, uvs[i].y, uvs[i].z, 0f);
            }
            SetUVChannel(channel, data);
        }

        public void SetUVs(int channel, List<Vector4> uvs)
        {
            SetUVChannel(channel, uvs == null ? new Vector4[0] : uvs.ToArray());
        }

        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] sub in _subMeshes)
                {
                    all.AddRange(sub);
                }
                return all.ToArray();
            }
            set
            {
                int[] t = value ?? new int[0];
                if (!CheckIndices(t))
                {
                    return;
                }
                _subMeshes.Clear();
                _subMeshes.Add((int[])t.Clone());
                RecalculateBounds();
            }
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            // Nothing in this class adds a second submesh: there is no subMeshCount to raise, and
            // construction, Clear and the triangles setter leave one entry. So only submesh 0
            // passes here, while Unity accepts any index below a subMeshCount the caller can
            // raise.
            if (submesh < 0 || submesh >= _subMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            int[] t = (int[])(triangles ?? new int[0]).Clone();
            for (int i = 0; i < t.Length; i++)
            {
                t[i] += baseVertex;
            }
            if (!CheckIndices(t))
            {
                return;
            }
            _subMeshes[submesh] = t;
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            SetTriangles(triangles?.ToArray(), submesh, calculateBounds, baseVertex);
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= _subMeshes.Count)
            {
                Debug.LogError("Failed getting triangles. Submesh index is out of bounds.");
                return new int[0];
            }
            return (int[])_subMeshes[submesh].Clone();
        }

        /// <summary>
        /// keepVertexLayout is ignored: every channel is emptied and the bounds are reset whatever
        /// its value.
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _tangents = new Vector4[0];
            _colors = new Color[0];
            for (int i = 0; i < _uvs.Length; i++)
            {
                _uvs[i] = new Vector4[0];
            }
            _subMeshes.Clear();
            _subMeshes.Add(new int[0]);
            _bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = _vertices[0];
            Vector3 max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            _bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Per vertex: the sum of the (area-weighted) face normals of the triangles using it, normalised.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[_vertices.Length];
            foreach (int[] sub in _subMeshes)
            {
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    int a = sub[i], b = sub[i + 1], c = sub[i + 2];
                    Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                    n[a] += face;
                    n[b] += face;
                    n[c] += face;
                }
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            _normals = n;
        }

        // Per vertex tangent along +u in the triangle plane, w = handedness of the (tangent, bitangent, normal) basis.
        public void RecalculateTangents()
        {
            int count = _vertices.Length;
            Vector3[] tan = new Vector3[count];
            Vector3[] bitan = new Vector3[count];
            Vector4[] uvs = _uvs[0];
            if (uvs.Length == count)
            {
                foreach (int[] sub in _subMeshes)
                {
                    for (int i = 0; i + 2 < sub.Length; i += 3)
                    {
                        int a = sub[i], b = sub[i + 1], c = sub[i + 2];
                        Vector3 e1 = _vertices[b] - _vertices[a];
                        Vector3 e2 = _vertices[c] - _vertices[a];
                        float s1 = uvs[b].x - uvs[a].x, t1 = uvs[b].y - uvs[a].y;
                        float s2 = uvs[c].x - uvs[a].x, t2 = uvs[c].y - uvs[a].y;
                        float det = s1 * t2 - s2 * t1;
                        if (Mathf.Abs(det) < 1e-12f)
                        {
                            continue;
                        }
                        float r = 1f / det;
                        Vector3 sdir = (e1 * t2 - e2 * t1) * r;
                        Vector3 tdir = (e2 * s1 - e1 * s2) * r;
                        tan[a] += sdir; tan[b] += sdir; tan[c] += sdir;
                        bitan[a] += tdir; bitan[b] += tdir; bitan[c] += tdir;
                    }
                }
            }
            Vector3[] nrm = _normals.Length == count ? _normals : null;
            Vector4[] result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 n = nrm != null ? nrm[i] : Vector3.zero;
                Vector3 t = tan[i] - n * Vector3.Dot(n, tan[i]);
                if (Vector3.Dot(t, t) < 1e-12f)
                {
                    t = Mathf.Abs(n.x) < 0.9f ? Vector3.Cross(n, Vector3.right) : Vector3.Cross(n, Vector3.up);
                    if (Vector3.Dot(t, t) < 1e-12f)
                    {
                        t = Vector3.right;
                    }
                }
                t = t.normalized;
                float w = Vector3.Dot(Vector3.Cross(n, t), bitan[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            _tangents = result;
        }

        /// <summary>
        /// Unlike Unity, which reorders the vertex and index data, this leaves every array as it
        /// is.
        /// </summary>
        public void Optimize()
        {
        }

        internal Mesh HostCopy()
        {
            Mesh copy = new Mesh();
            copy.name = name;
            copy._vertices = (Vector3[])_vertices.Clone();
            copy._normals = (Vector3[])_normals.Clone();
            copy._tangents = (Vector4[])_tangents.Clone();
            copy._colors = (Color[])_colors.Clone();
            for (int i = 0; i < _uvs.Length; i++)
            {
                copy._uvs[i] = (Vector4[])_uvs[i].Clone();
            }
            copy._subMeshes.Clear();
            foreach (int[] sub in _subMeshes)
            {
                copy._subMeshes.Add((int[])sub.Clone());
            }
            copy._bounds = _bounds;
            copy.indexFormat = indexFormat;
            return copy;
        }

        // Read-only views for the physics stand-in (no copies).
        internal Vector3[] HostVertices => _vertices;
        internal List<int[]> HostSubMeshes => _subMeshes;

        private Vector2[] GetUV2(int channel)
        {
            Vector4[] src = _uvs[channel];
            Vector2[] result = new Vector2[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                result[i] = new Vector2(src[i].x, src[i].y);
            }
            return result;
        }

        private void SetUV2(int channel, Vector2[] value, string what)
        {
            Vector2[] src = value ?? new Vector2[0];
            if (!CheckChannel(src.Length, what))
            {
                return;
            }
            Vector4[] data = new Vector4[src.Length];
            for (int i = 0; i < src.Length; i++)
            {
                data[i] = new Vector4(src[i].x, src[i].y, 0f, 0f);
            }
            _uvs[channel] = data;
        }

        private void SetUVChannel(int channel, Vector4[] data)
        {
            if (channel < 0 || channel >= _uvs.Length)
            {
                Debug.LogError("The uv channel index must be between 0 and 7.");
                return;
            }
            if (CheckChannel(data.Length, "uv"))
            {
                _uvs[channel] = data;
            }
        }

        private bool CheckChannel(int length, string what)
        {
            if (length != 0 && length != _vertices.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return false;
            }
            return true;
        }

        private bool CheckIndices(int[] t)
        {
            if (t.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int index in t)
            {
                if (index < 0 || index >= _vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + t.Length + ", VertexCount: " + _vertices.Length);
                    return false;
                }
            }
            return true;
        }

        private int MaxIndex()
        {
            int max = -1;
            foreach (int[] sub in _subMeshes)
            {
                foreach (int index in sub)
                {
                    if (index > max)
                    {
                        max = index;
                    }
                }
            }
            return max;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}
