/*
 * Entity whose mesh is built from surface objects: each surface generates a tile mesh with the
 * shared generation seed, and the tiles are merged onto this GameObject. Links, edits and seed
 * changes do not rebuild at once. PlanMeshGeneration raises a flag, and LateUpdate builds once for
 * all changes planned that frame. The class also exposes its mesh, transform and renderer for mesh
 * export, and ScpMultiSurfaceMeshParams carries the seed into SetProperties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScpMultiSurfaceMesh : ScpMBEntity, IMeshExportable
{
    /// <summary>
    /// -1 means no seed chosen yet; SetGenerationSeed also treats -1 as a request for a random
    /// seed.
    /// </summary>
    protected int generationSeed = -1;

    private MeshFilter _meshFilter;
    private MeshCollider _meshCollider;

    /// <summary>
    /// Set by PlanMeshGeneration, cleared by GenerateSurfaceMeshes and Delete, and polled by
    /// LateUpdate.
    /// </summary>
    private bool shouldGenerateMeshThisFrame = false;

    public MeshFilter GetMeshFilter()
    {
        // The lookup is cached; Unity's null check also re-fetches the component after it has been
        // destroyed.
        if (_meshFilter == null)
        {
            _meshFilter = GetComponent<MeshFilter>();
        }

        return _meshFilter;
    }

    public MeshCollider GetMeshCollider()
    {
        if (_meshCollider == null)
        {
            _meshCollider = GetComponent<MeshCollider>();
        }

        return _meshCollider;
    }

    /// <summary>
    /// The base returns an empty list, so GenerateSurfaceMeshes builds nothing unless a subclass
    /// supplies surfaces.
    /// </summary>
    public virtual List<ScpSurfaceObject> GetSurfaceObjects()
    {
        return new List<ScpSurfaceObject>();
    }

    public int GetGenerationSeed()
    {
        return generationSeed;
    }

    public void SetGenerationSeed(int newGenerationSeed = -1)
    {
        if (newGenerationSeed == -1)
        {
            // Random.Range with ints excludes the upper bound, so the seed falls in 0..999999.
            newGenerationSeed = UnityEngine.Random.Range(0, 1000000);
        }

        // With an unchanged seed, nothing is marked edited or rebuilt.
        if (newGenerationSeed == generationSeed)
        {
            return;
        }

        generationSeed = newGenerationSeed;

        // Before initialization the seed is only stored; surfaces still receive it later, because
        // GenerateSurfaceMeshes passes it to each surface.
        if (!HasBeenInitialized())
        {
            return;
        }

        EntityEdited();

        foreach (ScpSurfaceObject surface in GetSurfaceObjects())
        {
            surface.SetGenerationSeed(generationSeed);
        }

        PlanMeshGeneration();
        ScpUIManager.GetRef()?.RefreshUIOfTypes(EUIDisplayerType.INSPECTOR);
    }

    public void SetShouldGenerateMeshThisFrame(bool newShouldGenerateMeshThisFrame) { shouldGenerateMeshThisFrame = newShouldGenerateMeshThisFrame; }
    public bool ShouldGenerateMeshThisFrame() { return shouldGenerateMeshThisFrame; }

    public override void OnLinkAdded(ScpEntityLink2 newLink)
    {
        base.OnLinkAdded(newLink);

        ScpEntityLinkPort theLinkPort = newLink.GetLinkPortOfHolder(this);

        if (theLinkPort != null)
        {
            // Rebuilds when this entity's port is not the link's master, or when every port is a
            // master. Links that hold no port of this entity are ignored.
            if (!newLink.IsPortMaster(theLinkPort) || newLink.AreAllPortsMasters())
            {
                PlanMeshGeneration();
            }
        }
    }

    public override void OnLinkRemoved(ScpEntityLink2 linkToRemove)
    {
        base.OnLinkRemoved(linkToRemove);

        // Removal always plans a rebuild, with no port check.
        PlanMeshGeneration();
    }

    public override void SetIsPreview(bool isPreview)
    {
        base.SetIsPreview(isPreview);

        foreach (ScpSurfaceObject surface in GetSurfaceObjects())
        {
            surface.SetIsPreview(isPreview);
        }

        // Preview uses the layer named "Outlined"; otherwise the object goes back to "Default".
        gameObject.layer = isPreview ? LayerMask.NameToLayer("Outlined") : LayerMask.NameToLayer("Default");
    }

    protected void SetProperties(ScpMultiSurfaceMeshParams multiSurfaceMeshParams, IScpEntity parentEntity, string newEntityName = "")
    {
        base.SetProperties(parentEntity, newEntityName);
        // A -1 seed in the params leads to a random seed.
        SetGenerationSeed(multiSurfaceMeshParams.generationSeed);
    }

    protected void Update()
    {
        // Debug builds only: Space picks a new random seed. Once the entity is initialized,
        // SetGenerationSeed already plans the rebuild, so the second call only sets the same flag
        // again.
        if(Input.GetKeyDown(KeyCode.Space) && Debug.isDebugBuild)
        {
            SetGenerationSeed();
            PlanMeshGeneration();
        }
    }

    protected void LateUpdate()
    {
        // LateUpdate runs after every Update, so all rebuilds planned during the frame are built
        // together.
        if(shouldGenerateMeshThisFrame)
        {
            GenerateSurfaceMeshes();
        }
    }

    public override void Initialize()
    {
        // The mesh components are added first, so they exist before the base initialization runs.
        AddMissingComponents();
        base.Initialize();
    }

    private void AddMissingComponents()
    {
        if (GetComponent<MeshFilter>() == null)
        {
            gameObject.AddComponent<MeshFilter>();
        }

        if (GetComponent<MeshRenderer>() == null)
        {
            gameObject.AddComponent<MeshRenderer>();
        }

        if (GetComponent<MeshCollider>() == null)
        {
            gameObject.AddComponent<MeshCollider>();
        }
    }

    public override void Delete()
    {
        // Surfaces are deleted before the entity, and the flag is cleared last so LateUpdate does
        // not build a rebuild queued earlier.
        foreach (ScpSurfaceObject surface in GetSurfaceObjects())
        {
            surface.Delete();
        }

        base.Delete();
        shouldGenerateMeshThisFrame = false;
    }

    public void PlanMeshGeneration()
    {
        // A destroyed entity never plans a rebuild.
        if(hasBeenDestroyed)
        {
            return;
        }

        shouldGenerateMeshThisFrame = true;

        // Test mode asks for an immediate build, but GenerateSurfaceMeshes returns at once in test
        // mode, leaving the flag set.
        if(ScpStateManager.IsInTestMode())
        {
            GenerateSurfaceMeshes();
        }
    }

    public void ForceMeshGeneration()
    {
        // Builds now without waiting for LateUpdate; the flag is still cleared inside.
        GenerateSurfaceMeshes();
    }

    protected virtual void GenerateSurfaceMeshes()
    {
        if (ScpStateManager.IsInTestMode())
        {
            return;
        }

        // The flag is cleared before the empty check, so an entity with no surfaces is not retried
        // every frame.
        shouldGenerateMeshThisFrame = false;

        List<ScpSurfaceObject> surfaces = GetSurfaceObjects();

        if (surfaces.Count == 0)
        {
            return;
        }

        ScpProfiler.StartMeasurement(nameof(GenerateSurfaceMeshes));
        ScpProfiler.StartMeasurement("GenerateTileMesh");
        List<TileMesh> listOfBuildedTiles = new List<TileMesh>();

        foreach (ScpSurfaceObject surface in surfaces)
        {
            // Every surface is given the current seed before it builds its tile mesh.
            surface.SetGenerationSeed(generationSeed);
            surface.GenerateTileMesh();
            listOfBuildedTiles.Add(surface);
        }

        ScpProfiler.EndCurrentMeasurement();
        ScpProfiler.StartMeasurement("GenerateAndMergeTileMeshesInParent");

        // All tiles are built before the merge; if no TileMeshBuilder reference exists, no merge
        // happens.
        TileMeshBuilder.GetRef()?.GenerateAndMergeTileMeshesInParent(listOfBuildedTiles, gameObject);
        ScpProfiler.EndCurrentMeasurement();
        ScpProfiler.StartMeasurement("UpdateMeshCollider");
        // The collider refresh follows the merge so that it picks up the new meshes.
        UpdateMeshCollider();
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("UpdateGizmo");
        if (GetGizmo() != null)
        {
            GetGizmo().UpdateGizmos();
        }
        ScpProfiler.EndCurrentMeasurement();
        // The measurements are nested, so the last two calls close UpdateGizmo and then the outer
        // measurement; the early return happens before any measurement starts.
        ScpProfiler.EndCurrentMeasurement();
    }

    public void UpdateMeshCollider()
    {
        if(GetMeshCollider() == null || GetMeshFilter() == null)
        {
            return;
        }

        // Child colliders are refreshed even when the root mesh is missing or too small.
        UpdateSubMeshColliders();

        // A root mesh with fewer than 2 vertices is not assigned, which leaves the previous
        // collider mesh in place.
        if (GetMeshFilter().sharedMesh == null || GetMeshFilter().sharedMesh.vertexCount < 2)
        {
            return;
        }

        GetMeshCollider().sharedMesh = GetMeshFilter().sharedMesh;
    }

    private void UpdateSubMeshColliders()
    {
        foreach (Transform child in transform)
        {
            // Only direct children whose names start with "Mesh" are handled, and a missing
            // collider is added to them.
            if (child.name.StartsWith("Mesh"))
            {
                MeshFilter childMeshFilter = child.GetComponent<MeshFilter>();

                if (childMeshFilter != null)
                {
                    MeshCollider childMeshCollider = child.GetComponent<MeshCollider>();

                    if (childMeshCollider == null)
                    {
                        childMeshCollider = child.gameObject.AddComponent<MeshCollider>();
                    }

                    childMeshCollider.sharedMesh = childMeshFilter.sharedMesh;
                }
            }
        }
    }

    public void ClearMesh()
    {
        if (GetMeshFilter() == null || GetMeshFilter().sharedMesh == null)
        {
            return;
        }

        // The mesh is renamed and handed to the pooler, then both the filter and the collider are
        // detached from it.
        Mesh meshToClear = GetMeshFilter().sharedMesh;
        meshToClear.name += "_disposed";
        ScpObjectPooler.DisposeOf(meshToClear);

        GetMeshFilter().sharedMesh = null;

        if(GetMeshCollider() != null)
        {
            GetMeshCollider().sharedMesh = null;
        }
    }

    public override void OnStartModification(IScpEntity sourceEntity)
    {
        base.OnStartModification(sourceEntity);
        // Preview stays on for the whole modification, and OnEndModification switches it off.
        SetIsPreview(true);
    }

    public override void OnEndModification(IScpEntity sourceEntity)
    {
        // Preview is switched off and a rebuild planned before the base end handler runs.
        SetIsPreview(false);
        PlanMeshGeneration();
        base.OnEndModification(sourceEntity);
    }

    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
        PlanMeshGeneration();
        base.OnUpdateModification(sourceEntity);
    }

    public override void OnInstantModification(IScpEntity sourceEntity)
    {
        PlanMeshGeneration();
        base.OnInstantModification(sourceEntity);
    }


    //IMeshExportable implmentation
    public string GetName()
    {
        return this.name;
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public List<IExportable> GetChildren()
    {
        // No exportable children are reported.
        return new List<IExportable>();
    }

    public Vector3 GetWorldPosition()
    {
        // Reads the cached field directly, so before GetMeshFilter has run this falls back to the
        // transform position. The mesh bounds centre is in the mesh's local space.
        if (_meshFilter && _meshFilter.sharedMesh)
        {
            return _meshFilter.sharedMesh.bounds.center;
        }

        return transform.position;
    }

    public Quaternion GetWorldRotation()
    {
        return transform.rotation;
    }

    public Vector3 GetWorldScale()
    {
        return transform.lossyScale;
    }

    public void BeforeExport() { }
    public void AfterExport() { }

    public Mesh GetMesh()
    {
        if(GetMeshFilter() == null)
        {
            return null;
        }

        return GetMeshFilter().sharedMesh;
    }

    public MeshRenderer GetMeshRenderer()
    {
        return GetComponent<MeshRenderer>();
    }

    public void ResetOrigin()
    {
        // Not Compatible
    }
}

/// <summary>
/// Defaults to seed -1, which SetGenerationSeed turns into a random seed.
/// </summary>
public class ScpMultiSurfaceMeshParams
{
    public int generationSeed;

    public ScpMultiSurfaceMeshParams(int newGenerationSeed)
    {
        generationSeed = newGenerationSeed;
    }

    public ScpMultiSurfaceMeshParams()
    {
        generationSeed = -1;
    }
}
