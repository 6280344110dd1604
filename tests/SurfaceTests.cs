/*
 * Checks that wall filling params from the surface filling library change how walls are meshed.
 * Each test appends a param to the library JSON in a first editor's folder. It then starts a
 * second editor on that folder, so the edited library is read at startup. Walls are drawn or
 * selected through commands, and the tests compare mesh vertex counts and the saved level JSON.
 */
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

        // Adds a filling param to the library file of the editor's folder (taking the wall's ID 21 over if asked).
        private static void AddToLibrary(TestEditor editor, string list, string param, bool replacesWall)
        {
            // The library file lives under the editor's copied Assets/Resources, so edits never
            // touch the repository's own copy.
            string libFile = Path.Combine(editor.Folder, "Assets", "Resources", "Save", "SurfaceFillingParamLib.json");
            string shipped = File.ReadAllText(libFile);
            // With replacesWall, the shipped entry written exactly as "elementID": 21, is
            // renumbered to 0. The appended param is then the one that carries ID 21.
            shipped = replacesWall ? shipped.Replace("\"elementID\": 21,", "\"elementID\": 0,") : shipped;
            // Trailing whitespace and closing braces are cut off, then a new property holding a
            // one-element array is appended and the object is closed again, e.g. list
            // rawSurfaceFillingParams and param "textureID": 0 append , "rawSurfaceFillingParams":
            // [{"textureID": 0}]}.
            File.WriteAllText(libFile, shipped.TrimEnd().TrimEnd('}') + $", \"{list}\": [{{{param}}}]}}");
        }

        [Fact]
        public void ChoosingAWallsSideFillingInTheInspectorRemeshesItsSides()
        {
            using TestEditor first = new TestEditor();
            // ID 25 is added beside the wall's 21, so the shipped wall filling stays in place and
            // the new one only shows up as the dropdown entry Brick.
            AddToLibrary(first, WallFillings[0].list, "\"elementName\": \"Brick\", \"elementID\": 25, \"materialID\": 0, " + WallFillings[0].fields, false);
            using TestEditor editor = new TestEditor(first.Folder);
            // The point (1, 1, -0.15) lies on the outer face of the room's first wall (axis at z
            // 0, half thickness 0.15), so the click selects that wall.
            editor.Run(WallTests.Room + "\npoint 1 1 -0.15\nframe\ntap LEFT_CLICK\nframe 2");
            ScpWall wall = Object.FindObjectsOfType<ScpWall>().First(w => w.IsSelected());
            // This baseline vertex count is taken before the side filling is chosen.
            int unifiedVertices = wall.GetComponent<MeshFilter>().sharedMesh.vertexCount;
            editor.Run("choose Dropdown Brick\nframe 3");
            Assert.True(wall.GetComponent<MeshFilter>().sharedMesh.vertexCount > unifiedVertices);
            // The level is saved at once, with the chosen param's ID as the wall's side filling.
            Assert.Contains("\"sideSurfaceFillingParamID\":25", File.ReadAllText(Path.Combine(editor.LevelsFolder, "NewLevel0.json")));
        }

        [Fact]
        public void EachFillerMeshesTheWallFacesOfItsFillingParam()
        {
            // Each filler kind in turn gets a fresh pair of editors, so one kind's library edit
            // doesn't carry over to the next.
            foreach ((string list, string fields) in WallFillings)
            {
                using TestEditor first = new TestEditor();
                AddToLibrary(first, list, "\"elementName\": \"Wall\", \"elementID\": 21, \"materialID\": 0, " + fields, true);
                using TestEditor editor = new TestEditor(first.Folder);
                // the library saved first from the surface filling editor (a save emptied the lookup list)
                editor.Run("frame 3\nchoose ImporterSwitcher_Dropdown SURFACE_FILLING_EDITOR\nframe\nclick Save_Button\nframe\nclick .Icon_Wall\nframe\nclick .Icon_Wall_Tool\nframe\npoint 0 0 0\nframe\ntap LEFT_CLICK\npoint 4 0 0\nframe\ntap LEFT_CLICK\nframe 3");
                // Exactly one wall is expected to have a mesh; Single throws if none or several
                // do.
                Mesh mesh = Object.FindObjectsOfType<ScpWall>().Select(wall => wall.GetComponent<MeshFilter>().sharedMesh).Single(m => m != null);
                // A lone wall from x 0 to 4 with height 2.5 and thickness 0.3 has no joints, so
                // its bounds are 4 by 2.5 by 0.3.
                Assert.Equal("(4.00, 2.50, 0.30)", mesh.bounds.size.ToString());
                Assert.True(mesh.vertexCount > 20, list + " gave " + mesh.vertexCount + " vertices, no more than the unified filling's 20");
            }
        }
    }
}
