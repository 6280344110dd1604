/*
 * Writes a Unity object hierarchy out as USD ASCII: a scene .usda at the configured path, one
 * .usda per distinct Mesh in a "meshes" folder, and PNG textures in a "textures" folder beside it.
 * ExportObjToUSD validates the parameters, then walks the IExportable tree recursively. Each plain
 * node becomes an Xform prim and each mesh node becomes a prim that references its mesh file,
 * while meshes and materials are collected into dictionaries shared with later steps. Materials
 * found during the walk are written under /World/Materials in the same scene file, and textured
 * ones have their textures saved to disk. Only after the scene text is complete are the collected
 * meshes written to their own files. All text goes through one shared StringBuilder and tab
 * counter via small writer helpers such as DefBraces, Equality and Variable, which nest through
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.VisualScripting;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;


public class ScpUSDExporter
{
    /// <summary>
    /// Set at the start of each ExportObjToUSD call; the root exportable and every output folder
    /// and path are read from it.
    /// </summary>
    ScpUSDExportParams exportParams;
    const string MESHES_FOLDER = "meshes";

    /// <summary>
    /// One entry per distinct Mesh asset, filled while the scene hierarchy is written;
    /// CreateMeshFilesFromList later writes one file per key, so objects sharing a Mesh share one
    /// file. TryAdd keeps the first exportable seen for each mesh.
    /// </summary>
    Dictionary<Mesh, IMeshExportable> meshes = new();
    /// <summary>
    /// Gives each Mesh a unique file-safe name, which fixes both its file name and the reference
    /// path written into the scene.
    /// </summary>
    Dictionary<Mesh, string> meshNames = new();

    /// <summary>
    /// Counts repeats of mesh instance prim names in the scene, so a second "Cube" becomes "Cube_1"
    /// and a third "Cube_2".
    /// </summary>
    Dictionary<string, int> objectNamesDuplicatesCount = new();

    /// <summary>
    /// Unique prim name per material, shared by the binding written on each mesh instance and by
    /// the Material prim written later, so both refer to the same path.
    /// </summary>
    Dictionary<Material, string> materialNames = new();
    /// <summary>
    /// Materials met while writing mesh instances; being a set, a material used by many renderers
    /// is written once under Materials.
    /// </summary>
    HashSet<Material> materialsToProcessInCurrentMesh = new();
    const string MATERIALS_PATH = "World/Materials";

    /// <summary>
    /// Relative PNG path recorded for each texture already saved, used to skip saving the same
    /// texture twice under the same path.
    /// </summary>
    Dictionary<Texture2D, string> texturePaths = new();
    const string TEXTURES_PATH = "textures";
    /// <summary>
    /// Maps the suffix used in saved texture file names to the material property read for it; for a
    /// material named "Wood", "_normal" reads "_BumpMap" and saves "textures/Wood_normal.png".
    /// </summary>
    Dictionary<string, string> textureSuffixesSaveToMaterial = new()
    {
        { "_complete", "_MainTex" },
        { "_normal", "_BumpMap" },
        { "_height", "_HeightMap" }
    };

    /// <summary>
    /// Target of every writer helper below; replaced by a fresh builder for the scene file and for
    /// each mesh file.
    /// </summary>
    StringBuilder currentStringBuilder = default;
    /// <summary>
    /// Indentation depth, written after each line break; Braces, Brackets and Parentheses raise it
    /// before their content and lower it after, so it returns to its earlier value once a block
    /// closes.
    /// </summary>
    int tabCount = 0;

    // -- TOP LEVEL FUNCTIONS -- //

    public void ExportObjToUSD(ScpUSDExportParams exportParams)
    {
        // Initialize export parameters
        this.exportParams = exportParams;
        // Cleared before validation, so names and meshes from a previous export never carry into
        // this one, even when validation fails.
        objectNamesDuplicatesCount = new();
        ResetMeshes();

        // Check if export parameters are valid
        if (!AreParamsValid(out string errorMessage))
        {
            Debug.LogError(errorMessage);
            return;
        }

        ScpLog.Debug("Exporting USD file to " + exportParams.GetFilePath());

        // Try catch general exceptions
        System.Globalization.CultureInfo userCulture = System.Globalization.CultureInfo.CurrentCulture;
        // The saved culture is put back in the finally block whatever happens inside.
        try
        {
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture; // USD numbers are written with '.'
            // The scene file must be written first: walking the hierarchy is what fills the meshes
            // dictionary used by the next call.
            CreateSceneUSDAFile();
            CreateMeshFilesFromList();
        }
        catch (Exception e)
        {
            // Any exception from either step, including the one CreateMesh throws, ends the export
            // here; files already written stay on disk.
            Debug.LogError(e.Message);
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = userCulture;
        }
    }

    // -- HELPER FUNCTIONS -- //

    bool AreParamsValid(out string errorMessage)
    {
        // Check if exportParams is valid
        if (exportParams == null)
        {
            errorMessage = "Export params are null";
            return false;
        }

        // Check if exportable is valid
        if (exportParams.GetExportable() == null)
        {
            errorMessage = "Exportable is null";
            return false;
        }

        // Check if file path is valid
        if (string.IsNullOrEmpty(exportParams.GetFilePath()))
        {
            errorMessage = "File path is null or empty";
            return false;
        }

        // Also requires an absolute path ending in ".usda"; errorMessage is then the one
        // IsFileValid set.
        if (!IsFileValid(exportParams.GetFilePath(), "usda", out errorMessage))
        {
            return false;
        }

        errorMessage = "";
        return true;
    }

    /// <summary>
    /// An invalid path only logs an error and writes nothing; scene and mesh files both come
    /// through here.
    /// </summary>
    void SaveUSDToFile(string filePath, string fileContent)
    {
        // Check if file is valid and delete it
        if (!IsFileValid(filePath, "usda", out string errorMessage))
        {
            Debug.LogError(errorMessage);
            return;
        }

        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

        // Write file content
        ScpLog.Debug("Writing USD file to " + filePath + " with content: " + fileContent);
        File.WriteAllText(filePath, fileContent);
    }

    /// <summary>
    /// Checks in order: non-empty, rooted (absolute), then ending in "." + extension; for "usda",
    /// "C:/out/scene.usda" passes while "out/scene.usda" fails as not rooted. errorMessage is "" on
    /// success.
    /// </summary>
    bool IsFileValid(string filePath, string extension, out string errorMessage)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            errorMessage = "File path is null or empty";
            return false;
        }

        // Check if file path is rooted
        if (!Path.IsPathRooted(filePath))
        {
            errorMessage = "File path is not rooted: " + filePath;
            return false;
        }

        // Check if file path has right extension
        if (!filePath.EndsWith("." + extension))
        {
            errorMessage = "File path is not a valid USD file because wrong extension: " + filePath;
            return false;
        }

        errorMessage = "";
        return true;
    }


    // -- USDA FILE FUNCTIONS -- //

    void CreateSceneUSDAFile()
    {
        // The whole scene text is built in memory before the file is touched.
        string fileContent = ConvertExportableToUSDASCII();
        SaveUSDToFile(exportParams.GetFilePath(), fileContent);
    }

    string ConvertExportableToUSDASCII()
    {
        // Only meshes is cleared here; meshNames keeps the entries it already has.
        meshes = new(); // Reset meshes

        currentStringBuilder = new StringBuilder();

        // Everything CreateHierarchy writes ends up inside the braces of the World prim.
        AddHeaderAndCreateWorld(() => CreateHierarchy());

        return currentStringBuilder.ToString();
    }

    // -- GENERAL FUNCTIONS -- //

    void AddHeaderAndCreateWorld(System.Action contentAction)
    {
        // Output begins "#usda 1.0", then the stage metadata block, then def Xform "World" { ...
        // }.
        AddHeader();
        AddHeaderParams();
        CreateWorld(contentAction);
    }

    void AddHeader()
    {
        Append("#usda 1.0");
        NewLine();
    }

    void AddHeaderParams()
    {
        // Stage metadata: defaultPrim names the World prim written next, Y is up and one unit is
        // one meter. Each entry gets its own indented line because newLine is true.
        Parentheses(() =>
        {
            Equality(() => Append("defaultPrim"), () => String("World"));
            NewLine();
            Equality(() => Append("upAxis"), () => String("Y"));
            NewLine();
            Equality(() => Append("metersPerUnit"), () => Append("1"));
        }, true);
        NewLine();
    }

    void CreateWorld(System.Action contentAction)
    {
        // World is the prim every scene path starts from, which is why material paths begin with
        // "World/".
        DefBraces(
            () => { Append("Xform"); Space(); String("World"); },
            () => { contentAction(); }
        );
    }

    /// <summary>
    /// Order matters: BeforeExport runs on the whole tree first, material state is reset, the walk
    /// fills materialsToProcessInCurrentMesh and materialNames, and only then can CreateMaterials
    /// write them inside World. AfterExport runs last, on every node.
    /// </summary>
    void CreateHierarchy()
    {
        IExportable exportable = exportParams.GetExportable();

        if (exportable == null)
        {
            return;
        }

        BeforeExport(exportable);
        // Clearing material state before the walk stops names and texture records from a previous
        // export from shaping this export's names or skipping its texture saves.
        ResetMaterials();

        CreateHierarchy(exportable);
        // Has to follow the walk, since it writes only the materials the walk enqueued.
        CreateMaterials();

        AfterExport(exportable);
    }

    void CreateHierarchy(IExportable exportable)
    {
        if (exportable == null)
        {
            ScpLog.Warning("Exportable is null, cannot create hierarchy.");
            return;
        }

        // The root's origin is reset once more right before writing; BeforeExport already reset
        // every node's origin.
        exportable.ResetOrigin();

        // The root is passed with no parent, so it gets zero translation and keeps its world
        // rotation and scale.
        ProcessExportable(exportable);
    }

    void ProcessExportable(IExportable exportable, IExportable parentExportable = null)
    {
        if (exportable == null)
        {
            ScpLog.Warning("Exportable is null, cannot process it.");
            return;
        }

        // Mesh nodes become referencing prims and plain nodes become Xform prims; in both cases
        // children are written inside the node's braces through the callback, with this node as
        // their parent.
        if (exportable is IMeshExportable meshExportable)
        {
            CreateMeshInstance(meshExportable, () => ProcessChildren(meshExportable), parentExportable);
            return;
        }

        CreateEmptyObject(exportable, () => ProcessChildren(exportable), parentExportable);
    }

    /// <summary>
    /// Post-order: every child's BeforeExport and ResetOrigin run before its parent's.
    /// </summary>
    void BeforeExport(IExportable exportable)
    {
        if (exportable == null)
        {
            return;
        }
        foreach (IExportable childExportable in exportable.GetChildren())
        {
            BeforeExport(childExportable);
        }
        exportable.BeforeExport();
        exportable.ResetOrigin();
    }

    /// <summary>
    /// Pre-order, the reverse of BeforeExport: a parent's AfterExport runs before its children's.
    /// </summary>
    void AfterExport(IExportable exportable)
    {
        if (exportable == null)
        {
            return;
        }

        exportable.AfterExport();

        foreach (IExportable childExportable in exportable.GetChildren())
        {
            AfterExport(childExportable);
        }
    }

    void ProcessChildren(IExportable exportable)
    {
        // Each child is written in the current node's body with this node as parent, so its
        // transform is made relative to it.
        foreach (IExportable childExportable in exportable.GetChildren())
        {
            ProcessExportable(childExportable, exportable);
        }
    }

    // -- HIERARCHY FUNCTIONS -- //

    // -- EMPTY OBJECT -- //

    void CreateEmptyObject(IExportable exportable, System.Action contentAction, IExportable parentExportable)
    {
        // Writes def Xform "Name" { transform ops, then children }. These names are not counted in
        // objectNamesDuplicatesCount, unlike mesh instance names.
        DefBraces(
            () => { Append("Xform"); Space(); String(ValidateName(exportable.GetName(), "Object")); },
            () => { AddTransformValues(exportable, parentExportable); NewLine(); contentAction(); }
        );
    }

    /// <summary>
    /// Returns defaultName for null or empty input; otherwise every character outside ASCII
    /// letters, digits and underscore becomes "_", and a leading digit gets "_" before it, e.g. "3D
    /// Box-1" becomes "_3D_Box_1".
    /// </summary>
    string ValidateName(string name, string defaultName)
    {
        // Check if name is null or empty
        if (string.IsNullOrEmpty(name))
        {
            return defaultName;  // Return the default name
        }

        // Replace invalid characters with underscores
        string pattern = @"[^a-zA-Z0-9_]";
        string replacement = "_";
        // Replace puts one "_" per replaced character, so validName keeps the input's length and
        // is non-empty for the digit check below.
        string validName = Regex.Replace(name, pattern, replacement);

        // Prepend an underscore if the name starts with a number
        if (char.IsDigit(validName[0]))
        {
            validName = "_" + validName;
        }

        return validName;
    }

    /// <summary>
    /// Writes rotation, scale and translation as values relative to the parent, then xformOpOrder
    /// listing translate, rotateZXY, scale; that list, not the order of the lines above it, decides
    /// how the ops combine.
    /// </summary>
    void AddTransformValues(IExportable exportable, IExportable parentExportable)
    {
        Vector3 rotation = GetLocalRotation(exportable, parentExportable);
        // Unity's eulerAngles are degrees, and Unity applies them Z, then X, then Y, which is the
        // order rotateZXY names.
        Variable("float3", "xformOp:rotateZXY", () => Append($"({rotation.x}, {rotation.y}, {rotation.z})"));

        Vector3 scale = GetLocalScale(exportable, parentExportable);
        Variable("float3", "xformOp:scale", () => Append($"({scale.x}, {scale.y}, {scale.z})"));

        Vector3 translation = GetLocalPosition(exportable, parentExportable);
        Variable("double3", "xformOp:translate", () => Append($"({translation.x}, {translation.y}, {translation.z})"));

        Variable("uniform token[]", "xformOpOrder", () => Brackets(() => { String("xformOp:translate"); Append(", "); String("xformOp:rotateZXY"); Append(", "); String("xformOp:scale"); }, false));
    }

    /// <summary>
    /// A root gets zero translation, so it sits at the origin whatever its world position; a child
    /// gets the plain difference of world positions, e.g. child (5, 0, 0) under parent (2, 0, 0)
    /// gives (3, 0, 0).
    /// </summary>
    Vector3 GetLocalPosition(IExportable exportable, IExportable parentExportable)
    {
        if (parentExportable == null)
        {
            return Vector3.zero;
        }

        return exportable.GetWorldPosition() - parentExportable.GetWorldPosition();
    }

    /// <summary>
    /// A root keeps its world scale; a child gets the per-axis ratio of world scales, e.g. child
    /// (2, 4, 1) under parent (2, 2, 1) gives (1, 2, 1).
    /// </summary>
    Vector3 GetLocalScale(IExportable exportable, IExportable parentExportable)
    {
        if (parentExportable == null)
        {
            return exportable.GetWorldScale();
        }

        return new Vector3(
            exportable.GetWorldScale().x / parentExportable.GetWorldScale().x,
            exportable.GetWorldScale().y / parentExportable.GetWorldScale().y,
            exportable.GetWorldScale().z / parentExportable.GetWorldScale().z
        );
    }

    /// <summary>
    /// A child's rotation is inverse(parent) * child, the rotation that, applied after the
    /// parent's, gives the child's world rotation; roots use their world rotation. Both come out as
    /// Euler angles in degrees.
    /// </summary>
    Vector3 GetLocalRotation(IExportable exportable, IExportable parentExportable)
    {
        if (parentExportable == null)
        {
            return exportable.GetWorldRotation().eulerAngles;
        }

        Quaternion localRotation = Quaternion.Inverse(parentExportable.GetWorldRotation()) * exportable.GetWorldRotation();
        return localRotation.eulerAngles;
    }

    // -- MESH INSTANCE -- //

    void CreateMeshFilesFromList()
    {
        // Create folder if it doesn't exist
        string meshFolder = exportParams.GetFileFolder() + "/" + MESHES_FOLDER;
        // Mesh files go in a "meshes" folder beside the scene file, matching the relative
        // reference paths written into the scene.
        if (!Directory.Exists(meshFolder))
        {
            Directory.CreateDirectory(meshFolder);
        }

        // One file per entry, written from the first exportable recorded for that Mesh.
        foreach (IMeshExportable mesh in meshes.Values)
        {
            CreateMeshFile(mesh);
        }
    }

    /// <summary>
    /// A node without a Mesh is skipped along with its children, since children are written only
    /// through the callback.
    /// </summary>
    void CreateMeshInstance(IMeshExportable meshExportable, System.Action contentAction, IExportable parentExportable)
    {
        Mesh mesh = meshExportable.GetMesh();
        if (mesh == null)
        {
            ScpLog.Warning("Mesh is null in " + meshExportable.GetName() + ", cannot create mesh instance.");
            return;
        }

        // Registration happens before CreateMeshInstanceData checks the MeshRenderer, so a mesh
        // whose instance is skipped for that reason still gets a file attempt later.
        meshes.TryAdd(mesh, meshExportable); // Add mesh to meshes list

        CreateMeshInstanceData(meshExportable, contentAction, parentExportable);
        MeshRenderer meshRenderer = meshExportable.GetMeshRenderer();
        // Materials are enqueued after the instance is written; the binding has already fixed
        // their names.
        EnqueueMeshMaterials(meshRenderer);
    }

    void CreateMeshInstanceData(IMeshExportable meshExportable, System.Action contentAction, IExportable parentExportable)
    {
        Mesh mesh = meshExportable.GetMesh();
        if (mesh == null)
        {
            ScpLog.Warning("Mesh is null in " + meshExportable.GetName() + ", cannot create mesh instance.");
            return;
        }

        MeshRenderer meshRenderer = meshExportable.GetMeshRenderer();
        if (meshRenderer == null)
        {
            ScpLog.Warning("MeshRenderer is null in " + meshExportable.GetName() + ", cannot create mesh instance.");
            return;
        }

        DefParentheses(
            () => { String(GetMeshInstanceName(meshExportable)); },
            () => { Equality(() => Append("instanceable"), () => String("false")); NewLine(); Equality(() => Append("prepend references"), () => Arobase(() => Append(GetMeshPath(mesh)))); },
            () =>
            {
                AddTransformValues(meshExportable, parentExportable);
                // Only sharedMaterial is bound; a null material has a null path, so no binding
                // line is written.
                AddMaterialBinding(meshRenderer.sharedMaterial);
                NewLine();
                contentAction();
                NewLine();
            }
        );
    }


    /// <summary>
    /// The first use of a name keeps it and records count 0; each later use increments the count
    /// and appends it.
    /// </summary>
    string GetMeshInstanceName(IMeshExportable meshExportable)
    {
        string name = ValidateName(meshExportable.GetName(), "MeshInstance");
        if (objectNamesDuplicatesCount.ContainsKey(name))
        {
            objectNamesDuplicatesCount[name]++;
            name = name + "_" + objectNamesDuplicatesCount[name];
        }
        else
        {
            objectNamesDuplicatesCount[name] = 0;
        }
        return name;
    }

    /// <summary>
    /// Cached per Mesh, so every instance of one mesh references the same file. If the base name is
    /// already taken by another mesh, _1, _2 and so on are tried, e.g. two different meshes named
    /// "Cube" become "Cube" and "Cube_1".
    /// </summary>
    string GetMeshName(Mesh mesh)
    {
        if (meshNames.TryGetValue(mesh, out string existingName))
        {
            return existingName;
        }

        string baseName = ValidateName(mesh.name, "Mesh");
        string meshName = baseName;
        int duplicateIndex = 0;
        while (meshNames.ContainsValue(meshName))
        {
            duplicateIndex++;
            meshName = baseName + "_" + duplicateIndex;
        }

        meshNames[mesh] = meshName;
        return meshName;
    }

    /// <summary>
    /// Relative to the scene file's folder, e.g. "meshes/Cube.usda".
    /// </summary>
    string GetMeshPath(Mesh mesh)
    {
        string meshName = GetMeshName(mesh);

        return MESHES_FOLDER + "/" + meshName + ".usda";
    }

    /// <summary>
    /// The same relative path prefixed with the export folder, giving where the file is actually
    /// written.
    /// </summary>
    string GetMeshFullPath(Mesh mesh)
    {
        return exportParams.GetFileFolder() + "/" + GetMeshPath(mesh);
    }

    /// <summary>
    /// Each mesh file is a standalone stage with its own header, World prim and Mesh prim.
    /// </summary>
    void CreateMeshFile(IMeshExportable meshExportable)
    {
        // Empties the material set left from the scene file; materials are written only into the
        // scene.
        materialsToProcessInCurrentMesh.Clear();

        string filePath = GetMeshFullPath(meshExportable?.GetMesh());

        // Delete existing file
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

        // A fresh builder is needed because every writer helper appends to currentStringBuilder.
        currentStringBuilder = new StringBuilder();

        AddHeaderAndCreateWorld(() => CreateMesh(meshExportable));

        string fileContent = currentStringBuilder.ToString();

        SaveUSDToFile(filePath, fileContent);
    }

    /// <summary>
    /// Throws instead of warning, which ends the mesh file loop through the catch in
    /// ExportObjToUSD. The prim name is mesh.name with spaces turned into underscores, or "Mesh"
    /// when empty.
    /// </summary>
    void CreateMesh(IMeshExportable meshExportable)
    {
        Mesh mesh = meshExportable.GetMesh();
        MeshRenderer meshRenderer = meshExportable.GetMeshRenderer();

        if (!mesh || !meshRenderer)
        {
            throw new Exception("Mesh or MeshRenderer is null in " + meshExportable.GetName());
        }

        string meshName = mesh.name;
        if (string.IsNullOrEmpty(meshName))
        {
            meshName = "Mesh";
        }
        meshName = meshName.Replace(" ", "_");

        DefBraces(
            () => { Append("Mesh"); Space(); String(meshName); },
            () => CreateMeshData(meshExportable)
        );
    }

    /// <summary>
    /// Writes the mesh as triangles: every face has 3 vertices, indices come straight from
    /// mesh.triangles, and normals and UVs are expanded to one value per triangle corner.
    /// </summary>
    void CreateMeshData(IMeshExportable meshExportable)
    {
        Mesh mesh = meshExportable.GetMesh();
        if (mesh == null)
        {
            throw new Exception("Mesh is null in " + meshExportable.GetName());
        }

        // Vertices
        int[] faceVertexCounts = new int[mesh.triangles.Length / 3];
        // The triangle index count divided by 3 gives the face count, e.g. 12 indices give
        // faceVertexCounts [3, 3, 3, 3].
        for (int i = 0; i < mesh.triangles.Length / 3; i++)
        {
            faceVertexCounts[i] = 3;
        }
        Variable("int[]", "faceVertexCounts", () => IntArray(faceVertexCounts));

        int[] faceVertexIndices = mesh.triangles;
        Variable("int[]", "faceVertexIndices", () => IntArray(faceVertexIndices));

        // Normals and UVs are written only when the mesh has them; faceVarying interpolation
        // matches their one-per-corner layout.
        if (mesh.normals.Length > 0)
        {
            Vector3[] normals = CreateFaceVaryingNormals(mesh);
            Variable("normal3f[]", "normals", () => { Vector3Array(normals); Parentheses(() => { NewLine(); Equality(() => Append("interpolation"), () => String("faceVarying")); }, true); });
        }

        // points keep one entry per mesh vertex, which faceVertexIndices index into.
        Vector3[] points = GetRelativeMeshVertices(meshExportable);
        Variable("point3f[]", "points", () => Vector3Array(points));

        // UV coordinates
        if (mesh.uv.Length > 0)
        {
            Vector2[] faceVaryingUVs = CreateFaceVaryingUVs(mesh);

            Variable("float2[]", "primvars:st", () => { Vector2Array(faceVaryingUVs); Parentheses(() => { NewLine(); Equality(() => Append("interpolation"), () => String("faceVarying")); }, true); });
        }
    }

    /// <summary>
    /// Returns the mesh vertices shifted by the gap between the exportable's world position and its
    /// transform's position, e.g. world position (1, 0, 0) with transform position (0, 0, 0) moves
    /// every vertex by (-1, 0, 0). mesh.vertices returns a copy, so the Mesh itself is left
    /// unchanged. Null input gives null.
    /// </summary>
    Vector3[] GetRelativeMeshVertices(IMeshExportable meshExportable)
    {
        if (meshExportable == null)
        {
            return null;
        }

        Mesh mesh = meshExportable.GetMesh();
        if (mesh == null)
        {
            return null;
        }

        Vector3 meshExportablePosition = meshExportable.GetTransform().position;

        Vector3[] vertices = mesh.vertices;

        Vector3 distanceToCentroid = meshExportable.GetWorldPosition() - meshExportablePosition;

        // Recompute vertices based on distance to centroid of the mesh
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] -= distanceToCentroid;
        }

        return vertices;
    }

    /// <summary>
    /// One UV per triangle corner, so the result is as long as the index list, e.g. triangles [0,
    /// 1, 2, 2, 1, 3] give uv[0], uv[1], uv[2], uv[2], uv[1], uv[3].
    /// </summary>
    Vector2[] CreateFaceVaryingUVs(Mesh mesh)
    {
        int[] indices = mesh.triangles;
        Vector2[] uvs = mesh.uv;
        Vector2[] finalUVs = new Vector2[indices.Length];
        for (int i = 0; i < indices.Length; i++)
        {
            finalUVs[i] = uvs[indices[i]];
        }
        return finalUVs;
    }

    /// <summary>
    /// The same per-corner expansion as CreateFaceVaryingUVs, applied to normals.
    /// </summary>
    Vector3[] CreateFaceVaryingNormals(Mesh mesh)
    {
        int[] indices = mesh.triangles;
        Vector3[] normals = mesh.normals;
        Vector3[] finalNormals = new Vector3[indices.Length];
        for (int i = 0; i < indices.Length; i++)
        {
            finalNormals[i] = normals[indices[i]];
        }
        return finalNormals;
    }

    /// <summary>
    /// A null renderer or null material array adds nothing; null entries inside the array are still
    /// added and are skipped later by CreateMaterial.
    /// </summary>
    void EnqueueMeshMaterials(MeshRenderer meshRenderer)
    {
        if (meshRenderer == null || meshRenderer.sharedMaterials == null)
        {
            return;
        }

        materialsToProcessInCurrentMesh.AddRange(meshRenderer.sharedMaterials);
    }

    // -- MESH FUNCTIONS -- //

    void ResetMeshes()
    {
        meshes = new();
        meshNames = new();
        materialsToProcessInCurrentMesh.Clear();
    }

    // -- MATERIAL FUNCTIONS -- //

    string GetMaterialPathInFile(Material material)
    {
        // Returns "World/Materials/Name"; a null material gives null, which AddMaterialBinding
        // takes as no binding. A material not yet named is named here, so its first binding fixes
        // its name.
        if (material == null)
        {
            return null;
        }

        if (!materialNames.TryGetValue(material, out string materialName))
        {
            string materialNameInFile = GetMaterialName(material);
            return MATERIALS_PATH + "/" + materialNameInFile;
        }

        return MATERIALS_PATH + "/" + materialName;
    }

    /// <summary>
    /// Same unique naming as GetMeshName, with "new_material" as fallback, e.g. two distinct
    /// materials both named "Wood" become "Wood" and "Wood_1".
    /// </summary>
    string GetMaterialName(Material material)
    {
        if (material == null)
        {
            return null;
        }

        if (materialNames.TryGetValue(material, out string materialNameInFile))
        {
            return materialNameInFile;
        }

        string baseMaterialName = ValidateName(material.name, "new_material");
        string materialName = baseMaterialName;
        int duplicateIndex = 0;
        while (materialNames.ContainsValue(materialName))
        {
            duplicateIndex++;
            materialName = baseMaterialName + "_" + duplicateIndex;
        }

        materialNames[material] = materialName;
        return materialName;
    }

    // -- USDA FILE MATERIAL FUNCTIONS -- //

    void CreateMaterials()
    {
        CreateMaterialsSection();
    }

    void CreateMaterialsSection()
    {
        // Writes def Xform "Materials" inside World, which gives the "World/Materials" prefix held
        // in MATERIALS_PATH.
        DefBraces(() => { Append("Xform"); Space(); String("Materials"); }, CreateMaterialsInFile);
    }

    void CreateMaterialsInFile()
    {
        // Holds materials from every mesh instance in the scene; null entries reach CreateMaterial
        // and are skipped there.
        foreach (Material material in materialsToProcessInCurrentMesh)
        {
            string materialPath = GetMaterialPathInFile(material);
            CreateMaterial(material, materialPath);
        }
    }

    /// <summary>
    /// Textured materials get a texture shader network and have their textures saved after the prim
    /// text is written; others get a flat diffuse colour.
    /// </summary>
    void CreateMaterial(Material material, string materialPath)
    {
        if (material == null)
        {
            ScpLog.Warning("Material is null, cannot create material.");
            return;
        }

        string materialName = GetMaterialName(material);
        bool isMaterialTextured = IsMaterialTextured(material);

        DefBraces(
            () => { Append("Material"); Space(); String(materialName); },
            () => { if (isMaterialTextured) { CreateTexturedMaterial(material, materialPath); } else { CreateColouredMaterial(material, materialPath); } }
        );

        if (isMaterialTextured)
        {
            SaveMaterialTextures(material);
        }
    }

    // -- MATERIAL COLOURED -- //

    bool IsMaterialTextured(Material material)
    {
        if (material == null)
        {
            return false;
        }

        // Check for a common texture property name, e.g., "_MainTex", in the material
        if (material.HasProperty("_MainTex") && material.GetTexture("_MainTex") != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Without a _Color property the material keeps the inputs written by CreateMaterialInfos but
    /// gets no PBRShader prim.
    /// </summary>
    void CreateColouredMaterial(Material material, string materialPath)
    {
        CreateMaterialInfos(material, materialPath);

        if (!material.HasProperty("_Color"))
        {
            ScpLog.Warning("Material " + material.name + " does not have a _Color property, cannot create material.");
            return;
        }

        Color color = material.GetColor("_Color");
        // Only r, g and b are written; alpha is left out.
        CreateMaterialPBRShader(material, materialPath, () => Variable("color3f", "inputs:diffuseColor", () => Append($"({color.r}, {color.g}, {color.b})")));
    }

    // -- MATERIAL TEXTURED -- //

    void CreateTexturedMaterial(Material material, string materialPath)
    {
        // Network built here: stReader reads the primvar named by the material's stPrimvarName
        // input, transform2d applies rotation, scale and offset, diffuseTexture samples the PNG,
        // and its rgb feeds PBRShader's diffuseColor.
        CreateMaterialInfos(material, materialPath);
        CreateMaterialPBRShader(material, materialPath, () => Variable("color3f", "inputs:diffuseColor.connect", () => Append("</" + materialPath + "/diffuseTexture.outputs:rgb>")));
        CreateMaterialSTReader(material, materialPath);
        CreateMaterialDiffuseTexture(material, materialPath);
        CreateMaterialTransform2D(material, materialPath);
    }

    /// <summary>
    /// Declares the material input holding the primvar name "st" that stReader connects to, and
    /// connects the material's surface output to PBRShader.
    /// </summary>
    void CreateMaterialInfos(Material material, string materialPath)
    {
        Equality(() => Append("token inputs:frame:stPrimvarName"), () => String("st"));
        NewLine();
        Equality(() => Append("token outputs:surface.connect"), () => Append("</" + materialPath + "/PBRShader.outputs:surface>"));
        NewLine();
        NewLine();
    }

    /// <summary>
    /// diffuseColorAction writes either a constant colour or a connection; metallic and roughness
    /// appear only when the material has those properties.
    /// </summary>
    void CreateMaterialPBRShader(Material material, string materialPath, System.Action diffuseColorAction)
    {
        DefBraces(
            () => { Append("Shader"); Space(); String("PBRShader"); },
            () =>
            {
                Equality(() => Append("uniform token info:id"), () => String("UsdPreviewSurface"));
                NewLine();
                diffuseColorAction?.Invoke();

                if (material.HasProperty("_Metallic"))
                {
                    Variable("float", "inputs:metallic", () => Append("" + material.GetFloat("_Metallic")));
                }
                if (material.HasProperty("_Roughness"))
                {
                    Variable("float", "inputs:roughness", () => Append("" + material.GetFloat("_Roughness")));
                }
                Append("token outputs:surface");
            }
        );
    }

    /// <summary>
    /// Reads the UV primvar named by the material's inputs:frame:stPrimvarName, which is "st",
    /// matching the "primvars:st" written into mesh files.
    /// </summary>
    void CreateMaterialSTReader(Material material, string materialPath)
    {
        DefBraces(
            () => { Append("Shader"); Space(); String("stReader"); },
            () =>
            {
                Equality(() => Append("uniform token info:id"), () => String("UsdPrimvarReader_float2"));
                NewLine();
                Equality(() => Append("token inputs:varname.connect"), () => Append("</" + materialPath + ".inputs:frame:stPrimvarName>"));
                NewLine();
                Append("float2 outputs:result");
            }
        );
    }

    void CreateMaterialDiffuseTexture(Material material, string materialPath)
    {
        // The same path SaveTexture uses for the "_complete" entry, whose texture is read from
        // _MainTex, e.g. "textures/Wood_complete.png".
        string texturePath = GetRelativeTexturePathWithoutExtension(material, "_complete") + ".png";

        string[] allowedTokens = { "auto", "raw", "sRGB" };

        DefBraces(
            () => { Append("Shader"); Space(); String("diffuseTexture");},
            () =>
            {
                Equality(() => Append("uniform token info:id"), () => String("UsdUVTexture"));
                NewLine();
                Equality(() => Append("asset inputs:file"), () => Arobase(texturePath));
                NewLine();
                Equality(() => Append("token inputs:sourceColorSpace"), () => String("sRGB"));
                // Adds the allowedTokens metadata after sourceColorSpace, followed by a line
                // break.
                Parentheses(() => Equality(() => Append("allowedTokens"), () => StringArray(allowedTokens)), true);
                NewLine();
                Equality(() => Append("float2 inputs:st.connect"), () => Append("</" + materialPath + "/transform2d.outputs:result>"));
                NewLine();
                Equality(() => Append("token inputs:wrapS"), () => String("repeat"));
                NewLine();
                Equality(() => Append("token inputs:wrapT"), () => String("repeat"));
                NewLine();
                Append("float3 outputs:rgb");
            }
        );
    }

    /// <summary>
    /// Texture transform taken from the material: _Rotation if present, else 0, plus the _MainTex
    /// tiling and offset as scale and translation.
    /// </summary>
    void CreateMaterialTransform2D(Material material, string materialPath)
    {
        DefBraces(
            () => { Append("Shader"); Space(); String("transform2d"); },
            () =>
            {
                Equality(() => Append("uniform token info:id"), () => String("UsdTransform2d"));
                NewLine();
                Equality(() => Append("token inputs:in.connect"), () => Append("</" + materialPath + "/stReader.outputs:result>"));
                NewLine();
                float textureRotation = 0;
                if (material.HasProperty("_Rotation"))
                {
                    textureRotation = material.GetFloat("_Rotation");
                }

                Variable("float", "inputs:rotation", () => Append("" + textureRotation));
                Vector2 scale = material.GetTextureScale("_MainTex");
                Variable("float2", "inputs:scale", () => Append(scale.ToString()));
                Vector2 translation = material.GetTextureOffset("_MainTex");
                Variable("float2", "inputs:translation", () => Append(translation.ToString()));
                Append("float2 outputs:result");
            }
        );
    }

    /// <summary>
    /// Called once per scene export, before the walk, so naming and saved-texture records start
    /// empty.
    /// </summary>
    void ResetMaterials()
    {
        materialNames = new();
        materialsToProcessInCurrentMesh.Clear();
        texturePaths.Clear();
    }

    /// <summary>
    /// Also names the material if it has no name yet, so materials are named in the order they are
    /// first bound.
    /// </summary>
    void AddMaterialBinding(Material material)
    {
        string materialPath = GetMaterialPathInFile(material);
        if (!string.IsNullOrEmpty(materialPath))
        {
            Equality(() => Append("rel material:binding"), () => Append("</" + materialPath + ">"));
            NewLine();
        }
    }

    // -- TEXTURE SAVING -- //

    void SaveMaterialTextures(Material material)
    {
        if (material == null)
        {
            ScpLog.Warning("Material is null, cannot save textures.");
            return;
        }

        // Save textures for each texture type in the material
        foreach (string textureSaveSuffix in textureSuffixesSaveToMaterial.Keys)
        {
            // Each save suffix maps to one material property, so "_height" saves _HeightMap as
            // "<material>_height.png".
            string textureSuffixInMaterial = GetTextureMaterialSuffix(textureSaveSuffix);

            if (string.IsNullOrEmpty(textureSuffixInMaterial))
            {
                ScpLog.Warning("Texture suffix in material is null or empty for material: " + material.name + ", texture suffix: " + textureSaveSuffix);
                continue;
            }
            
            SaveTexture(material, textureSuffixInMaterial, textureSaveSuffix);
        }
    }

    /// <summary>
    /// Saves one texture property to "textures/&lt;material&gt;&lt;suffix&gt;.png" unless the
    /// property is missing or empty, is not a Texture2D, or was already saved to that same path.
    /// The path is registered before the save.
    /// </summary>
    void SaveTexture(Material material, string textureSuffixInMaterial, string textureSaveSuffix)
    {
        if (!IsTextureValid(material, textureSuffixInMaterial, textureSaveSuffix))
        {
            ScpLog.Warning("Invalid texture in material: " + material.name + ", texture suffix: " + textureSuffixInMaterial + ", texture save suffix: " + textureSaveSuffix);
            return;
        }

        Texture2D texture = material.GetTexture(textureSuffixInMaterial) as Texture2D;
        if (texture == null)
        {
            ScpLog.Warning("Texture is null in material: " + material.name + ", texture suffix: " + textureSuffixInMaterial + ", texture save suffix: " + textureSaveSuffix);
            return;
        }

        // A texture already saved under a different path, from another material or suffix, is
        // saved again under this one; texturePaths keeps only its first path.
        if (HasTextureBeenProcessed(texture) && texturePaths[texture] == GetRelativeTexturePathWithoutExtension(material, textureSaveSuffix) + ".png")
        {
            ScpLog.Debug("Texture already processed: " + material.name + ", texture suffix: " + textureSuffixInMaterial + ", texture save suffix: " + textureSaveSuffix);
            return;
        }

        string textureFullPath = GetTextureFullPath(material, textureSaveSuffix);
        if (string.IsNullOrEmpty(textureFullPath))
        {
            ScpLog.Warning("Texture full path is null or empty for material: " + material.name + ", texture suffix: " + textureSuffixInMaterial + ", texture save suffix: " + textureSaveSuffix);
            return;
        }

        // Check if texture path is valid
        if (!IsFileValid(textureFullPath, "png", out string errorMessage))
        {
            ScpLog.Error("Texture path is not valid: " + textureFullPath + ", error: " + errorMessage);
            return;
        }

        // Registered before the write, so the texture counts as processed even if writing fails
        // below.
        RegisterTexturePath(material, texture, textureSaveSuffix);
        TrySavingTextureToPath(texture, textureFullPath);
    }

    /// <summary>
    /// An existing PNG at the path is kept, not overwritten; other failures, including reading the
    /// pixels, are caught and logged.
    /// </summary>
    void TrySavingTextureToPath(Texture2D texture, string textureFullPath)
    {
        if (texture == null)
        {
            ScpLog.Warning("Texture is null, cannot save to path: " + textureFullPath);
            return;
        }

        ScpLog.Debug("Saving texture to path: " + textureFullPath);

        try
        {
            // Ensure the directory exists
            string directory = Path.GetDirectoryName(textureFullPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Check if the file already exists
            if (File.Exists(textureFullPath))
            {
                ScpLog.Debug("Texture already exists at path: " + textureFullPath + ", skipping save.");
                return;
            }

            // Encodes a copy of the pixels in an uncompressed RGB24 texture rather than the source
            // texture itself.
            byte[] textureBytes = CreateDecompressedTexture(texture).EncodeToPNG();
            if (textureBytes == null)
            {
                ScpLog.Error("Texture bytes are null for texture: " + texture.name + ", cannot save to path: " + textureFullPath);
                return;
            }

            File.WriteAllBytes(textureFullPath, textureBytes);
            ScpLog.Debug("Texture saved: " + textureFullPath);
        }
        catch (Exception e)
        {
            ScpLog.Error("Error while saving texture: " + e.Message);
        }
    }

    /// <summary>
    /// Reads the property "_MainTex" followed by the save suffix, e.g. "_normal" gives
    /// "_MainTex_normal"; returns null if that property is missing, not a Texture2D, or has no
    /// size.
    /// </summary>
    Texture2D GetTextureFromMaterialWithSaveSuffix(Material material, string textureSaveSuffix)
    {
        if (material == null || string.IsNullOrEmpty(textureSaveSuffix))
        {
            return null;
        }

        string textureSuffixInMaterial = "_MainTex" + textureSaveSuffix;
        if (!IsTextureValid(material, textureSuffixInMaterial, textureSaveSuffix))
        {
            return null;
        }

        Texture2D texture = material.GetTexture(textureSuffixInMaterial) as Texture2D;
        if (texture == null)
        {
            return null;
        }

        return texture;
    }

    /// <summary>
    /// Looks up the material property for a file suffix, e.g. "_complete" gives "_MainTex"; unknown
    /// or empty suffixes give null.
    /// </summary>
    string GetTextureMaterialSuffix(string textureSaveSuffix)
    {
        if (string.IsNullOrEmpty(textureSaveSuffix))
        {
            return null;
        }

        if (textureSuffixesSaveToMaterial.TryGetValue(textureSaveSuffix, out string textureSuffixInMaterial))
        {
            return textureSuffixInMaterial;
        }

        return null;
    }

    /// <summary>
    /// E.g. material "Wood" with suffix "_height" gives "textures/Wood_height"; callers add ".png".
    /// Null when the material has no name, as for a null material.
    /// </summary>
    string GetRelativeTexturePathWithoutExtension(Material material, string textureSaveSuffix)
    {
        string materialName = GetMaterialName(material);
        if (string.IsNullOrEmpty(materialName))
        {
            return null;
        }

        return TEXTURES_PATH + "/" + materialName + textureSaveSuffix;
    }

    /// <summary>
    /// The absolute path under the export folder, e.g. the folder followed by
    /// "/textures/Wood_height.png"; null if either part is missing.
    /// </summary>
    string GetTextureFullPath(Material material, string textureSaveSuffix)
    {
        string textureRelativePath = GetRelativeTexturePathWithoutExtension(material, textureSaveSuffix);
        if (string.IsNullOrEmpty(textureRelativePath))
        {
            return null;
        }

        string fileFolder = exportParams.GetFileFolder();
        if (string.IsNullOrEmpty(fileFolder))
        {
            return null;
        }

        return fileFolder + "/" + textureRelativePath + ".png";
    }

    /// <summary>
    /// Valid means the property exists, holds a Texture2D, and that texture has positive width and
    /// height.
    /// </summary>
    bool IsTextureValid(Material material, string textureSuffixInMaterial, string textureSaveSuffix)
    {
        if (material == null || !material.HasProperty(textureSuffixInMaterial))
        {
            return false;
        }

        Texture2D texture = material.GetTexture(textureSuffixInMaterial) as Texture2D;
        if (texture == null)
        {
            return false;
        }

        if (texture.width <= 0 || texture.height <= 0)
        {
            return false;
        }

        return true;
    }

    bool HasTextureBeenProcessed(Texture2D texture)
    {
        if (texture == null)
        {
            return false;
        }

        return texturePaths.ContainsKey(texture);
    }

    /// <summary>
    /// Records the relative PNG path for the texture; TryAdd keeps the first path when the texture
    /// is seen again.
    /// </summary>
    void RegisterTexturePath(Material material, Texture2D texture, string textureSaveSuffix)
    {
        if (string.IsNullOrEmpty(GetMaterialName(material)))
        {
            return;
        }

        string textureFullPath = GetRelativeTexturePathWithoutExtension(material, textureSaveSuffix) + ".png";
        if (string.IsNullOrEmpty(textureFullPath))
        {
            return;
        }

        texturePaths.TryAdd(texture, textureFullPath);
    }

    /// <summary>
    /// Copies pixels into a new RGB24 texture without mipmaps, so alpha is dropped; GetPixels
    /// throws for a texture whose pixels are not readable, and TrySavingTextureToPath catches that.
    /// </summary>
    Texture2D CreateDecompressedTexture(Texture2D texture)
    {
        Texture2D decompressedTexture = new Texture2D(texture.width, texture.height, TextureFormat.RGB24, false);
        decompressedTexture.SetPixels(texture.GetPixels());
        decompressedTexture.Apply();

        return decompressedTexture;
    }

    // -- CONTENT -- //

    void Append(string value)
    {
        currentStringBuilder.Append(value);
    }

    void Space()
    {
        Append(" ");
    }

    void Spaces(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Space();
        }
    }

    /// <summary>
    /// Writes the line break and then the indentation of the next line, so IncreaseTab or
    /// DecreaseTab must come before the NewLine they should affect.
    /// </summary>
    void NewLine()
    {
        currentStringBuilder.AppendLine();
        Tabs();
    }

    // -- VALUES -- //

    void Equality(System.Action keyAction, System.Action valueAction)
    {
        // Writes key, " = ", value, with no line break.
        keyAction();
        currentStringBuilder.Append(" = ");
        valueAction();
    }

    void Equality(string key, string value)
    {
        Equality(() => Append(key), () => Append(value));
    }

    // -- VARIABLES -- //

    void Variable(string type, string name, System.Action valueAction)
    {
        // Writes "type name = value" and ends the line, e.g. float inputs:metallic = 0.5.
        Equality(() => Append(type + " " + name), () => valueAction());
        NewLine();
    }

    // -- DEFS -- //

    void Def(System.Action contentAction)
    {
        // "def " is followed by whatever the callback writes, such as Xform "World".
        Append("def ");
        contentAction();
    }

    void Def(string value)
    {
        Def(() => Append(value));
    }

    /// <summary>
    /// Layout: the def line, then an indented ( ) metadata block, then the { } body, each starting
    /// on its own line.
    /// </summary>
    void DefParentheses(System.Action defContentAction, System.Action parenthesesContentAction, System.Action bracesContentAction)
    {
        Def(() => defContentAction());
        NewLine();
        Parentheses(() => parenthesesContentAction(), true);
        Braces(() => bracesContentAction(), true);
    }

    /// <summary>
    /// Layout: the def line, then an indented { } body.
    /// </summary>
    void DefBraces(System.Action defContentAction, System.Action bracesContentAction)
    {
        Def(() => defContentAction());
        NewLine();
        Braces(() => bracesContentAction(), true);
    }

    // -- ARRAYS -- //

    delegate string GetArrayElementString(int index);

    /// <summary>
    /// Writes "[a, b, c]" on one line, e.g. IntArray of [3, 3] gives "[3, 3]"; zero elements give
    /// "[]".
    /// </summary>
    void Array(GetArrayElementString getArrayElementString, int elementsCount)
    {
        Brackets(() =>
        {
            for (int i = 0; i < elementsCount; i++)
            {
                if (i > 0)
                {
                    Append(", ");
                }
                Append(getArrayElementString(i));
            }
        }, false);
    }

    void IntArray(int[] intArray)
    {
        Array((index) => intArray[index].ToString(), intArray.Length);
    }

    void Vector2Array(Vector2[] vector2Array)
    {
        Array((index) => string.Format($"({vector2Array[index].x}, {vector2Array[index].y})"), vector2Array.Length);
    }

    void Vector3Array(Vector3[] vector3Array)
    {
        Array((index) => string.Format($"({vector3Array[index].x}, {vector3Array[index].y}, {vector3Array[index].z})"), vector3Array.Length);
    }

    void StringArray(string[] stringArray)
    {
        // Elements are wrapped in quotes without escaping.
        Array((index) => "\"" + stringArray[index] + "\"", stringArray.Length);
    }

    // -- CHARACTERS -- //

    void Parentheses(string content, bool newLine = false)
    {
        Parentheses(() => Append(content), newLine);
    }

    delegate void StringAction();

    /// <summary>
    /// With newLine true, content goes on indented lines between "(" and ")", and a line break
    /// follows ")"; with false everything stays inline.
    /// </summary>
    void Parentheses(System.Action contentAction, bool newLine = false)
    {
        currentStringBuilder.Append("(");

        if (newLine)
        {
            IncreaseTab();
            NewLine();
        }

        contentAction();

        if (newLine)
        {
            DecreaseTab();
            NewLine();
        }

        currentStringBuilder.Append(")");

        if (newLine)
        {
            NewLine();
        }
    }

    /// <summary>
    /// Same layout rules as Parentheses, but newLine defaults to true; Array passes false to keep
    /// values inline.
    /// </summary>
    void Brackets(System.Action contentAction, bool newLine = true)
    {
        Append("[");

        if (newLine)
        {
            IncreaseTab();
            NewLine();
        }


        contentAction();

        if (newLine)
        {
            DecreaseTab();
            NewLine();
        }
        Append("]");
        if (newLine)
        {
            NewLine();
        }
    }

    /// <summary>
    /// The closing "}" lands at the indentation depth that was active before "{".
    /// </summary>
    void Braces(System.Action contentAction, bool newLine = true)
    {
        Append("{");

        if (newLine)
        {
            IncreaseTab();
            NewLine();
        }


        contentAction();

        if (newLine)
        {
            DecreaseTab();
            NewLine();
        }
        Append("}");
        if (newLine)
        {
            NewLine();
        }
    }

    void Arobase(System.Action stringAction)
    {
        currentStringBuilder.Append("@");
        stringAction();
        currentStringBuilder.Append("@");
    }

    void Arobase(string value)
    {
        Arobase(() => Append(value));
    }

    /// <summary>
    /// Wraps the content in double quotes without escaping.
    /// </summary>
    void String(System.Action stringAction)
    {
        currentStringBuilder.Append("\"");
        stringAction();
        currentStringBuilder.Append("\"");
    }

    void String(string value)
    {
        String(() => Append(value));
    }

    void Tab()
    {
        Append("\t");
    }

    /// <summary>
    /// Writes one tab per nesting level.
    /// </summary>
    void Tabs()
    {
        for (int i = 0; i < tabCount; i++)
        {
            Tab();
        }
    }

    void ResetTab()
    {
        tabCount = 0;
    }

    void IncreaseTab()
    {
        tabCount++;
    }

    void DecreaseTab()
    {
        tabCount--;
    }
}
