/*
 * Tests undo and redo through the UI button and the UNDO key, and checks the level saved after
 * each step. It also tests the entity ID renumbering of key info records. The helpers draw a wall
 * by commands and read wall IDs back from the saved level JSON, which other test classes reuse.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BuildingEditor.Tests
{
    // Undo and redo of the level's actions, and the record ID redirection that key infos rest on.
    public class UndoTests
    {
        // Draws one wall from (0, 0, z) to (4, 0, z) with the wall tool (the wall tools open first), then ends the wall chain.
        internal static string DrawWall(int z, bool openWallTools = true)
        {
            // Ending with CANCEL stops the chain, so the second click makes one wall, e.g.
            // DrawWall(2) draws from (0, 0, 2) to (4, 0, 2).
            return (openWallTools ? "click .Icon_Wall\nframe\n" : "") + $"click .Icon_Wall_Tool\nframe\npoint 0 0 {z}\nframe\ntap LEFT_CLICK\npoint 4 0 {z}\nframe\ntap LEFT_CLICK\nframe\ntap CANCEL";
        }

        internal static ScpLevelKeyInfos SavedLevel(TestEditor editor, string name)
        {
            return ScpJsonSaver.LoadSavedJsonObjectFromFile<ScpLevelKeyInfos>(Path.Combine(editor.LevelsFolder, name + ".json"));
        }

        internal static int[] SavedWallIDs(TestEditor editor, string name = "NewLevel0")
        {
            // Collects the entity IDs of every wall on every floor of the saved level.
            return SavedLevel(editor, name).GetBuildingFloorsKeyInfos().SelectMany(floor => floor.GetWallsKeyInfos()).Select(wall => wall.GetEntityID()).ToArray();
        }

        [Fact]
        public void UndoAndRedoButtonsTakeADrawnWallOutAndBackIn()
        {
            using TestEditor editor = new TestEditor();
            editor.Run("frame 3");
            // On a new level nothing can be undone yet, so the Undo button shows as disabled.
            Assert.Contains("Button_UndoRedo \"Undo\"  (disabled)", editor.Screen());

            editor.Run(DrawWall(0));
            int wallID = SavedWallIDs(editor).Single();
            // After this click the drawn wall is gone, and the assertions below check that the
            // undo was also saved.
            editor.Run("click Button_UndoRedo 1\nframe 2");
            string screen = editor.Screen();
            Assert.DoesNotContain("ScpWall ", screen);
            Assert.Contains("Button_UndoRedo \"Undo\"  (disabled)", screen);
            Assert.Empty(SavedWallIDs(editor));

            editor.Run("click Button_UndoRedo 2\nframe 2");
            screen = editor.Screen();
            // Redo brings the wall back under its old ID and name, not a new one.
            Assert.Contains($"ScpWall \"Wall{wallID}\" id {wallID}", screen);
            Assert.Contains("Button_UndoRedo \"Redo\"  (disabled)", screen);
            Assert.Contains(wallID, SavedWallIDs(editor));
        }

        [Fact]
        public void HistoryKeepsItsBaselineClearsRedoOnANewActionAndRestoresDeletedEntities()
        {
            using TestEditor editor = new TestEditor();
            // Undo with no history leaves the baseline level, named NewLevel0, in place.
            editor.Run("frame 3\ntap UNDO");
            Assert.False(ScpUndoRedoManager.CanUndo());
            Assert.False(ScpUndoRedoManager.CanRedo());
            Assert.Equal("NewLevel0", ScpLevelManager.GetCurrentLevelName());

            editor.Run(DrawWall(0) + "\ntap UNDO");
            Assert.True(ScpUndoRedoManager.CanRedo());
            // The wall tools are still open, so they aren't clicked again. A new action after an
            // undo drops the redo entry.
            editor.Run(DrawWall(2, false));
            Assert.False(ScpUndoRedoManager.CanRedo());

            // The first wall was undone, so the only wall is the one at z 2.
            int wallID = ScpEntityManager.GetEntitiesOfType<ScpWall>().Single().GetEntityID();
            // The point (2, 1, 2) is on that wall; it is selected and deleted.
            editor.Run("point 2 1 2\nframe\ntap LEFT_CLICK\ntap DELETE\nframe");
            Assert.DoesNotContain("ScpWall ", editor.Screen());
            editor.Run("tap UNDO\nframe");
            Assert.Equal(wallID, ScpEntityManager.GetEntitiesOfType<ScpWall>().Single().GetEntityID());
            // Undoing the delete restores the same entity ID and saves it again.
            Assert.Contains(wallID, SavedWallIDs(editor));
        }

        [Fact]
        public void IDRedirectionRenumbersEveryIDARecordRefersTo()
        {
            ScpWorldPointKeyInfos pointA = ScpWorldPointKeyInfos.Create(-1, Vector3.zero, 13, -1);
            ScpWorldPointKeyInfos pointB = ScpWorldPointKeyInfos.Create(-1, Vector3.right, 40, -1);
            ScpWallKeyInfos wall = ScpWallKeyInfos.Create(13, 2, 0, 2.5f, 0.15f, 0.15f, 21, 21, 21, Scp3DSegmentKeyInfos.Create(-1, pointA, pointB, true));
            // Leaving out -1, the record refers to three IDs: 2, 13 (the wall itself, also
            // pointA's origin transform) and 40.
            Assert.Equal(new[] { 2, 13, 40 }, wall.GetAllEntityIDs().Where(id => id != -1).Distinct().OrderBy(id => id));

            // The three distinct IDs are renumbered one after another from 100, so maxID is 100 +
            // 3 - 1 = 102.
            ScpKeyInfosHelper.OptimizeEntityIDs(wall, out int maxID, 100);

            Assert.Equal(102, maxID);
            Assert.Equal(new[] { 100, 101, 102 }, wall.GetAllEntityIDs().Where(id => id != -1).Distinct().OrderBy(id => id));
            // pointA's reference to ID 13 follows the wall to its new ID.
            Assert.Equal(wall.GetEntityID(), pointA.GetOriginTransformEntityID());
            // -1 is never renumbered.
            Assert.Equal(-1, pointA.GetEntityID());
        }
    }
}
