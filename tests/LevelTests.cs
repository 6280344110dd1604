/*
 * Drives a TestEditor by script, then checks the level files in its LevelsFolder, the screen dump
 * and ScpSaveManager's lists. Together these show how levels are created, named, ordered, saved
 * and reopened. Some tests pass one editor's Folder to a second TestEditor, so the second starts
 * on the same files, as after a restart.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.UIElements;
using Xunit;

namespace BuildingEditor.Tests
{
    // Levels from the file manager: created at first start, create, rename, open, delete, floors, autosave, reopen on restart.
    public class LevelTests
    {
        private static string OpenLevelName(TestEditor editor)
        {
            // Takes the text of the ProjectNameGeneral_Button line in the screen dump. With no
            // such line the match fails and the result is an empty string.
            return Regex.Match(editor.Screen(), "Button ProjectNameGeneral_Button \"([^\"]*)\"").Groups[1].Value;
        }

        private static void SelectProject(string name)
        {
            VisualElement list = ScpUIManager.GetRef().GetUIDocument().rootVisualElement.Q<ScrollView>("ProjectHierarchy_ScrollView");
            // First throws when no Selection_Button in the project list has exactly this text.
            UIHost.Click(list.Query<Button>("Selection_Button").ToList().First(button => button.text == name));
        }

        private static bool LevelFileExists(TestEditor editor, string name)
        {
            // A level named N is stored as N.json, so these checks follow renames and deletes on
            // disk.
            return File.Exists(Path.Combine(editor.LevelsFolder, name + ".json"));
        }

        [Fact]
        public void FirstStartCreatesAndOpensNewLevel0()
        {
            using TestEditor editor = new TestEditor();
            editor.Run("frame 3");

            Assert.True(LevelFileExists(editor, "NewLevel0"));
            Assert.Equal("NewLevel0", OpenLevelName(editor));
            Assert.Single(Regex.Matches(editor.Screen(), "ScpBuildingFloor "));
        }

        [Fact]
        public void CreateRenameOpenAndDeleteFromTheFileManager()
        {
            using TestEditor editor = new TestEditor();
            // NewLevel0 already exists from the first start, so the created level is expected as
            // NewLevel1 and is opened at once.
            editor.Run("frame 3\nclick OpenFileManager_Button\nclick CreateProject_Button\nframe 2");
            Assert.True(LevelFileExists(editor, "NewLevel1"));
            Assert.Equal("NewLevel1", OpenLevelName(editor));

            editor.Run("type ProjectName_InputParent Kitchen\nframe 2");
            Assert.True(LevelFileExists(editor, "Kitchen"));

            SelectProject("Kitchen");
            editor.Run("click DeleteProject_Button\nclick DeleteCancel_Button");
            Assert.True(LevelFileExists(editor, "Kitchen"));
            editor.Run("click DeleteProject_Button\nclick DeleteValidation_Button\nframe");
            Assert.False(LevelFileExists(editor, "Kitchen"));

            SelectProject("NewLevel0");
            editor.Run("click OpenProject_Button\nframe");
            Assert.Equal("NewLevel0", OpenLevelName(editor));
        }

        [Fact]
        public void ARenameOntoAnotherLevelIsRefusedAndANewLevelAfterADeleteGetsAFreeName()
        {
            using TestEditor editor = new TestEditor();
            // Renaming NewLevel1 to NewLevel0 clashes with the existing level, so NewLevel1.json
            // must still exist afterwards.
            editor.Run("frame 3\n" + UndoTests.DrawWall(0) + "\nframe\nclick OpenFileManager_Button\nclick CreateProject_Button\nframe 2\ntype ProjectName_InputParent NewLevel0\nframe 2");
            Assert.NotEmpty(UndoTests.SavedWallIDs(editor));
            Assert.True(LevelFileExists(editor, "NewLevel1"));

            SelectProject("NewLevel0");
            editor.Run("click DeleteProject_Button\nclick DeleteValidation_Button\nframe\nclick CreateProject_Button\nframe 2");
            // The new level is expected as NewLevel2, not as the freed NewLevel0.
            Assert.Equal("NewLevel2", OpenLevelName(editor));
            Assert.True(LevelFileExists(editor, "NewLevel1"));
        }

        [Fact]
        public void LevelListIsOrderedBySaveDateKeepsAClashingNameAndDropsCharactersAFileNameCannotHold()
        {
            using TestEditor editor = new TestEditor();
            editor.Run("frame 3");
            string saved = File.ReadAllText(Path.Combine(editor.LevelsFolder, "NewLevel0.json"));
            foreach ((string name, string date) in new[] { ("Alpha", "2099-01-01T00:00:00"), ("Zed", "2001-01-01T00:00:00") })
            {
                // Each copy gets a new lastSaveDate, and its own name replaces the quoted
                // NewLevel0 in the saved JSON.
                string level = Regex.Replace(saved, "\"lastSaveDate\":\"[^\"]*\"", $"\"lastSaveDate\":\"{date}\"").Replace("\"NewLevel0\"", $"\"{name}\"");
                File.WriteAllText(Path.Combine(editor.LevelsFolder, name + ".json"), level);
            }

            // The list runs from the oldest save to the newest: Zed (2001), NewLevel0 (saved now),
            // Alpha (2099). The future date also makes Alpha the last saved project.
            Assert.Equal(new[] { "Zed", "NewLevel0", "Alpha" }, ScpSaveManager.RefreshLevelList().Select(level => level.GetLevelName()));
            Assert.Equal("Alpha", ScpSaveManager.GetLastSavedProject().GetLevelName());

            // Asking for an existing name returns Zed with its 2001 date rather than a fresh
            // level, and the open level stays NewLevel0.
            Assert.Equal("2001-01-01T00:00:00", ScpSaveManager.CreateNewLevel("Zed").GetLastSaveDate());
            Assert.Equal("NewLevel0", ScpLevelManager.GetCurrentLevelName());

            Assert.Equal("NewLevel3", ScpSaveManager.ValidateLevelName(" / "));
            // The slash is dropped from the typed name, so the open level becomes Garage and
            // NewLevel0.json is gone.
            editor.Run("click OpenFileManager_Button\ntype ProjectName_InputParent Ga/rage\nframe");
            Assert.True(LevelFileExists(editor, "Garage"));
            Assert.False(LevelFileExists(editor, "NewLevel0"));
        }

        [Fact]
        public void EveryUndoableActionSavesTheLevelWithItsSaveDate()
        {
            using TestEditor editor = new TestEditor();
            editor.Run("frame 3");
            DateTime opened = DateTime.Parse(UndoTests.SavedLevel(editor, "NewLevel0").GetLastSaveDate());

            editor.Run(UndoTests.DrawWall(0));

            Assert.NotEmpty(UndoTests.SavedWallIDs(editor));
            // Drawing a wall is an undoable action, so the file is rewritten with a later
            // lastSaveDate than the one read after opening.
            Assert.True(DateTime.Parse(UndoTests.SavedLevel(editor, "NewLevel0").GetLastSaveDate()) > opened);
        }

        [Fact]
        public void FloorButtonsMoveUpAndDownAFloor()
        {
            using TestEditor editor = new TestEditor();
            editor.Run("frame 3");
            string ground = Regex.Match(editor.Screen(), "Label BuildingFloorLabel \"([^\"]*)\"").Groups[1].Value;

            editor.Run("click MoveUpBuildingFloorButton\nframe");
            Assert.DoesNotContain($"BuildingFloorLabel \"{ground}\"", editor.Screen());

            editor.Run("click MoveDownBuildingFloorButton\nframe");
            Assert.Contains($"BuildingFloorLabel \"{ground}\"", editor.Screen());
        }

        [Fact]
        public void RestartReopensTheLastSavedLevel()
        {
            using (TestEditor first = new TestEditor())
            {
                // NewLevel1 is created and then edited, which makes it the most recently saved
                // level for the second editor to open.
                first.Run("frame 3\nclick OpenFileManager_Button\nclick CreateProject_Button\nclick CloseFileManager_Button\nframe 2\n" + UndoTests.DrawWall(0));
                using TestEditor second = new TestEditor(first.Folder);
                second.Run("frame 3");
                Assert.Equal("NewLevel1", OpenLevelName(second));
                Assert.Matches("ScpWall [^\\n]* mesh \\(4", second.Screen());
                // the level-open baseline holds the loaded entities: undoing a first edit brings the wall back as loaded
                second.Run("click Selection_Button 3\nframe\ntype TextField 3.5\nframe\nclick Button_UndoRedo 1\nframe 2");
                Assert.Matches("ScpWall [^\\n]* mesh \\(4, 2.5, 0.3\\)", second.Screen());
            }
        }
    }
}
