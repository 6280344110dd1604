using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BuildingEditor.Tests
{
    public class SurfaceTests
    {
        // The library's wall filling param (21) made of another filler's kind, as the user's library may define it
        // (written into the library file, then the editor restarted).
        private static readonly (string list, string fields)[] WallFillings =
        {
            ("standardBrickFillingParams", "\"tileBaseSize\": {\"x\": 0.25, \"y\": 0.25}, \"possibleBricks\": [{\"textureID\": 0, \"minSizeInTiles\": {\"x\": 2, \"y\": 1}, \"maxSizeInTiles\": {\"x\": 2, \"y\": 1}, \"probability\": 1}]"),
            ("dryStoneFillingParams", "\"tileBaseSize\": {\"x\": 0.25, \"y\": 0.25}, \"possibleBricks\": [{\"textureID\": 0, \"minSizeInTiles\": {\"x\": 1, \"y\": 1}, \"maxSizeInTiles\": {\"x\": 2, \"y\": 1}, \"probability\": 1}]"),
            ("rowBrickFillingParams", "\"possibleBricks\": [{\"textureItemID\": 0, \"minBrickLength\": 0.3, \"maxBrickLength\": 0.8}]"),
            ("rawSurfaceFillingParams", "\"textureID\": 0"),
        };

        [Fact]
        public void EachFillerMeshesTheWallFacesOfItsFillingParam()
        {
            foreach ((string list, string fields) in WallFillings)
            {
                using TestEditor first = new TestEditor();
                string libFile = Path.Combine(first.Folder, "Assets", "Resources", "Save", "SurfaceFillingParamLib.json");
                string shipped = File.ReadAllText(libFile).Replace("\"elementID\": 21,", "\"elementID\": 0,");
                File.WriteAllText(libFile, shipped.TrimEnd().TrimEnd('}') + $", \"{list}\": [{{\"elementName\": \"Wall\", \"elementID\": 21, \"materialID\": 0, {fields}}}]}}");
                using TestEditor editor = new TestEditor(first.Folder);
                editor.Run("frame 3\nclick .Icon_Wall\nframe\nclick .Icon_Wall_Tool\nframe\npoint 0 0 0\nframe\ntap LEFT_CLICK\npoint 4 0 0\nframe\ntap LEFT_CLICK\nframe 3");
                Mesh mesh = Object.FindObjectsOfType<ScpWall>().Select(wall => wall.GetComponent<MeshFilter>().sharedMesh).Single(m => m != null);
                Assert.Equal("(4.00, 2.50, 0.30)", mesh.bounds.size.ToString());
                Assert.True(mesh.vertexCount > 20, list + " gave " + mesh.vertexCount + " vertices, no more than the unified filling's 20");
            }
        }
    }
}
