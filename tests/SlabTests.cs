/*
 * Draws floor slabs with the floor tool by clicks or by a drag, then checks their meshes in the
 * dump through WallTests.Meshes and their border points in the saved level JSON. Clicks turns x y
 * z strings into point, frame and left-click steps and ends with three frames, so a polygon closes
 * by clicking its first point again. The tests cover delete with undo, dragging a border point or
 * the thickness handle, and CTRL preventing a link to a hovered wall end. They also cover
 * clockwise saving and refused degenerate slab and stair input.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BuildingEditor.Tests
{
    public class SlabTests
    {
        private const string FloorTool = "frame 3\nclick .Icon_Floor\nframe\nclick .Icon_Floor_Tool\nframe\n";

        private static string Clicks(params string[] points)
        {
            // For example Clicks("0 0 0") gives point 0 0 0, frame, tap LEFT_CLICK, then frame 3.
            return string.Concat(points.Select(p => "point " + p + "\nframe\ntap LEFT_CLICK\n")) + "frame 3";
        }

        // Border points (x z) of each saved slab, in their saved order.
        private static string[] SavedBorders(TestEditor editor)
        {
            // Single requires exactly one file in the levels folder. Each slab's border list runs
            // up to the following top key, and each point becomes x,z text with y dropped.
            string level = File.ReadAllText(Directory.GetFiles(editor.LevelsFolder).Single());
            return Regex.Matches(level, "\"borderPointsKeyInfos\":\\[(.*?)\\],\"top").Select(m => string.Join(" ",
                Regex.Matches(m.Groups[1].Value, "\"x\":([-0-9.]+),\"y\":[-0-9.]+,\"z\":([-0-9.]+)").Select(p => p.Groups[1].Value + "," + p.Groups[2].Value))).ToArray();
        }

        [Fact]
        public void ClickedPointsClosingOnTheFirstOrADraggedRectangleMakeASlabThatDeletesAndComesBackOnUndo()
        {
            using TestEditor editor = new TestEditor();
            editor.Run(FloorTool + Clicks("0 0 0", "3 0 0", "3 0 2", "0 0 2", "0 0 0"));
            // Dragging from (5, 0, 0) to (7, 0, 3) makes a rectangle; mesh sizes read x extent,
            // height and z extent, so 3 by 2 and 2 by 3.
            editor.Run("click .Icon_Floor_Tool\nframe\npoint 5 0 0\nframe\npress LEFT_CLICK\nframe 20\npoint 7 0 3\nframe 3\nrelease LEFT_CLICK\nframe 3");
            Assert.Equal(new[] { "3, 0.11, 2", "2, 0.11, 3" }, WallTests.Meshes(editor.Screen(), "ScpFloorObject"));

            // Delete removes only the dragged slab, and undo brings back two slabs.
            Assert.Equal(new[] { "3, 0.11, 2" }, WallTests.Meshes(editor.Run("tap DELETE\nframe 3\nscreen"), "ScpFloorObject"));
            Assert.Equal(2, WallTests.Meshes(editor.Run("tap UNDO\nframe 3\nscreen"), "ScpFloorObject").Length);
        }

        [Fact]
        public void DraggingABorderPointOrTheThicknessHandleReshapesTheSlab()
        {
            using TestEditor editor = new TestEditor();
            // Dragging up from the top at (1.5, 0.01, 1) to height 0.5 thickens the slab. Dragging
            // corner (3, 0, 2) to (4, 0, 3) stretches it to 4 by 3 with height 0.6.
            editor.Run(FloorTool + Clicks("0 0 0", "3 0 0", "3 0 2", "0 0 2", "0 0 0") + "\npoint 1.5 0.01 1\nframe\npress LEFT_CLICK\nframe\npoint 1.5 0.5 1\nframe 2\nrelease LEFT_CLICK\nframe 3\n" +
                "point 3 0 2\nframe\npress LEFT_CLICK\nframe\npoint 4 0 3\nframe 2\nrelease LEFT_CLICK\nframe 3");
            Assert.Equal(new[] { "4, 0.6, 3" }, WallTests.Meshes(editor.Screen(), "ScpFloorObject"));
        }

        [Fact]
        public void APointPlacedWithCtrlHeldIsNotLinkedToTheWallEndHoveredBefore()
        {
            using TestEditor editor = new TestEditor();
            // The cursor rests on (0, 0, 0) before CTRL is pressed and the first point is placed
            // at (1, 0, -1). The square from x 1 to 3 and z -3 to -1 gives a 2 by 2 slab.
            editor.Run("frame 3\n" + UndoTests.DrawWall(0) + "\nframe\nclick .Icon_Floor\nframe\nclick .Icon_Floor_Tool\nframe\npoint 0 0 0\nframe\npress CTRL\nframe\n" +
                Clicks("1 0 -1") + "\nrelease CTRL\n" + Clicks("3 0 -1", "3 0 -3", "1 0 -3", "1 0 -1"));
            Assert.Equal(new[] { "2, 0.11, 2" }, WallTests.Meshes(editor.Screen(), "ScpFloorObject"));
            Assert.DoesNotContain("floor_border_point_0", File.ReadAllText(Path.Combine(editor.LevelsFolder, "NewLevel0.json")));
        }

        [Fact]
        public void SlabBorderIsSavedClockwiseWhicheverWayItWasDrawn()
        {
            using TestEditor editor = new TestEditor();
            editor.Run(FloorTool + Clicks("0 0 0", "3 0 0", "3 0 2", "0 0 0") + "\nclick .Icon_Floor_Tool\nframe\n" + Clicks("5 0 0", "5 0 2", "8 0 0", "5 0 0"));
            // The first triangle is saved reversed and the second as drawn. Both saved orders have
            // the same negative signed area in x-z, and the closing click is not stored as a
            // fourth point.
            Assert.Equal(new[] { "3.0,2.0 3.0,0.0 0.0,0.0", "5.0,0.0 5.0,2.0 8.0,0.0" }, SavedBorders(editor));
        }

        [Fact]
        public void ARefusedTwoPointSlabAndAStairWithBothFloorClicksOnOneSpotLeaveNoPreview()
        {
            using TestEditor editor = new TestEditor();
            // The slab has only two distinct points before it closes. Both of the stair's floor
            // clicks land on (6, 0, 2), the first with CTRL held. Only the dump after the scene
            // heading is searched.
            string scene = editor.Run(FloorTool + Clicks("0 0 0", "3 0 0", "0 0 0") + "\nclick .Icon_Stair\nframe\nclick .Icon_Stair_Tool\nframe\npress CTRL\n" +
                Clicks("6 0 2") + "\nrelease CTRL\n" + Clicks("6 0 2", "6 2.5 2", "6 2.5 3") + "\nscreen").Split("== Scene")[1];
            Assert.DoesNotContain("Floor Object", scene);
            Assert.DoesNotContain("Stair", scene);
        }
    }
}
