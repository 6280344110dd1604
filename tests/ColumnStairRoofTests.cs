using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace BuildingEditor.Tests
{
    // Columns, stairs, roofs and props placed from the toolbar, then the rules they rest on.
    public class ColumnStairRoofTests
    {
        // drawn clockwise seen from above: the roof gizmo's overhang handles point outward for a clockwise outline
        private const string FourWalls = "frame 3\nclick .Icon_Wall\nframe\nclick .Icon_Wall_Tool\nframe\n" +
            "point 0 0 0\nframe\ntap LEFT_CLICK\npoint 0 0 3\nframe\ntap LEFT_CLICK\npoint 4 0 3\nframe\ntap LEFT_CLICK\n" +
            "point 4 0 0\nframe\ntap LEFT_CLICK\npoint 0 0 0\nframe\ntap LEFT_CLICK\nframe 3\ntap ESCAPE\nframe\n";

        private const string Column = "frame 3\nclick .Icon_Column\nframe\nclick .Icon_Beam\nframe\n" +
            "point 6 0 -2\nframe\ntap LEFT_CLICK\npoint 6 0 0\nframe\ntap LEFT_CLICK\nframe 3\n";

        private static string[] Meshes(string screen, string type)
        {
            return Regex.Matches(screen, type + " \"[^\"]*\" id -?\\d+ at [^ ]+ [^ ]+ [^ ]+ mesh \\(([^)]*)\\)").Select(m => m.Groups[1].Value).ToArray();
        }

        private static string Level(TestEditor editor)
        {
            return File.ReadAllText(Path.Combine(editor.LevelsFolder, "NewLevel0.json"));
        }

        //-------------- JOBS --------------

        [Fact]
        public void TwoClicksPlaceAFreeColumnOfStackedElementsThatItsHandleMoves()
        {
            using TestEditor editor = new TestEditor();
            string[] elements = Meshes(editor.Run(Column + "screen"), "ScpColumnElementInstance");

            Assert.True(elements.Length >= 2);
            Assert.All(elements, size => Assert.StartsWith("0.2, 0.2, ", size));
            Assert.Matches("\"_freeColumnKeyInfosArray\":\\[\\{\"entityID\":\\d+", Level(editor));

            // picked, its middle handle moves it by a metre, then it is deleted and undone
            string moved = editor.Run("tap CANCEL\npoint 6 0 -1\nframe\ntap LEFT_CLICK\nframe\n" +
                "press LEFT_CLICK\nframe\npoint 7 0 -1\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen");
            Assert.Contains("_Segment_PointAGizmo\" id -1 at (7, 0, -2)", moved);
            Assert.Contains("_Segment_PointBGizmo\" id -1 at (7, 0, 0)", moved);
            // undone, the same handle moves it again (its gizmo kept the modification tree the undo replaced)
            Assert.Contains("_Segment_PointBGizmo\" id -1 at (7, 0, 0)", editor.Run("tap UNDO\nframe 3\npoint 6 0 -1\nframe\n" +
                "press LEFT_CLICK\nframe\npoint 7 0 -1\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen"));
            editor.Run("tap DELETE\nframe 2");
            Assert.Empty(Meshes(editor.Screen(), "ScpColumnElementInstance"));
            Assert.NotEmpty(Meshes(editor.Run("tap UNDO\nframe 3\nscreen"), "ScpColumnElementInstance"));

            // a second column's end handle, dropped on the first column, links that end to it
            editor.Run("click .Icon_Beam\nframe\npoint 9 0 0\nframe\ntap LEFT_CLICK\npoint 11 0 0\nframe\ntap LEFT_CLICK\nframe 3\ntap CANCEL\nframe\n" +
                "point 10 0 0\nframe\ntap LEFT_CLICK\nframe\npoint 9 0 0\nframe\npress LEFT_CLICK\nframe\npoint 7.05 0 0\nframe 2\nrelease LEFT_CLICK\nframe 3");
            Assert.Matches("\"_portName\":\"simple_column_segment_port\",\"_portHolderEntityID\":(\\d+)\\},\\{\"_portName\":\"simple_column_point_a_port\",\"_portHolderEntityID\":(?!\\1\\})\\d+", Level(editor));
        }

        [Fact]
        public void ThreeClicksDrawAStairUpToTheNextFloorWithStepsFromItsHeight()
        {
            using TestEditor editor = new TestEditor();
            string screen = editor.Run("frame 3\nclick .Icon_Stair\nframe\nclick .Icon_Stair_Tool\nframe\npoint 0 0 0\nframe\ntap LEFT_CLICK\n" +
                "point 3 2.5 0\nframe\ntap LEFT_CLICK\npoint 3 2.5 1\nframe\ntap LEFT_CLICK\nframe 3\nscreen");

            Assert.Matches("ScpStair \"Stair\\d+\" id \\d+ at [^ ]+ [^ ]+ [^ ]+ mesh \\([^,]+, 2.5, ", screen);
            Assert.Matches("\"stairsKeyInfos\":\\[\\{\"entityID\":\\d+", Level(editor));
            // its top end handle lengthens it by a metre, a width handle widens it (centred) to 3 m; deleted and undone
            Assert.Matches("ScpStair \"Stair\\d+\" id \\d+ at [^ ]+ [^ ]+ [^ ]+ mesh \\(4, 2.5, 2\\)", editor.Run("point 3 2.5 0\nframe\n" +
                "press LEFT_CLICK\nframe\npoint 4 2.5 0\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen"));
            Assert.Matches("ScpStair \"Stair\\d+\" id \\d+ at [^ ]+ [^ ]+ [^ ]+ mesh \\(4, 2.5, 3\\)", editor.Run("point 2 1.25 1\nframe\n" +
                "press LEFT_CLICK\nframe\npoint 2 1.25 1.5\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen"));
            Assert.DoesNotContain("ScpStair ", editor.Run("tap DELETE\nframe 2\nscreen"));
            Assert.Contains("ScpStair ", editor.Run("tap UNDO\nframe 3\nscreen"));

            // 2.5 m with the preset's 0.18 m steps: 14 steps, a riser and a tread each (+ left, right, back, bottom closures)
            ScpStair stair = Object.FindObjectOfType<ScpStair>();
            Assert.Equal(14 * 2 + 4, stair.GetSurfaceObjects().Count);
            stair.SetOverridenStepHeight(0.5f);
            editor.Run("frame");
            Assert.Equal(5 * 2 + 4, stair.GetSurfaceObjects().Count);
            stair.SetOverridenStepHeight(0.3f);
            editor.Run("frame");
            Assert.Equal(9 * 2 + 4, stair.GetSurfaceObjects().Count);
            // a thickness typed in its inspector is undone back to the one before, and the level keeps it (checked after a restart below)
            editor.Run("tap ESCAPE\nframe\npoint 2 1.25 1\nframe\ntap LEFT_CLICK\nframe 2\ntype TextField 0.10 5\nframe 3\ntype TextField 0.20 5\nframe 3\ntap UNDO\nframe 3");
            Assert.Equal(0.1f, Object.FindObjectOfType<ScpStair>().GetStairThickness(), 3);

            // CTRL held on the first click: two clicks on the floor, then the top above the second; the preview rises to it (it stayed flat)
            Assert.Matches("ScpStair \"Stair-1\" id -1 at [^ ]+ [^ ]+ [^ ]+ mesh \\(3, 2.5, ", editor.Run("tap ESCAPE\nframe\nclick .Icon_Stair_Tool\nframe\npress CTRL\n" +
                "point 6 0 2\nframe\ntap LEFT_CLICK\nrelease CTRL\npoint 9 0 2\nframe\ntap LEFT_CLICK\npoint 9 2.5 2\nframe 3\nscreen"));
            using TestEditor restarted = new TestEditor(editor.Folder);
            restarted.Run("frame 3");
            Assert.Equal(0.1f, Object.FindObjectOfType<ScpStair>().GetStairThickness(), 3);
        }

        [Fact]
        public void AutomaticRoofCoversThePickedRoomOnItsSkeleton()
        {
            using TestEditor editor = new TestEditor();
            editor.Run(FourWalls + "click .Icon_Roof\nframe\nclick .Icon_Window_Tool\nframe 2\npoint 2 2.5 1.5\nframe\ntap LEFT_CLICK\nframe");
            // the rooms are picked from above, with an orthographic camera, and the roof is shown in perspective
            Assert.True(Camera.main.orthographic);
            string screen = editor.Run("tap ENTER\nframe 3\nscreen");
            Assert.False(Camera.main.orthographic);

            Assert.Matches("\"roof_top_point_\\d\" id -1 at \\(1.5, 4.5, 1.5\\)", screen);
            Assert.Matches("\"roof_top_point_\\d\" id -1 at \\(2.5, 4.5, 1.5\\)", screen);
            Assert.Contains("\"exceeding_distance_handle_3\" id -1 at (2, 2.5, -0.5)", screen);
            Assert.Equal(8, Regex.Matches(screen, "ScpSurfaceObject \"SurfaceObject \\d+\"").Count);
            Assert.Matches("\"roofKeyInfos\":\\[\\{\"entityID\":\\d+", Level(editor));

            // the overhang handle of the front side pulls it out to 1.5 m; deleted and undone
            Assert.Contains("\"exceeding_distance_handle_3\" id -1 at (2, 2.5, -1.5)", editor.Run("point 2 2.5 -0.5\nframe\n" +
                "press LEFT_CLICK\nframe\npoint 2 2.5 -1.5\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen"));
            Assert.DoesNotContain("ScpRoof ", editor.Run("tap DELETE\nframe 2\nscreen"));
            Assert.Contains("ScpRoof ", editor.Run("tap UNDO\nframe 3\nscreen"));
        }

        [Fact]
        public void ManualRoofTakesTheRidgeDrawnInsideThePickedRoom()
        {
            using TestEditor editor = new TestEditor();
            string screen = editor.Run(FourWalls + "click .Icon_Roof\nframe\nclick .Icon_Roof_Tool\nframe 2\n" +
                "point 2 2.5 1.5\nframe\ntap LEFT_CLICK\nframe\ntap ENTER\nframe\n" +
                "point 1 5 1.5\nframe 2\ntap LEFT_CLICK\npoint 3 5 1.5\nframe 2\ntap LEFT_CLICK\nframe\ntap ENTER\nframe 3\nscreen");

            Assert.Contains("\"roof_top_point_0\" id -1 at (1, 5, 1.5)", screen);
            Assert.Contains("\"roof_top_point_1\" id -1 at (3, 5, 1.5)", screen);
            Assert.Contains("mesh (5, 2.5, 2)", screen);

            // a ridge end's handle slides it along the ridge, narrowing that end's hip face to 1 m
            string slid = editor.Run("point 3 5 1.5\nframe\npress LEFT_CLICK\nframe\npoint 3.5 5 1.5\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen");
            Assert.Contains("\"roof_top_point_1\" id -1 at (3.5, 5, 1.5)", slid);
            Assert.Contains("mesh (1, 2.5, 4)", slid);
            // after undoing the slide and re-selecting the roof, the same handle slides it again
            Assert.Contains("\"roof_top_point_1\" id -1 at (3.5, 5, 1.5)", editor.Run("tap UNDO\nframe 3\npoint 2 4 1.5\nframe\ntap LEFT_CLICK\nframe 3\n" +
                "point 3 5 1.5\nframe\npress LEFT_CLICK\nframe\npoint 3.5 5 1.5\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen"));
            // the height handle of a ridge end raises that end by a metre
            Assert.Contains("\"roof_top_point_0\" id -1 at (1, 6, 1.5)", editor.Run("point 1 5.3 1.5\nframe\npress LEFT_CLICK\nframe\n" +
                "point 1 6.3 1.5\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen"));
            Assert.Matches("\"roofKeyInfos\":\\[\\{\"entityID\":\\d+", Level(editor));
        }

        [Fact]
        public void PropFollowsTheMouseTurnsWithRAndIsPlacedByAClick()
        {
            using TestEditor editor = new TestEditor();
            string screen = editor.Run("frame 3\nclick .Icon_Object\nframe\nclick .Icon_Move\nframe\npoint 6 0 -2\nframe 2\n" +
                "press R\nframe 15\nrelease R\nframe\ntap LEFT_CLICK\nframe 3\nscreen");

            Assert.Matches("ScpPropsInstance \"PropsInstance\\d+\" id \\d+ at \\(6, 0, -2\\) mesh \\(1.41, 1, 1.41\\)", screen);
            Assert.Matches("\"_designItemID\":3,.*\"_relativeRotation\":\\{\"x\":0.0,\"y\":45.0", Level(editor));

            // its anchor handle moves it; deleted and undone
            Assert.Matches("ScpPropsInstance \"PropsInstance\\d+\" id \\d+ at \\(6, 0, -3\\)", editor.Run("tap CANCEL\nframe\npoint 6 0 -2\nframe\n" +
                "press LEFT_CLICK\nframe\npoint 6 0 -3\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen"));
            Assert.DoesNotContain("ScpPropsInstance \"PropsInstance", editor.Run("tap DELETE\nframe 2\nscreen"));
            Assert.Contains("ScpPropsInstance \"PropsInstance", editor.Run("tap UNDO\nframe 3\nscreen"));
            // dropping the design item ("Objects" folder) on it is an undo step of its own: undoing it keeps the move
            Assert.Matches("ScpPropsInstance \"\\w+\" id \\d+ at \\(6, 0, -3\\)", editor.Run("click Button_Container_Library_Card 2\nframe\npoint 6 0.5 -3\nframe\n" +
                "drag Draggable 1 EditWindow_HoverTrigger\nframe 3\ntap UNDO\nframe 3\nscreen"));
        }

        [Fact]
        public void AColumnPlacedWithCtrlHeldIsNotLinkedToTheColumnHoveredBefore()
        {
            using TestEditor editor = new TestEditor();
            editor.Run(Column + "click .Icon_Beam\nframe\npoint 6 0 -1\nframe\npress CTRL\nframe\npoint 9 0 -2\nframe\ntap LEFT_CLICK\n" +
                "point 9 0 0\nframe\ntap LEFT_CLICK\nrelease CTRL\nframe 3");
            Assert.Contains("\"entityLink2KeyInfos\":[]", Level(editor));
        }

        [Fact]
        public void DroppingRoofStairAndColumnPresetAssetsOnThemChangesTheirPreset()
        {
            // the library's root assets: Surface, Wall, Door, Window, Stair, Steep stair, Roof, RoofPreview, Column, Thick column
            using TestEditor editor = new TestEditor();
            editor.Run(FourWalls + "click .Icon_Roof\nframe\nclick .Icon_Window_Tool\nframe 2\npoint 2 2.5 1.5\nframe\ntap LEFT_CLICK\nframe\ntap ENTER\nframe 3\ntap ESCAPE\nframe\n" +
                "click .Icon_Stair\nframe\nclick .Icon_Stair_Tool\nframe\npoint 6 0 2\nframe\ntap LEFT_CLICK\npoint 9 2.5 2\nframe\ntap LEFT_CLICK\npoint 9 2.5 3\nframe\ntap LEFT_CLICK\nframe 3\ntap ESCAPE\nframe\n" +
                Column + "tap ESCAPE\nframe\n");
            editor.Run("point 2 4 1.5\nframe\ndrag Draggable 8 EditWindow_HoverTrigger\nframe 2\npoint 7.5 1.25 2.5\nframe\ndrag Draggable 6 EditWindow_HoverTrigger\nframe 2\n" +
                "point 6 0.1 -1\nframe\ndrag Draggable 10 EditWindow_HoverTrigger\nframe 3");

            Assert.Contains("\"roofPresetID\":4", Level(editor));
            Assert.Contains("\"stairPresetID\":1", Level(editor));
            Assert.Contains("\"columnPresetID\":4", Level(editor));
        }

        //-------------- RULES --------------

        [Fact]
        public void ColumnElementsArePickedByTheGenerationSeed()
        {
            using TestEditor editor = new TestEditor();
            string[] first = Meshes(editor.Run(Column + "screen"), "ScpColumnElementInstance");
            // a seed typed in the inspector and a move by the middle handle give the pieces a redo and a restart rebuild from the saved state
            string[] typed = Meshes(editor.Run("tap CANCEL\npoint 6 0 -1\nframe\ntap LEFT_CLICK\nframe\ntype TextField 7\nframe 2\nscreen"), "ScpColumnElementInstance");
            Assert.NotEqual(first, typed);
            Assert.Equal(typed, Meshes(editor.Run("press LEFT_CLICK\nframe\npoint 7 0 -1\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen"), "ScpColumnElementInstance"));
            Assert.Equal(typed, Meshes(editor.Run("tap UNDO\nframe 3\ntap REDO\nframe 3\nscreen"), "ScpColumnElementInstance"));
            using (TestEditor restarted = new TestEditor(editor.Folder))
            {
                Assert.Equal(typed, Meshes(restarted.Run("frame 3\nscreen"), "ScpColumnElementInstance"));
                Assert.NotEqual(typed, Meshes(restarted.Run("key Space\nframe 2\nscreen"), "ScpColumnElementInstance"));
                // after the restart its middle handle moves its end handles too (its gizmo, disabled at load, was out of its modification tree)
                Assert.Contains("_Segment_PointBGizmo\" id -1 at (8, 0, 0)", restarted.Run("point 7 0 -1\nframe\ntap LEFT_CLICK\nframe\n" +
                    "press LEFT_CLICK\nframe\npoint 8 0 -1\nframe 2\nrelease LEFT_CLICK\nframe 3\nscreen"));
            }
        }

        [Fact]
        public void PropsTurnAt180DegreesASecondAnd45WithShift()
        {
            using TestEditor editor = new TestEditor();
            editor.Run("frame 3\nclick .Icon_Object\nframe\nclick .Icon_Move\nframe\npoint 6 0 -2\nframe 2\n" +
                "press SHIFT\npress T\nframe 20\nrelease T\nrelease SHIFT\nframe\ntap LEFT_CLICK\nframe 3");

            Assert.Matches("\"_relativeRotation\":\\{\"x\":0.0,\"y\":-15.0", Level(editor));
        }

        [Fact]
        public void AutomaticRoofHasRidgesAndHipsOnTheStraightSkeleton()
        {
            using TestEditor editor = new TestEditor();
            string Roof(params float[] outline)
            {
                List<ScpWorldPoint> points = new List<ScpWorldPoint>();
                for (int i = 0; i < outline.Length; i += 2)
                {
                    points.Add(ScpWorldPoint.CreateWorld(new Vector3(outline[i], 2.5f, outline[i + 1])));
                }
                ScpRoofBuildingData data = ScpRoofBuilder.AutoGenerateRoofBuildingDataFromBottomPoints(points);
                string Segments(List<Scp3DSegment> segments) => string.Join(" ", segments.Select(s => s.GetPointA().GetWorldPosition() + "-" + s.GetPointB().GetWorldPosition()).OrderBy(s => s));
                return $"ridges {Segments(data.roofTopSegments)} hips {data.linkingSegments.Count} faces {data.roofSurfaces.Count}";
            }

            Assert.Equal("ridges (1.50, 4.00, 1.50)-(2.50, 4.00, 1.50) hips 4 faces 4", Roof(0, 0, 4, 0, 4, 3, 0, 3));
            Assert.Equal("ridges (1.00, 3.50, 1.00)-(1.00, 3.50, 3.00) (1.00, 3.50, 1.00)-(3.00, 3.50, 1.00) hips 6 faces 6", Roof(0, 0, 4, 0, 4, 2, 2, 2, 2, 4, 0, 4));
        }
    }
}
