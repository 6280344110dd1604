/*
 * Holds this entity's tile mesh surfaces by face direction and rebuilds its mesh lazily. Changing
 * the seed, filling param or texture scale after initialization calls PlanTileMeshGeneration. That
 * either asks a parent ScpMultiSurfaceMesh to regenerate or raises a flag that LateUpdate
 * consumes. GenerateTileMesh clears the flag, rebuilds the surfaces through the subclass override,
 * then seeds Random and fills the tiles. Subclasses must put their work in the two virtual steps.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An entity meshed from tile mesh surfaces: each surface is divided into mesh tiles, the filler of the surface
/// filling param groups the tiles into bricks, and the TileMeshBuilder builds the Unity mesh from the bricks.
/// A tile mesh inside a multi surface mesh is merged into its parent's mesh, unless it generates its mesh on its own object.
/// </summary>
public class TileMesh : ScpMBEntity
{
    //-------------- PROPERTIES --------------
    [SerializeField] protected int generationSeed = -1;
    /// <summary>
    /// A change smaller than UnityExtensions.DEFAULT_EPSILON is ignored, so it does not trigger a
    /// rebuild.
    /// </summary>
    [SerializeField] protected float textureScaleModifier = 1.0f;
    [SerializeField] protected bool isRectangleSurface = false;
    [SerializeField] protected bool shouldGenerateMeshOnObject = false;
    /// <summary>
    /// When false, Initialize plans nothing, and the mesh waits until a setter or a caller plans a
    /// generation.
    /// </summary>
    [SerializeField] protected bool shouldPlanGenerationOnInit = true;

    protected ScpSurfaceFillingParam surfaceFillingParam = null;
    /// <summary>
    /// A face direction's list is created on the first AddTileMeshSurface for that direction.
    /// </summary>
    protected Dictionary<EFaceDirection, List<TileMeshSurface>> tileMeshSurfaces = new Dictionary<EFaceDirection, List<TileMeshSurface>>();

    /// <summary>
    /// Raised by PlanTileMeshGeneration and read in LateUpdate, so several changes in one frame
    /// cost one generation.
    /// </summary>
    private bool shouldGenerateTileMeshThisFrame = false;

    //-------------- GETTERS/SETTERS --------------
    public int GetGenerationSeed()
    {
        return generationSeed;
    }

    public void SetGenerationSeed(int newGenerationSeed = -1)
    {
        // -1 means a new random seed is drawn in the range 0 to 999999, because the integer
        // Random.Range excludes its maximum.
        if (newGenerationSeed == -1)
        {
            newGenerationSeed = Random.Range(0, 1000000);
        }

        // An unchanged seed returns early and schedules no rebuild.
        if (newGenerationSeed == generationSeed)
        {
            return;
        }

        generationSeed = newGenerationSeed;

        // Before initialization the value is only stored; Initialize plans the first generation if
        // shouldPlanGenerationOnInit is set.
        if (!HasBeenInitialized())
        {
            return;
        }

        PlanTileMeshGeneration();
    }

    public ScpSurfaceFillingParam GetSurfaceFillingParam()
    {
        return surfaceFillingParam;
    }

    public void SetSurfaceFillingParam(ScpSurfaceFillingParam newSurfaceFillingParam)
    {
        // Reference comparison: only a different param object triggers a rebuild.
        if (newSurfaceFillingParam == surfaceFillingParam)
        {
            return;
        }

        surfaceFillingParam = newSurfaceFillingParam;

        if (!HasBeenInitialized())
        {
            return;
        }

        PlanTileMeshGeneration();
    }

    public void SetTextureScaleModifier(float newTextureScaleModifier)
    {
        if (UnityExtensions.AlmostEqual(newTextureScaleModifier, textureScaleModifier, UnityExtensions.DEFAULT_EPSILON))
        {
            return;
        }

        textureScaleModifier = newTextureScaleModifier;

        if (!HasBeenInitialized())
        {
            return;
        }

        PlanTileMeshGeneration();
    }

    public bool IsRectangleSurface()
    {
        return isRectangleSurface;
    }

    public void SetIsRectangleSurface(bool newIsRectangleSurface)
    {
        // Nothing is replanned here; the flag is read only by code that runs during a later
        // generation.
        isRectangleSurface = newIsRectangleSurface;
    }

    public void SetShouldGenerateMeshOnObject(bool newShouldGenerateMeshOnObject)
    {
        shouldGenerateMeshOnObject = newShouldGenerateMeshOnObject;
    }

    public void SetShouldPlanGenerationOnInit(bool newShouldPlanGenerationOnInit)
    {
        shouldPlanGenerationOnInit = newShouldPlanGenerationOnInit;
    }

    public List<TileMeshSurface> GetAllTileMeshSurfaces()
    {
        // A new list is built on each call, in the dictionary's enumeration order.
        List<TileMeshSurface> allTileMeshSurfaces = new List<TileMeshSurface>();
        foreach (List<TileMeshSurface> faceTileMeshSurfaces in tileMeshSurfaces.Values)
        {
            allTileMeshSurfaces.AddRange(faceTileMeshSurfaces);
        }

        return allTileMeshSurfaces;
    }

    public void AddTileMeshSurface(TileMeshSurface tileMeshSurface, EFaceDirection faceDirection)
    {
        if (!tileMeshSurfaces.ContainsKey(faceDirection))
        {
            tileMeshSurfaces.Add(faceDirection, new List<TileMeshSurface>());
        }

        tileMeshSurfaces[faceDirection].Add(tileMeshSurface);
    }

    public void ClearTileMeshSurfaces()
    {
        tileMeshSurfaces.Clear();
    }

    public void SetProperties(bool newShouldPlanGenerationOnInit, IScpEntity parentEntity, bool newIsRectangleSurface, string newEntityName = "")
    {
        base.SetProperties(parentEntity, newEntityName);

        SetShouldPlanGenerationOnInit(newShouldPlanGenerationOnInit);
        SetIsRectangleSurface(newIsRectangleSurface);
    }

    //-------------- UNITY METHODS --------------
    protected void LateUpdate()
    {
        if (shouldGenerateTileMeshThisFrame)
        {
            GenerateTileMesh();
        }
    }

    //-------------- ENTITY INTERFACE METHODS --------------
    public override void Initialize()
    {
        base.Initialize();

        if (shouldPlanGenerationOnInit)
        {
            PlanTileMeshGeneration();
        }
    }

    //-------------- FUNCTIONS --------------
    public void AddMissingComponents()
    {
        if (GetComponent<MeshFilter>() == null)
        {
            gameObject.AddComponent<MeshFilter>();
        }

        if (GetComponent<MeshRenderer>() == null)
        {
            gameObject.AddComponent<MeshRenderer>();
        }
    }

    public void ClearMesh()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (meshFilter == null || meshFilter.sharedMesh == null)
        {
            return;
        }

        Mesh meshToClear = meshFilter.sharedMesh;
        // The suffix marks the mesh before it goes to the pooler.
        meshToClear.name += "_disposed";
        ScpObjectPooler.DisposeOf(meshToClear);

        // Detaches the filter so it no longer points at the disposed mesh.
        meshFilter.sharedMesh = null;
    }

    // The mesh is generated in LateUpdate. A tile mesh merged into a multi surface mesh lets its parent regenerate it.
    public void PlanTileMeshGeneration()
    {
        // A destroyed entity never schedules work.
        if (hasBeenDestroyed)
        {
            return;
        }

        // When the mesh belongs on this object, the parent lookup is skipped. GetComponentInParent
        // also checks this object itself.
        ScpMultiSurfaceMesh parentMultiSurfaceMesh = shouldGenerateMeshOnObject ? null : GetComponentInParent<ScpMultiSurfaceMesh>();
        if (parentMultiSurfaceMesh != null)
        {
            parentMultiSurfaceMesh.PlanMeshGeneration();
            return;
        }

        shouldGenerateTileMeshThisFrame = true;
    }

    public virtual void GenerateTileMesh(bool shouldGenerateMesh = true)
    {
        // Cleared first, so a direct call also cancels a generation pending for LateUpdate.
        shouldGenerateTileMeshThisFrame = false;

        ComputeTileMeshSurfacesFromBorderPoints();
        // The mesh is built only if the caller asks and the object makes its own mesh. For
        // example, GenerateTileMesh(true) with shouldGenerateMeshOnObject false passes false.
        GenerateAndFillMeshTiles(shouldGenerateMesh && shouldGenerateMeshOnObject);
    }

    // The tile mesh surfaces come from the border points of the sub classes
    public virtual void ComputeTileMeshSurfacesFromBorderPoints()
    {
    }

    // Same seed, same tiles and bricks
    public virtual void GenerateAndFillMeshTiles(bool shouldGenerateMesh = true)
    {
        // This seeds the shared UnityEngine.Random, so draws after this call repeat for a given
        // seed. It also resets the random state for any other code using UnityEngine.Random.
        Random.InitState(generationSeed);
    }
}
