/*
 * Builds Unity meshes for tile surfaces and puts them on GameObjects. GenerateMeshData turns a
 * TileMesh into a MeshData, either from each visible mesh brick of its surfaces or, for unified
 * filling, from its single surface. CreateSurfaceFace cuts each surface against truncating and
 * intersecting surfaces, triangulates the pieces and can densify them, then appends vertices, uv8
 * border flags, offset triangle indices and texturer UVs to shared lists. GenerateTileMesh applies
 * one MeshData to its own object, while GenerateAndMergeTileMeshesInParent merges several into
 * one; meshes come from and go back to ScpObjectPooler, and data over MaxMeshVertexCount vertices
 * is split across child objects whose names start with "Mesh". Surface fillers are created lazily
 * as components on this object and cached per filling type.
 */
using ByteCobra.Logging;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TileMeshBuilder : MonoBehaviour
{
    /// <summary>
    /// 65534 keeps each mesh under the 65535-vertex ceiling of Unity's default 16-bit index format;
    /// CreateMeshFromData never changes the index format, so PrepareMesh must reject or split
    /// larger inputs.
    /// </summary>
    private const int MaxMeshVertexCount = 65534;

    // region Builder Data
    private Dictionary<ESurfaceFillingType, ScpSurfaceFiller> surfaceFillers = new Dictionary<ESurfaceFillingType, ScpSurfaceFiller>();

    // region data
    [SerializeField] private float heightScale = 0.2f;
    /// <summary>
    /// A geometry-data vertex height is the raw height times heightScale plus this offset; with
    /// both at 0.2, a raw height of 1 gives 0.2 + 0.2 = 0.4. The height only moves the vertex when
    /// shouldAddHeightFromGeometryData is set.
    /// </summary>
    [SerializeField] private float heightDefaultOffset = 0.2f;
    /// <summary>
    /// When set, GetComplexPolygonDataFromSurface reverses the geometry-data index list, which
    /// flips the winding of every triangle.
    /// </summary>
    [SerializeField] private bool shouldReverseGeometryDataTriangles = true;
    /// <summary>
    /// When false, GetComplexPolygonDataFromSurfaceWithCutting ignores any geometry data ID and
    /// uses the plain surface triangulation.
    /// </summary>
    [SerializeField] private bool shouldUseGeometryData = true;
    /// <summary>
    /// Global switch combined with the per-call densify flag in GetSimplePolygonDataFromSurface;
    /// false turns densifying off for every surface.
    /// </summary>
    [SerializeField] private bool _shouldDensifyTriangulation = true;
    /// <summary>
    /// Edge length limit handed to GeometryHelper.DensifyTriangulationOnEdgeLength when a
    /// triangulation is densified.
    /// </summary>
    [SerializeField] private float _maxEdgeLength = 0.5f;

    /// <summary>
    /// Fallback material, used when a tile mesh has no resolvable material and when MergeMeshDatas
    /// is given an empty list.
    /// </summary>
    [SerializeField] private Material textureMat;

    /// <summary>
    /// When true, GetComplexPolygonDataFromSurface offsets each geometry-data vertex along the
    /// surface normal by its computed height.
    /// </summary>
    [SerializeField] private bool shouldAddHeightFromGeometryData = false;

    /// <summary>
    /// Get TileMeshBuilder Ref
    /// </summary>
    /// <returns></returns>
    public static TileMeshBuilder GetRef()
    {
        return ScpSingletonManager.FindMBSingletonRef<TileMeshBuilder>(true);
    }

    public List<ScpSurfaceFiller> GetSurfaceFillers()
    {
        // The cached fillers are copied into a new list, so adding or removing entries there
        // leaves the cache unchanged; the filler components themselves are shared.
        return new List<ScpSurfaceFiller>(surfaceFillers.Values);
    }

    // endregion
    public ScpSurfaceFiller GetSurfaceFillerOfType(ESurfaceFillingType type)
    {
        // Creates and caches a filler the first time a type is asked for; later calls return the
        // same component. Types without a case in CreateSurfaceFillerOfType give null on every
        // call, since nothing gets cached for them.
        if (surfaceFillers.ContainsKey(type))
            return surfaceFillers[type];
        return CreateSurfaceFillerOfType(type);
    }

    public ScpSurfaceFiller CreateSurfaceFillerOfType(ESurfaceFillingType type)
    {
        ScpSurfaceFiller filler = null;
        // Each filler is added as a component on this builder's GameObject; a type not listed here
        // leaves filler null.
        switch (type)
        {
            case ESurfaceFillingType.STANDARD_BRICK:
                filler = gameObject.AddComponent<ScpStandardBrickFiller>();
                break;
            case ESurfaceFillingType.DRY_STONE:
                filler = gameObject.AddComponent<ScpDryStoneFiller>();
                break;
            case ESurfaceFillingType.UNIFIED:
                filler = gameObject.AddComponent<ScpUnifiedSurfaceFiller>();
                break;
            case ESurfaceFillingType.ROW_BRICK:
                filler = gameObject.AddComponent<ScpRowBrickFiller>();
                break;
            case ESurfaceFillingType.RAW:
                filler = gameObject.AddComponent<ScpRawSurfaceFiller>();
                break;
        }

        // Only a created filler is cached. Because AddSurfaceFiller overwrites, calling this
        // directly for a type already cached adds another component and replaces the entry with
        // it.
        if (filler != null)
            AddSurfaceFiller(type, filler);
        
        return filler;
    }

    public void AddSurfaceFiller(ESurfaceFillingType type, ScpSurfaceFiller filler)
    {
        // Overwrites any filler already held for the type instead of throwing as Dictionary.Add
        // would on a duplicate key.
        if (surfaceFillers.ContainsKey(type))
            surfaceFillers[type] = filler;
        else
            surfaceFillers.Add(type, filler);
    }

    public void RemoveSurfaceFiller(ESurfaceFillingType type)
    {
        // Drops only the cache entry; the component stays on the GameObject, and the next
        // GetSurfaceFillerOfType call for the type adds a new one.
        if (surfaceFillers.ContainsKey(type))
            surfaceFillers.Remove(type);
    }

    public bool GetShouldAddHeightFromGeometryData()
    {
        return shouldAddHeightFromGeometryData;
    }
    
    public void SetShouldAddHeightFromGeometryData(bool value)
    {
        this.shouldAddHeightFromGeometryData = value;
    }

    public bool GetShouldUseGeometryData()
    {
        return shouldUseGeometryData;
    }

    public void SetShouldReverseTriangles(bool value)
    {
        this.shouldReverseGeometryDataTriangles = value;
    }

    public void RebuildAllTileMeshes(int geometryDataParamID = -1, bool bDebug = false)
    {
        // Multi-surface meshes rebuild themselves through ForceMeshGeneration before the
        // standalone tile meshes are handled below.
        List<ScpMultiSurfaceMesh> multiSurfaceMeshes = FindObjectsOfType<ScpMultiSurfaceMesh>().ToList();
        foreach (ScpMultiSurfaceMesh multiSurfaceMesh in multiSurfaceMeshes)
        {
            multiSurfaceMesh.ForceMeshGeneration();
        }

        // only tile meshes that are not part of a multi surface mesh
        List<TileMesh> tileMeshes = FindObjectsOfType<TileMesh>().ToList();
        tileMeshes.ForEach(tileMesh =>
        {
            // GetComponentInParent also checks the tile mesh's own GameObject, so a TileMesh on or
            // under a ScpMultiSurfaceMesh is skipped here, having been rebuilt above.
            if (tileMesh.GetComponentInParent<ScpMultiSurfaceMesh>() != null) return;
            GenerateTileMesh(tileMesh, geometryDataParamID, bDebug);
        });
    }

    public void GenerateAndMergeTileMeshesInParent(List<TileMesh> tileMeshes, GameObject parentToMergeMeshIn, int geometryDataParamID = -1, bool bDebug = false)
    {
        ScpProfiler.StartMeasurement("Generate Mesh Data");
        List<MeshData> meshDataList = new List<MeshData>();
        tileMeshes.ForEach(tileMesh =>
        {
            MeshData meshData = GenerateMeshData(tileMesh, geometryDataParamID, bDebug);
            // Tile meshes whose data fails the checks in GenerateMeshData are left out of the
            // merge instead of stopping it.
            if (meshData == null) return;
            meshDataList.Add(meshData);
        });
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("Merge Mesh Data");
        // Indices are rebased so the merged triangles point into the combined vertex list; see
        // MergeMeshDatas.
        MeshData mergedMeshData = MergeMeshDatas(meshDataList);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("Apply Mesh Data");
        // Splitting is allowed by default, so a merge over MaxMeshVertexCount vertices ends up as
        // several "Mesh" child objects of the parent instead of failing.
        ApplyMeshDataOnGameObject(parentToMergeMeshIn, mergedMeshData.vertices.ToArray(), mergedMeshData.triangles.ToArray(), mergedMeshData.uv.ToArray(), mergedMeshData.uv8.ToArray(), mergedMeshData.material);
        ScpProfiler.EndCurrentMeasurement();
    }

    private Mesh[] PrepareMesh(Vector3[] vertices, int[] triangles, Vector2[] uvs, Vector2[] uv8, bool allowSplitting, string meshName = "tilemesh")
    {
        // Over the limit, the data is either rejected (logged, null returned, and the caller
        // leaves the object untouched) or split; at or under it, a single pooled mesh is built.
        if(vertices.Length > MaxMeshVertexCount)
        {
            if(!allowSplitting)
            {
                Log.Error("The mesh data is too large to be processed " + vertices.Length + " vertices");
                return null;
            }
            else
            {
                return SplitAndPrepareMeshes(vertices, triangles, uvs, uv8, meshName);
            }
        }

        Mesh mesh = CreateMeshFromData(vertices, triangles, uvs, uv8, meshName);
        // Mesh Application
        return new Mesh[] {mesh};
    }

    private Mesh[] SplitAndPrepareMeshes(Vector3[] vertices, int[] triangles, Vector2[] uvs, Vector2[] uv8, string meshName)
    {
        List<Mesh> meshes = new List<Mesh>();
        List<Vector3> splitVertices = new List<Vector3>();
        List<Vector2> splitUvs = new List<Vector2>();
        List<Vector2> splitUv8 = new List<Vector2>();
        List<int> splitTriangles = new List<int>();
        // Splitting unwelds the mesh: each triangle gets three fresh vertices copied through its
        // indices, so chunks never share vertices and each chunk's index list simply counts up
        // from 0.
        for (int i = 0; i < triangles.Length; i += 3)
        {
            // if the new triangle count is superior to the max vertex count, apply the mesh and reset mesh data
            if (splitVertices.Count + 3 > MaxMeshVertexCount)
            {
                // A chunk is flushed once it holds 65532 vertices, because 65532 + 3 exceeds
                // 65534; each full chunk therefore carries 21844 triangles.
                Mesh mesh = CreateMeshFromData(splitVertices.ToArray(), splitTriangles.ToArray(), splitUvs.ToArray(), splitUv8.ToArray(), meshName);

                meshes.Add(mesh);

                splitVertices.Clear();
                splitUvs.Clear();
                splitUv8.Clear();
                splitTriangles.Clear();
            }

            for (int j = 0; j < 3; j++)
            {
                // uvs and uv8 are read with the same index as vertices, so both need an entry for
                // every index the triangles reference.
                int vertexIndex = triangles[i + j];
                splitVertices.Add(vertices[vertexIndex]);
                splitUvs.Add(uvs[vertexIndex]);
                splitUv8.Add(uv8[vertexIndex]);
                // The new index is the position of the vertex just copied, so indices in a chunk
                // run 0, 1, 2, 3 and so on.
                splitTriangles.Add(splitVertices.Count - 1);
            }
        }

        // Flushes the last partial chunk; with no triangles at all, the returned array is empty.
        if (splitTriangles.Count > 0)
        {
            Mesh mesh = CreateMeshFromData(splitVertices.ToArray(), splitTriangles.ToArray(), splitUvs.ToArray(), splitUv8.ToArray(), meshName);

            meshes.Add(mesh);
        }

        return meshes.ToArray();
    }

    public Mesh CreateMeshFromData(MeshData meshData, string meshName)
    {
        // uv8 may be null here; the array overload then leaves the uv8 channel unset.
        return CreateMeshFromData(meshData.vertices.ToArray(), meshData.triangles.ToArray(), meshData.uv.ToArray(), meshData.uv8?.ToArray(), meshName);
    }

    public Mesh CreateMeshFromData(Vector3[] vertices, int[] triangles, Vector2[] uvs, Vector2[] uv8, string meshName)
    {
        // If the pool yields no mesh, null is returned and no data is set.
        Mesh mesh = ScpObjectPooler.Get<Mesh>();
        
        if (mesh == null) return null;

        // Clear drops whatever vertex and index data a reused mesh still holds before new data is
        // assigned.
        mesh.Clear();
        string pooledName = meshName;
        // The name gets suffixes based on the pooled mesh's old name; meshes handed back by this
        // class were renamed with "_disposed" first, so they come back as meshName plus
        // "_recycled".
        if(mesh.name.Contains("Instance"))
            pooledName += "_instance";

        if(mesh.name.Contains("disposed"))
            pooledName += "_recycled";

        mesh.name = pooledName;
        // Vertices are assigned before triangles so Unity checks the indices against the new
        // vertex count; uv needs one entry per vertex.
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uvs;
        // normals are recalculated from the triangles
        mesh.RecalculateNormals();
        // Tangents come after normals because Unity derives them from the normals and the first UV
        // channel; bounds are then fitted to the new vertices.
        mesh.RecalculateTangents();
        mesh.RecalculateBounds();

        // uv8 is set only when it is non-null and has one entry per vertex; otherwise that channel
        // stays empty after Clear.
        if (uv8 != null && uv8.Length == vertices.Length)
        {
            mesh.uv8 = uv8;
        }
        
        return mesh;
    }

    public void ApplyMeshDataOnGameObject(GameObject obj, Vector3[] vertices, int[] triangles, Vector2[] uvs, Vector2[] uv8, Material material, bool allowSplit = true)
    {
        ScpProfiler.StartMeasurement("prepare mesh");
        Mesh[] meshes = PrepareMesh(vertices, triangles, uvs, uv8, allowSplit, obj.name + "_mesh");
        ScpProfiler.EndCurrentMeasurement();
            
        // A null result means the data was too large and splitting was disallowed; the object
        // keeps whatever mesh it had.
        if (meshes == null) return;

        ScpProfiler.StartMeasurement("apply mesh");
        ApplyMeshesOnGameObject(obj, meshes, material);
        ScpProfiler.EndCurrentMeasurement();
    }

    public void ApplyMeshesOnGameObject(GameObject obj, Mesh[] meshes, Material material)
    {
        // A single mesh goes on the object itself and any "Mesh" children from an earlier split
        // are destroyed; several meshes go on children instead.
        if (meshes.Length == 1)
        {
            // delete all sub meshes
            ScpProfiler.StartMeasurement("DeleteAllSubMeshesOnObject");
            DeleteAllSubMeshesOnObject(obj);
            ScpProfiler.EndCurrentMeasurement();
            // apply main mesh
            ApplyMeshOnGameObject(obj, meshes[0], material);
            return;
        }
        // Gives the object's own mesh back to the pool so it does not render under the split
        // children; the MeshFilter stays with an empty sharedMesh.
        DisableUniqueMeshOnGameObject(obj);

        // adpt the count of meshes using a gameobject pool
        GameObject[] subGameObjects = AdaptSubMeshesObjectCountOn(obj, meshes.Length);

        // apply each sub mesh on each sub gameobject
        for (int i = 0; i < meshes.Length; i++)
        {
            // subGameObjects may be longer than meshes, with children already queued for
            // destruction at its end; only the first meshes.Length entries are used.
            ApplyMeshOnGameObject(subGameObjects[i], meshes[i], material);
        }
    }

    private void DisableAllSubMeshesOnGameObject(GameObject obj)
    {
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            var child = obj.transform.GetChild(i).gameObject;

            // Children are matched only by the "Mesh" prefix that AdaptSubMeshesObjectCountOn
            // gives them, so any other child whose name starts that way is affected too.
            if (child.name.StartsWith("Mesh"))
            {
                DisableUniqueMeshOnGameObject(child);
            }
        }
    }

    private void DeleteAllSubMeshesOnObject(GameObject obj)
    {
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            var child = obj.transform.GetChild(i).gameObject;

            if (child.name.StartsWith("Mesh"))
            {
                // Destroy takes effect at the end of the frame, so childCount and the child
                // indices stay stable while this loop runs.
                Destroy(child);
            }
        }
    }

    // O(1) unique mesh gameobject
    private void DisableUniqueMeshOnGameObject(GameObject obj)
    {
        MeshFilter meshFilter = obj.GetComponent<MeshFilter>();
        
        // Objects without a MeshFilter or without a mesh on it are left as they are.
        if (meshFilter == null || meshFilter.sharedMesh == null) return;

        // recycle mesh
        Mesh mesh = meshFilter.sharedMesh;

        // The "_disposed" suffix is what CreateMeshFromData looks for when it names the reused
        // mesh "_recycled".
        mesh.name = mesh.name + "_disposed";
        ScpObjectPooler.DisposeOf(mesh);
        
        // recycle mesh filter
        meshFilter.sharedMesh = null;
    }

    // returns an array of gameobjects with the same number of sub meshes as the mesh data
    private GameObject[] AdaptSubMeshesObjectCountOn(GameObject obj, int meshCount)
    {
        // Create Sub Mesh GameObject to be able to apply as much meshes as needed per game object
        List<GameObject> subGameObjects = new List<GameObject>();

        // check all sub mesh gameobject
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            var child = obj.transform.GetChild(i).gameObject;

            // Existing children are reused in child order, identified only by the "Mesh" prefix.
            if (child.name.StartsWith("Mesh"))
            {
                subGameObjects.Add(child);
            }
        }
        
        // destroy contained non needed meshes
        for (int i = meshCount; i < subGameObjects.Count; i++)
        {
            // Children past the needed count are destroyed but stay in the list, since Destroy is
            // deferred to the end of the frame.
            Destroy(subGameObjects[i]);
        }

        // generates new child objects to fill the sub meshes count
        for (int i = subGameObjects.Count; i < meshCount; i++)
        {
            // Names join the index and the frame count, e.g. "Mesh3_120" for the fourth child made
            // on frame 120; the lookups in this class depend only on the "Mesh" prefix.
            GameObject subMeshObject = new GameObject("Mesh" + i + "_" + Time.frameCount);
            // worldPositionStays false places the child at the parent's local origin, so the
            // mesh's local vertices line up with the parent's frame.
            subMeshObject.transform.SetParent(obj.transform, false);
            subGameObjects.Add(subMeshObject);
        }

        return subGameObjects.ToArray();
    }

    private void ApplyMeshOnGameObject(GameObject obj, Mesh mesh, Material material)
    {
        // get all sub gameobject and disable all mesh on it except this one one a shared reference
        ScpProfiler.StartMeasurement("disable all sub meshes on objj");
        // Gives back the meshes of this object's "Mesh" children; freshly made sub objects have
        // none, so this only matters for objects that had earlier children.
        DisableAllSubMeshesOnGameObject(obj);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("apply mesh on single obj");

        // Set the mesh data
        MeshFilter meshFilter = obj.GetComponent<MeshFilter>();
        // MeshFilter and MeshRenderer are added on first use, so any GameObject can receive a
        // mesh.
        if (meshFilter == null)
            meshFilter = obj.AddComponent<MeshFilter>();

        // Set the material
        MeshRenderer meshRenderer = obj.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
            meshRenderer = obj.AddComponent<MeshRenderer>();

        meshRenderer.material = material;

        // recycle mesh
        Mesh previousMesh = meshFilter.sharedMesh;
        // The mesh being replaced is renamed with "_disposed" and handed to the pool, where
        // CreateMeshFromData can pick it up again.
        if (previousMesh != null)
        {
            previousMesh.name = previousMesh.name + "_disposed";
            ScpObjectPooler.DisposeOf(previousMesh);
        }
        meshFilter.sharedMesh = mesh;
        ScpProfiler.EndCurrentMeasurement();
    }


    public MeshData MergeMeshDatas(List<MeshData> meshDatas)
    {
        List<Vector3> newVertices = new List<Vector3>();
        List<Vector2> newUvs = new List<Vector2>();
        List<Vector2> newUvs8 = new List<Vector2>();
        List<int> newTriangles = new List<int>();

        int vertexOffset = 0;
        for (int i = 0; i < meshDatas.Count; i++)
        {
            // Vertices, uv and uv8 are read with the same index, so every MeshData needs uv and
            // uv8 entries for each vertex.
            int vertexCount = meshDatas[i].vertices.Count;
            //Add the vertices
            for (int j = 0; j < vertexCount; j++)
            {
                newVertices.Add(meshDatas[i].vertices[j]);
                newUvs.Add(meshDatas[i].uv[j]);
                newUvs8.Add(meshDatas[i].uv8[j]);
            }
            // Add the triangles
            int triangleCount = meshDatas[i].triangles.Count;
            for (int j = 0; j < triangleCount; j++)
            {
                // Indices are shifted by the number of vertices added before this MeshData; e.g.
                // after a first mesh of 4 vertices, index 0 of the second becomes 4.
                newTriangles.Add(meshDatas[i].triangles[j] + vertexOffset);
            }
            vertexOffset += vertexCount;
        }
        // The merged mesh takes the first entry's material and drops those of later entries; with
        // no entries, the result is empty and uses textureMat.
        Material material = meshDatas.Count > 0 ? meshDatas[0].material : textureMat;
        return new MeshData(newVertices, newUvs, newUvs8, newTriangles, material);
    }

    public MeshData GenerateMeshData(TileMesh tileMesh, int geometryDataParamID = -1, bool bDebug = false)
    {
        ScpProfiler.StartMeasurement("get corresponding material");
        Material material = GetCorrespondingMaterial(tileMesh);
        // A tile mesh without a resolvable material gets textureMat instead.
        if(material == null)
            material = textureMat;
        ScpProfiler.EndCurrentMeasurement();
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<Vector2> uv8 = new List<Vector2>();
        List<int> triangles = new List<int>();
            
        ScpProfiler.StartMeasurement("create mesh faces");
        // decides to compute tessellation uvs only if the material is regular and not a preview
        ScpMaterialLib materialLib = ScpLibManager.GetLibOfType<ScpMaterialLib>();
        // Densifying is chosen only for non-preview tile meshes whose material the material
        // library reports as a tessellation material; GetProperTriangulationFromSurface also
        // requires _shouldDensifyTriangulation.
        bool shouldDensifyTriangulation = !tileMesh.IsPreview() && materialLib.IsTessellationMaterial(material);
        // Unified filling builds one face from the tile mesh used as a ScpSurfaceObject; if that
        // cast gives null, the called method returns at once and the lists stay empty. Every other
        // filling builds faces from mesh bricks.
        if (tileMesh.GetSurfaceFillingParam() is ScpUnifiedSurfaceFillingParam)
            CreateMeshFacesFromSurfaceObjectWithoutMeshBricks(tileMesh as ScpSurfaceObject, ref vertices, ref uvs, ref uv8, ref triangles, shouldDensifyTriangulation, bDebug);
        else
            CreateMeshFacesFromTileMeshUsingMeshBricks(tileMesh, ref vertices, ref uvs, ref uv8, ref triangles, shouldDensifyTriangulation, geometryDataParamID, bDebug);
        ScpProfiler.EndCurrentMeasurement();

        // Vertices and the texturer's UVs are filled by separate steps, so their counts are
        // compared; on a mismatch, or an index count not divisible by 3, null is returned and
        // callers skip this tile mesh.
        if (vertices.Count != uvs.Count)
        {
            Debug.LogWarning("The vertices and uvs have not the same length " + vertices.Count + " " + uvs.Count);
            return null;
        }
        if (triangles.Count % 3 != 0)
        {
            Debug.LogWarning("The triangles are not multiples of 3 " + triangles.Count);
            return null;
        }

        return new MeshData(vertices, uvs, uv8, triangles, material);
    }

    private void CreateMeshFacesFromTileMeshUsingMeshBricks(TileMesh tileMesh, ref List<Vector3> vertices, ref List<Vector2> uv, ref List<Vector2> uv8, ref List<int> triangles, bool shouldDensify, int geometryDataParamID = -1, bool shouldDebug = false)
    {
        List<TileMeshSurface> tileMeshSurfaces = tileMesh.GetAllTileMeshSurfaces();
        // No surfaces leaves the lists untouched, giving an empty MeshData.
        if (tileMeshSurfaces.Count == 0) return;

        for (int k = 0, tileMeshSurfaceCount = tileMeshSurfaces.Count; k < tileMeshSurfaceCount; k++)
        {
            CreateTileMeshSurfaceFaces(tileMeshSurfaces[k], ref vertices, ref uv, ref uv8, ref triangles, shouldDensify, geometryDataParamID, shouldDebug);
        }
    }

    private void CreateMeshFacesFromSurfaceObjectWithoutMeshBricks(ScpSurfaceObject surfaceObject, ref List<Vector3> vertices, ref List<Vector2> uv, ref List<Vector2> uv8, ref List<int> triangles, bool shouldDensify, bool shouldDebug = false)
    {
        if (surfaceObject == null) return;
        // The pattern checks the type and binds the param in one step; any other filling param
        // gives no faces.
        if (surfaceObject.GetSurfaceFillingParam() is not ScpUnifiedSurfaceFillingParam unifiedSurfaceFillingParam)
            return;

        int textureID = unifiedSurfaceFillingParam.GetTextureID();

        List<ScpSurface> surfaceToTruncateWith = surfaceObject.GetTruncatingSurfaces();
        List<ScpSurface> surfaceToIntersectWith = surfaceObject.GetIntersectingSurfaces();

        ScpSurface surface = surfaceObject.GetSurface();
        if (surface == null) return;

        ScpProfiler.StartMeasurement("Get rect outer surface");
        // A rectangle surface serves as its own UV frame; any other surface uses its enclosing
        // rectangle from GetRectOuterSurface.
        ScpSurface rectSurface = surfaceObject.IsRectangleSurface() ? surface : surface.GetRectOuterSurface();
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("Create surface face");
        // Fixed arguments: face direction 1 (no reversal), no rotation or mirroring, zero normal
        // offset, tiling allowed, and geometry data ID -1.
        CreateSurfaceFace(surface, rectSurface, surfaceToTruncateWith, surfaceToIntersectWith, 1, textureID, ref vertices, ref uv, ref uv8, ref triangles, 0f, false, false, Vector3.zero, true, shouldDensify, -1, false);
        ScpProfiler.EndCurrentMeasurement();
    }

    public void GenerateTileMesh(TileMesh tileMesh, int geometryDataParamID = -1, bool bDebug = false)
    {
        MeshData meshData = GenerateMeshData(tileMesh, geometryDataParamID, bDebug);
        // Data that fails the checks leaves the tile mesh's current mesh in place.
        if (meshData == null) return;
        // Splitting is allowed by default, so a large tile mesh is spread across "Mesh" children.
        ApplyMeshDataOnGameObject(tileMesh.gameObject, meshData.vertices.ToArray(), meshData.triangles.ToArray(), meshData.uv.ToArray(), meshData.uv8.ToArray(), meshData.material);
    }

    private Material GetCorrespondingMaterial(TileMesh tileMesh)
    {
        // get the material for the tile mesh
        if (tileMesh.IsPreview())
        {
            ScpSurfaceFillingParamLib surfaceFillingParamLib = ScpLibManager.GetLibOfType<ScpSurfaceFillingParamLib>();
            //for now, we hard coded surface filling param of type SurfaceMeshPreview
            ScpSurfaceFillingParam surfaceFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(24);
            return surfaceFillingParam?.GetMaterial();
        }
        ScpSurfaceFillingParam fillingParam = tileMesh.GetSurfaceFillingParam();
        if (fillingParam == null) return null;

        ScpMaterialLib materialLib = ScpLibManager.GetLibOfType<ScpMaterialLib>();
        // The filling param's material ID is looked up in the material library; a missing library,
        // a missing element or an entry of another type gives null, which GenerateMeshData
        // replaces with textureMat.
        ScpMaterialLibElement materialLibElement = materialLib?.GetLibElementByID(fillingParam.GetMaterialID()) as ScpMaterialLibElement;
        if (materialLibElement == null) return null;

        return materialLibElement.GetMaterial();
    }

    public void CreateTileMeshSurfaceFaces(TileMeshSurface tileMeshSurface, ref List<Vector3> vertices, ref List<Vector2> uv, ref List<Vector2> uv8, ref List<int> triangles, bool shouldDensify, int geometryDataParamID = -1, bool shouldDebug = false)
    {
        List<TileMeshBrick> tileMeshBricks = tileMeshSurface.GetMeshBricks();
        for (int tileMeshBrickId = 0; tileMeshBrickId < tileMeshBricks.Count; tileMeshBrickId++)
        {
            // Invisible bricks add nothing to any list.
            if (!tileMeshBricks[tileMeshBrickId].GetIsVisible()) continue;
            // debug
            if (shouldDebug)
            {
                tileMeshBricks[tileMeshBrickId].GetAssociatedSurface().DebugBorders(10f, Color.red, -Vector3.up * 0.1f);
            }

            ScpSurface tileMeshBrickSurface = tileMeshBricks[tileMeshBrickId].GetAssociatedSurface();
            float normalOffset = tileMeshBricks[tileMeshBrickId].GetNormalSurfaceOffset();
            // The brick's normal offset becomes a local vector that CreateSurfaceFace adds to
            // every vertex, so the brick sits that far off its surface.
            Vector3 localNormalOffset = tileMeshBrickSurface.GetLocalSurfaceNormal() * normalOffset;

            // Left bottom corner because they are rect, if it doesn't work, we should simplify them before
            int faceDirection = tileMeshSurface.GetFaceDirection();
            int textureID = tileMeshBricks[tileMeshBrickId].GetTextureID();
            float verticesRotation = tileMeshBricks[tileMeshBrickId].GetVerticesRotation();
            bool mirrorX = tileMeshBricks[tileMeshBrickId].GetMirrorX();
            bool mirrorY = tileMeshBricks[tileMeshBrickId].GetMirrorY();

            List<ScpSurface> surfacesToTruncateWith = tileMeshBricks[tileMeshBrickId].GetSurfacesToTruncateWith();
            List<ScpSurface> surfacesToIntersecWith = tileMeshBricks[tileMeshBrickId].GetSurfacesToIntersectWith();

            // The brick's enclosing rectangle is the frame its UVs are painted in, while the brick
            // surface itself supplies the geometry.
            ScpSurface tileMeshBrickRectSurface = tileMeshBrickSurface.GetRectOuterSurface();

            // All bricks append to the same lists, so indices of later bricks are offset by the
            // vertices already present.
            CreateSurfaceFace(tileMeshBrickSurface, tileMeshBrickRectSurface,
                surfacesToTruncateWith, surfacesToIntersecWith,
                faceDirection, textureID, ref vertices, ref uv, ref uv8, ref triangles,
                verticesRotation, mirrorX, mirrorY, localNormalOffset, tileMeshBricks[tileMeshBrickId].GetAllowTiling(),
                shouldDensify,
                geometryDataParamID,
                shouldDebug);
        }
    }

    public void CreateSurfaceFace(ScpSurface baseSurface, ScpSurface baseRectSurface, List<ScpSurface> surfacesToTruncateWith, List<ScpSurface> surfacesToIntersectWith, int faceDirection, int textureID, ref List<Vector3> vertices, ref List<Vector2> uv, ref List<Vector2> uv8, ref List<int> triangles, float verticesRotation, bool mirrorX, bool mirrorY, Vector3 normalLocalOffset, bool bAllowTiling, bool shouldDensify, int geometryDataParamID = -1, bool shouldDebug = false)
    {

        // compute surface cutting state
        ScpSurfaceCuttingHelper1.SCH_SurfaceCuttingState cuttingState = ScpSurfaceCuttingHelper1.GetCuttingStateOfSurface(baseSurface, surfacesToTruncateWith, surfacesToIntersectWith);
        // Hidden surfaces add no faces; CUTTING runs truncation and intersection, and any other
        // state uses the surface whole.
        if (cuttingState == ScpSurfaceCuttingHelper1.SCH_SurfaceCuttingState.HIDDEN)
            return;
        
        bool shouldCut = cuttingState == ScpSurfaceCuttingHelper1.SCH_SurfaceCuttingState.CUTTING;

        // get all base data
        ScpProfiler.StartMeasurement("Get2DBorderPointsPosition");
        // The rect's border points in 2D give the frame into which the texturer maps each
        // polygon's points.
        List<Vector2> rectSurfaceBorderPoints2D = baseRectSurface.Get2DBorderPointsPosition();
        ScpProfiler.EndCurrentMeasurement();

        // get surfaces polygon data
        ScpProfiler.StartMeasurement("get simple polygon data with cutting");
        List<PolygonData> polygonDataList = GetSimplePolygonDataFromSurfaceWithCutting(baseSurface, surfacesToTruncateWith, surfacesToIntersectWith, shouldCut, shouldDensify);
        ScpProfiler.EndCurrentMeasurement();

        foreach (PolygonData polygonData in polygonDataList)
        {
            // A polygon with a bad index count is skipped before any vertex is added, so vertices,
            // uv8 and triangles stay in step.
            if (polygonData.triangles.Count % 3 != 0)
            {
                Debug.LogWarning("The triangles count is not a multiple of 3 " + polygonData.triangles.Count);
                continue;
            }

            // Reversing the flat list flips every triangle's winding: [0,1,2, 2,3,0] becomes
            // [0,3,2, 2,1,0].
            if (faceDirection == -1)
                polygonData.triangles.Reverse();

            // verticesStartCount marks where this polygon's indices begin in triangles and is used
            // by the debug drawing; minVertexIndex is the base added to every local index.
            int verticesStartCount = triangles.Count;
            int minVertexIndex = vertices.Count;
            // Add the vertices
            for (int i = 0, polygonVerticesCount = polygonData.localVertices.Count; i < polygonVerticesCount; i++)
            {
                // Each vertex is shifted by the brick's normal offset, and uv8 takes the border
                // flag of the matching polygon vertex.
                Vector3 vertex = (polygonData.localVertices[i] + normalLocalOffset);

                vertices.Add(vertex);
                uv8.Add(polygonData.uv8[i]);
            }

            // Add the triangles
            for (int i = 0; i < polygonData.triangles.Count; i++)
            {
                // e.g. with 10 vertices already present, local index 2 becomes 12.
                int vertexIndex = polygonData.triangles[i] + minVertexIndex;
                triangles.Add(vertexIndex);
                // debug
                if (shouldDebug && i != 0)
                {
                    // Draws a line between each pair of consecutive indices, which traces triangle
                    // edges plus links between neighbouring triangles.
                    int triangleIndexA = triangles[verticesStartCount + i];
                    int triangleIndexB = triangles[verticesStartCount + i - 1];
                    Debug.DrawLine(vertices[triangleIndexA], vertices[triangleIndexB], Color.blue, 10f);
                }
            }

            // Set the UVs
            ScpProfiler.StartMeasurement("Apply texture");
            // The texturer appends UVs to uv from the polygon's 2D points within the rect frame,
            // one point per polygon vertex; GenerateMeshData checks afterwards that uv and
            // vertices match in count.
            Texturer.PaintPolygonBrickUVMapWithTextureItem(polygonData.Get2DBorderPointsPosition(),
                rectSurfaceBorderPoints2D, ref uv, textureID, verticesRotation, mirrorX, mirrorY, bAllowTiling);
            ScpProfiler.EndCurrentMeasurement();
        }
    }

    private List<PolygonData> GetSimplePolygonDataFromSurfaceWithCutting(ScpSurface surface, List<ScpSurface> surfaceToTruncateWith, List<ScpSurface> surfaceToIntersectWith, bool shouldCut, bool shouldDensify)
    {
        List<ScpSurface> surfaces = new List<ScpSurface>();

        // Truncation runs first and intersection is then applied to the truncated pieces; an empty
        // result yields no polygons.
        if (shouldCut)
        {
            ScpProfiler.StartMeasurement("Cutting");
            ScpProfiler.StartMeasurement("Truncating");
            // cut the surface with the 2 list of surfaces
            List<ScpSurface> truncatedSurfaces = ScpSurfaceCuttingHelper1.CutSurfaceWith(surface, surfaceToTruncateWith, ESurfaceCuttingMode.TRUNCATE);
            ScpProfiler.EndCurrentMeasurement();
            ScpProfiler.StartMeasurement("intersecting");
            // intersect with the other surfaces
            surfaces = ScpSurfaceCuttingHelper1.CutSurfaceWith(truncatedSurfaces, surfaceToIntersectWith, ESurfaceCuttingMode.INTERSECTION);
            ScpProfiler.EndCurrentMeasurement();
            ScpProfiler.EndCurrentMeasurement();
        }
        else
        {
            // Without cutting, the surface is triangulated as it is.
            surfaces.Add(surface);
        }
        ScpProfiler.StartMeasurement("Create polygon data");
        // get the polygon data from the surfaces
        List<PolygonData> polygonDataList = new List<PolygonData>();
        foreach (var currentSurface in surfaces)
        {
            PolygonData polygonData = GetSimplePolygonDataFromSurface(currentSurface, shouldDensify);
            polygonDataList.Add(polygonData);
        }
        ScpProfiler.EndCurrentMeasurement();
        return polygonDataList;
    }

    private PolygonData GetSimplePolygonDataFromSurface(ScpSurface surface, bool shouldDensify)
    {
        ScpProfiler.StartMeasurement("Create polygon data");
        // PolygonDataCompute data
        Vector2 surfaceRectSize = surface.GetRectSurfaceSize();
        // The polygon frame uses the surface's axes and normal, its first border point as corner,
        // and its rect size.
        PolygonData surfacePolygonData = new PolygonData(surface.GetSurfaceHorizontalLocalDirection(), surface.GetSurfaceVerticalLocalDirection(), surface.GetLocalSurfaceNormal(), surface.GetBorderPoints()[0].GetLocalPosition(), surfaceRectSize);
        ScpProfiler.EndCurrentMeasurement();

        (List<Vector3> vertices, List<int> triangles, List<Vector2> uvs) = GetProperTriangulationFromSurface(surface, _shouldDensifyTriangulation && shouldDensify);
        
        // The triangulation fills the polygon's lists; uv8 here holds the border flags from
        // GetProperTriangulationFromSurface, not texture coordinates.
        surfacePolygonData.localVertices = vertices;
        surfacePolygonData.uv8 = uvs;
        surfacePolygonData.triangles = triangles;

        return surfacePolygonData;
    }

    private (List<Vector3> vertices, List<int> triangles, List<Vector2> uv8) GetProperTriangulationFromSurface(ScpSurface surface, bool shouldDensify = true)
    {
        List<Vector3> vertices = new List<Vector3>();
        List<int> triangles = new List<int>();
        List<Vector2> uv8 = new List<Vector2>();

        ScpProfiler.StartMeasurement("Get border points");
        var borderPoints = surface.GetBorderPoints();
        for (int i = 0, worldBorderPointCount = borderPoints.Count; i < worldBorderPointCount; i++)
        {
            // Each border point becomes a vertex flagged (1,1) in uv8; the triangulation indices
            // refer to this same order.
            vertices.Add(borderPoints[i].GetLocalPosition());
            uv8.Add(new Vector2(1f, 1f));
        }
        ScpProfiler.EndCurrentMeasurement();
        ScpProfiler.StartMeasurement("Triangulate");
        // generate triangulation in local
        foreach (var tri in surface.Triangulate())
        {
            triangles.Add(tri);
        }
        ScpProfiler.EndCurrentMeasurement();

        // if we don't densify the surface triangulation, we finish directly to get the vertices, triangles and uvs
        if (!shouldDensify)
        {
            // Without densifying, the vertices are exactly the border points, all flagged (1,1).
            return (vertices, triangles, uv8);
        }
        
        ScpProfiler.StartMeasurement("Densify");

        // otherwise we densify the triangulation
        var (densifiedVertices, densifiedTriangles) = GeometryHelper.DensifyTriangulationOnEdgeLength(vertices, triangles, _maxEdgeLength);

        ScpProfiler.EndCurrentMeasurement();

        // and then we add the uvs for the new vertices
        for (int i = 0; i < densifiedVertices.Count; i++)
        {
            Vector2 uvForVertex;
            // After densifying, a vertex is flagged (1,1) if it lies on the original polygon
            // border and (0,0) otherwise, so uv8 marks border versus interior vertices.
            if (GeometryHelper.Is3DPointOnPolygonBorder(densifiedVertices[i], vertices))
            {
                uvForVertex = new Vector2(1f, 1f);
            }
            else
            {
                uvForVertex = new Vector2(0f, 0f);
            }

            // Entries for existing indices are overwritten and further vertices appended, so uv8
            // ends with at least one entry per densified vertex.
            if (i >= uv8.Count)
            {
                uv8.Add(uvForVertex);
            }
            else
            {
                uv8[i] = uvForVertex;
            }
        }
        
        return (densifiedVertices, densifiedTriangles, uv8);
    }

    private List<PolygonData> GetComplexPolygonDataFromSurfaceWithCutting(ScpSurface surface, List<ScpSurface> surfaceToTruncateWith, List<ScpSurface> surfaceToIntersectWith, int textureItemID, bool shouldCut, bool shouldDensify, int geometryDataParamID = -1, bool mirrorX = false, bool mirrorY = false)
    {
        // Check if geometry data should be used
        if (geometryDataParamID == -1 || !shouldUseGeometryData)
        {
            // The plain triangulation is used when no geometry data ID is given or geometry data
            // use is turned off.
            return GetSimplePolygonDataFromSurfaceWithCutting(surface, surfaceToTruncateWith, surfaceToIntersectWith, shouldCut, shouldDensify);
        }

        // Try to get geometry data
        ScpTextureGeometryDataLib geometryDataLib = ScpLibManager.GetLibOfType<ScpTextureGeometryDataLib>();
        // Geometry data is looked up by texture item ID and param ID.
        ScpTextureGeometryData geometryData = geometryDataLib.GetGeometryDataFromTextureItemID(textureItemID, geometryDataParamID);

        // Missing geometry data, or data carrying a non-empty error string, also falls back to the
        // plain triangulation.
        if (geometryData == null || (geometryData.GetErrorString() != "" && geometryData.GetErrorString() != null))
        {
            return GetSimplePolygonDataFromSurfaceWithCutting(surface, surfaceToTruncateWith, surfaceToIntersectWith, shouldCut, shouldDensify);
        }

        // The geometry mesh is laid into the surface's frame from its UVs; see
        // GetComplexPolygonDataFromSurface.
        PolygonData complexPolygonData = GetComplexPolygonDataFromSurface(surface, geometryData, mirrorX, mirrorY);

        if (!shouldCut)
        {
            List<PolygonData> singlePolygonDataList = new List<PolygonData>();
            singlePolygonDataList.Add(complexPolygonData);
            return singlePolygonDataList;
        }

        // New world points take their transform origin and parent entity from the surface's first
        // border point.
        ScpMBEntity wpMbParentEntity = surface.GetBorderPoints()[0].GetTransformOriginMBEntity();
        IScpEntity wpParentEntity = surface.GetBorderPoints()[0].GetParentEntity();

        // cut the surface with the 2 list of surfaces
        List<ScpSurface> truncatedSurfaces = ScpSurfaceCuttingHelper1.CutSurfaceWith(
            ScpSurfaceCuttingHelper1.CutSurfaceWith(complexPolygonData.ConvertToSurfaces(
                    surface.GetSurfaceParentEntity(),
                    wpMbParentEntity,
                    wpParentEntity),
                surfaceToTruncateWith, ESurfaceCuttingMode.TRUNCATE), surfaceToIntersectWith,
            ESurfaceCuttingMode.INTERSECTION);

        // Each geometry triangle became its own surface, was truncated and then intersected; every
        // resulting piece is triangulated again the plain way.
        List<PolygonData> polygonDataList = new List<PolygonData>();
        foreach (ScpSurface currentSurface in truncatedSurfaces)
        {
            PolygonData polygonData = GetSimplePolygonDataFromSurface(currentSurface, shouldDensify);
            polygonDataList.Add(polygonData);
        }

        return polygonDataList;
    }

    private PolygonData GetComplexPolygonDataFromSurface(ScpSurface surface, ScpTextureGeometryData geometryData, bool mirrorX, bool mirrorY)
    {
        
        Vector3 surfaceHorizontalLocalDirection = surface.GetSurfaceHorizontalLocalDirection();
        Vector3 surfaceVerticalLocalDirection = surface.GetSurfaceVerticalLocalDirection();
        Vector3 surfaceNormalLocalDirection = surface.GetLocalSurfaceNormal();
        // Border points 0 and 2 are taken as opposite corners of the frame, which needs at least
        // three border points in rectangle order.
        Vector3 baseFrameLeftBottomCorner = surface.GetBorderPoints()[0].GetLocalPosition();
        Vector3 baseFrameRightTopCorner = surface.GetBorderPoints()[2].GetLocalPosition();
        Vector3 baseFrameSize = baseFrameRightTopCorner - baseFrameLeftBottomCorner;

        // The corner-to-corner vector is projected on the surface axes to give width and height;
        // e.g. a diagonal of (2,1,0) with the x and y axes gives a 2 x 1 frame.
        Vector2 baseFrameSize2D = new Vector2(Vector3.Dot(baseFrameSize, surfaceHorizontalLocalDirection), Vector3.Dot(baseFrameSize, surfaceVerticalLocalDirection));
        Vector2[] verticesUVs = geometryData.GetVerticesUVs();
        int[] triangles = geometryData.GetTriangles();

        PolygonData polygonData = new PolygonData(surfaceHorizontalLocalDirection, surfaceVerticalLocalDirection, surfaceNormalLocalDirection, baseFrameLeftBottomCorner, baseFrameSize2D);

        for (int i = 0; i < verticesUVs.Length; i++)
        {
            Vector2 uv = verticesUVs[i];
            // Mirroring replaces u by 1 - u and v by 1 - v, e.g. 0.25 becomes 0.75.
            if (mirrorX)
            {
                uv.x = 1f - uv.x;
            }
            if (mirrorY)
            {
                uv.y = 1f - uv.y;
            }
            // GetVerticesHeights needs an entry for each UV; the height is stored even when it is
            // not applied to the position.
            float height = geometryData.GetVerticesHeights()[i] * heightScale + heightDefaultOffset;

            // Calculate the simple 2D position (ignore z-axis for now)
            Vector3 vertex = baseFrameLeftBottomCorner + (surfaceHorizontalLocalDirection * uv.x * baseFrameSize2D.x) + (surfaceVerticalLocalDirection * uv.y * baseFrameSize2D.y);

            // Add height offset here
            if (shouldAddHeightFromGeometryData)
            {
                // The vertex moves by height times the local normal; with default scale and
                // offset, a raw height of 1 moves it by 0.4 of the normal.
                vertex += surfaceNormalLocalDirection * height;
            }

            // With a 2 x 1 frame, UV (0.5, 0.25) lands at the corner plus 1 along the horizontal
            // axis and 0.25 along the vertical one. The vertex order follows the geometry data, so
            // its indices apply unchanged.
            polygonData.localVertices.Add(vertex);
            polygonData.verticesHeights.Add(height);
        }

        // Reverse the triangle order if necessary
        for (int j = 0; j < triangles.Length; j++)
        {
            polygonData.triangles.Add(triangles[j]);
        }
        // Each reversal flips every winding, so this one and the one below cancel when both apply.
        if(shouldReverseGeometryDataTriangles)
        {
            polygonData.triangles.Reverse();
        }

        // If both mirrorX and mirrorY are different, reverse the triangle order
        if ((mirrorX | mirrorY) && (mirrorX != mirrorY))
        {
            // Mirroring exactly one axis turns the layout inside out and flips winding, so one
            // more reversal restores it; mirroring both is a half turn and keeps winding.
            polygonData.triangles.Reverse();
        }

        return polygonData;
    }

    private void SetPolygonFaceTriangles(int faceDirection, ScpSurface surface, ref List<int> triangles, int startVertexIndex, bool shouldDebug = false)
    {
        // Triangulation indices are local to the surface's border points and are rebased by
        // startVertexIndex.
        List<int> surfaceTriangulation = surface.Triangulate();

        if (shouldDebug)
        {
            surface.DebugBorders(10f, Color.yellow);
            surface.DebugTriangulation(surfaceTriangulation, 10f, Color.yellow);
        }

        // check if the normal direction is up or down
        if (faceDirection == -1)
            surfaceTriangulation.Reverse();

        foreach (var triangle in surfaceTriangulation)
        {
            triangles.Add(triangle + startVertexIndex);
        }
    }

    private void SetRectFaceTriangles(int faceDirection, ref List<int> triangles, int startVertexIndex)
    {
        // The quad's four consecutive vertices form triangles (0,1,2) and (3,0,2); the other
        // direction gives (2,1,0) and (2,0,3), the same triangles with opposite winding.
        if (faceDirection == 1)
        {
            triangles.Add(startVertexIndex);
            triangles.Add(1 + startVertexIndex);
            triangles.Add(2 + startVertexIndex);
            triangles.Add(3 + startVertexIndex);
            triangles.Add(startVertexIndex);
            triangles.Add(2 + startVertexIndex);
        }
        else
        {
            triangles.Add(2 + startVertexIndex);
            triangles.Add(1 + startVertexIndex);
            triangles.Add(startVertexIndex);
            triangles.Add(2 + startVertexIndex);
            triangles.Add(startVertexIndex);
            triangles.Add(3 + startVertexIndex);
        }
    }

    public void UpdateMaterialOnGameObject(GameObject targetObject, int fillingParamID)
    {
        // Null targets and negative IDs are ignored without any change.
        if (targetObject == null || fillingParamID < 0) return;

        // Search for the material in database to avoid Instantiate
        ScpSurfaceFillingParamLib surfaceFillingParamLib = ScpLibManager.GetLibOfType<ScpSurfaceFillingParamLib>();
        ScpSurfaceFillingParam surfaceFillingParam = surfaceFillingParamLib.GetSurfaceFillingParamByID(fillingParamID);

        if (surfaceFillingParam == null) return;

        // Each overload resolves one step, ID to param and param to material, and stops without
        // change when a step yields null.
        UpdateMaterialOnGameObject(targetObject, surfaceFillingParam);
    }

    public void UpdateMaterialOnGameObject(GameObject targetObject, ScpSurfaceFillingParam fillingParam)
    {
        if (targetObject == null || fillingParam == null) return;

        Material mat = fillingParam.GetMaterial();
        if (mat == null) return;

        UpdateMaterialOnGameObject(targetObject, mat);
    }

    public void UpdateMaterialOnGameObject(GameObject targetObject, Material material)
    {
        if (targetObject == null || material == null) return;

        // A MeshRenderer is added if missing; an existing renderer just gets the new material.
        MeshRenderer meshRenderer = targetObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
        {
            meshRenderer = targetObject.AddComponent<MeshRenderer>();
        }
        meshRenderer.material = material;
    }

    public List<MeshTile> DivideSurfaceIntoTiles(ScpSurface surface, ScpSurfaceFillingParam fillingParam, float textureScaleModifier)
    {
        // The filler comes from GetSurfaceFillerOfType, so its component is created on first use;
        // a null param or an unhandled filling type gives an empty list.
        if (fillingParam == null)
            return new List<MeshTile>();
        ESurfaceFillingType filler = fillingParam.GetSurfaceFillingType();
        ScpSurfaceFiller surfaceFiller = GetSurfaceFillerOfType(filler);
        if (surfaceFiller == null) return new List<MeshTile>();

        return surfaceFiller.DivideSurfaceIntoTiles(surface, fillingParam, textureScaleModifier);
    }

    public void FillTileMeshSurfaceWithSurfaceBricks(TileMeshSurface tileMeshSurface, ScpSurfaceFillingParam fillingParam)
    {
        if (fillingParam == null)
            return;

        // Same lazy filler lookup as DivideSurfaceIntoTiles; with no param or filler, the surface
        // is left as it is.
        ESurfaceFillingType filler = fillingParam.GetSurfaceFillingType();
        ScpSurfaceFiller surfaceFiller = GetSurfaceFillerOfType(filler);
        if (surfaceFiller == null) return;

        surfaceFiller.FillTileMeshSurfaceWithSurfaceBricks(tileMeshSurface, fillingParam);
    }

    /// <summary>
    /// Working data for one polygon: local vertices and their triangle indices, uv8 border flags or
    /// geometry heights, and the frame (axes, corner, size) used for UVs and for converting back to
    /// surfaces.
    /// </summary>
    private class PolygonData
    {
        public List<Vector3> localVertices;
        public List<float> verticesHeights;
        public List<int> triangles;

        public List<Vector2> uv8;

        // tile frame data
        public Vector3 localHorizontal;
        public Vector3 localVertical;
        public Vector3 localNormal;
        public Vector3 bottomLeftCorner;
        /// <summary>
        /// Built from a Vector2 rect size, so z is 0.
        /// </summary>
        public Vector3 rectSize;


        public List<Vector2> Get2DBorderPointsPosition()
        {
            List<Vector2> points = new List<Vector2>();
            for (int i = 0; i < localVertices.Count; i++)
            {
                // One 2D point per vertex, not only per border vertex, so densified interior
                // vertices are included and the point count equals the vertex count.
                points.Add(localVertices[i].ConvertIn2DBase(Vector3.zero, localHorizontal, localVertical));
            }
            return points;
        }

        /// <summary>
        /// uv8 is not created here; callers set it or leave it null.
        /// </summary>
        public PolygonData(Vector3 localHorizontal, Vector3 localVertical, Vector3 localNormal, Vector3 bottomLeftCorner, Vector3 rectSize)
        {
            localVertices = new List<Vector3>();
            verticesHeights = new List<float>();
            triangles = new List<int>();

            this.localHorizontal = localHorizontal;
            this.localVertical = localVertical;
            this.localNormal = localNormal;
            this.bottomLeftCorner = bottomLeftCorner;
            this.rectSize = rectSize;
        }

        public List<ScpSurface> ConvertToSurfaces(ScpMBEntity parentMBEntity, ScpMBEntity wpMbParentEntity, IScpEntity wpParentEntity)
        {
            List<ScpSurface> surfaces = new List<ScpSurface>();
            //Creating a surface for each triangle
            for (int i = 0; i < triangles.Count; i += 3)
            {
                // Each index triple becomes a three-point surface sharing the polygon's axes; e.g.
                // 6 indices give 2 surfaces.
                ScpWorldPoint wp1 = ScpWorldPoint.CreateLocal(localVertices[triangles[i]], wpMbParentEntity, wpParentEntity);
                ScpWorldPoint wp2 = ScpWorldPoint.CreateLocal(localVertices[triangles[i + 1]], wpMbParentEntity, wpParentEntity);
                ScpWorldPoint wp3 = ScpWorldPoint.CreateLocal(localVertices[triangles[i + 2]], wpMbParentEntity, wpParentEntity);

                List<ScpWorldPoint> borderWorldPoints = new List<ScpWorldPoint>();
                borderWorldPoints.Add(wp1);
                borderWorldPoints.Add(wp2);
                borderWorldPoints.Add(wp3);

                ScpSurface surface = new ScpSurface(borderWorldPoints, parentMBEntity, localHorizontal, localVertical);
                surfaces.Add(surface);
            }

            return surfaces;
        }

        public void DebugTriangles( float duration, Color color)
        {
            // The loop stops before an incomplete trailing triple, and triangles with an index
            // past the vertex list are skipped.
            for (int i = 0; i + 2 < triangles.Count; i += 3)
            {
                int u = triangles[i];
                int v = triangles[i + 1];
                int w = triangles[i + 2];
                if(u >= localVertices.Count || v >= localVertices.Count || w >= localVertices.Count)
                    continue;
                // Local coordinates are drawn as world positions, so the lines show in place only
                // when the owner sits at the world origin.
                Debug.DrawLine(localVertices[triangles[i]], localVertices[triangles[i + 1]], color, duration);
                Debug.DrawLine(localVertices[triangles[i + 1]], localVertices[triangles[i + 2]], color, duration);
                Debug.DrawLine(localVertices[triangles[i + 2]], localVertices[triangles[i]], color, duration);
            }
        }
    }

    /// <summary>
    /// Container for one mesh's vertices, two UV channels, indices and material; the lists are held
    /// by reference.
    /// </summary>
    public class MeshData
    {
        public List<Vector3> vertices;
        public List<Vector2> uv;
        public List<Vector2> uv8;
        public List<int> triangles;
        public Material material;


        /// <summary>
        /// Leaves uv8 and material null.
        /// </summary>
        public MeshData()
        {
            vertices = new List<Vector3>();
            uv = new List<Vector2>();
            triangles = new List<int>();
        }

        public MeshData(List<Vector3> vertices, List<Vector2> uv, List<Vector2> uv8, List<int> triangles, Material material)
        {
            // Stores the passed lists themselves, so later changes to them show through this
            // MeshData.
            this.vertices = vertices;
            this.uv = uv;
            this.uv8 = uv8;
            this.triangles = triangles;
            this.material = material;
        }
    }
}
