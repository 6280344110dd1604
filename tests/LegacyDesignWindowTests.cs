using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace BuildingEditor.Tests
{
    // The first commit's uGUI windows for design categories, design items and composite designs, on the start's canvas.
    public class LegacyDesignWindowTests
    {
        private static string[] ListedCategories(string screen)
        {
            // Pairs each listed name with the colour token that follows its button.
            return Regex.Matches(screen, "Button categoryListBtn\\(Clone\\) (#\\w+)\\s+Text Text \"([^\"]*)\"").Select(m => m.Groups[2].Value + " " + m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void BesideTheOpenLevelDesignCategoriesAreCreatedSearchedRenamedRecolouredDeletedAndSaved()
        {
            TestEditor editor = new TestEditor();
            // the open level stays editable while the windows are switched: closing a window that was never open tears nothing down
            // (the tools run, the entities stay registered), so an undone delete joins the wall to its neighbours again
            editor.Run(WallTests.Room + "\ntap CANCEL\nframe\nclick Open_ScpDesignImporter\nframe\nclick Open_TextureImporter\nframe\n" +
                "click Open_ScpDesignCategoryImporter\nframe\nclick .Icon_Wall\nframe\npoint 2 1 -0.15\nframe\ntap LEFT_CLICK\nframe\ntap DELETE\nframe 3\ntap UNDO\nframe 3");
            // Sorting makes the check independent of list order. Four walls, with matching
            // opposite pairs, means the undone delete restored the wall with the same joined
            // length as before.
            Assert.Equal(new[] { "0.3, 2.5, 3.3", "0.3, 2.5, 3.3", "4.3, 2.5, 0.3", "4.3, 2.5, 0.3" }, WallTests.Meshes(editor.Screen(), "ScpWall").OrderBy(m => m));
            // the column-preset editor opened and left: a wall is still drawn
            Assert.Equal(5, WallTests.Meshes(editor.Run("click Open_ScpSimpleColumnPresetEditor\nframe\nclick Open_ScpDesignCategoryImporter\nframe\ntap ESCAPE\nframe\n" +
                "click .Icon_Wall_Tool\nframe\npoint 0 0 6\nframe\ntap LEFT_CLICK\npoint 4 0 6\nframe\ntap LEFT_CLICK\nframe\ntap CANCEL\nframe\nscreen"), "ScpWall").Length);
            editor.Run("click addBtn\ntype categoryNameInputField Furniture\nclick categoryColorBtn\ntype categoryColorPicker #FF8000");
            // an empty name is taken as it is (the list shows a blank button)
            string screen = editor.Run("click addBtn\ntype categoryNameInputField\nframe\nscreen");
            // The three default categories come first, then the new ones. The blank-named category
            // shows with a white colour.
            Assert.Equal(new[] { "Floors #000000", "Doors and windows #000000", "Objects #00FF00", "Furniture #FF8000", " #FFFFFF" }, ListedCategories(screen));
            // "Furn" matches only Furniture.
            Assert.Equal(new[] { "Furniture #FF8000" }, ListedCategories(editor.Run("type searchBar Furn\nframe\nscreen")));
            // Clearing the search shows the full list again before the delete and save.
            editor.Run("type searchBar\nclick deleteBtn\nclick saveBtn");
            // #FF8000 is saved as r = 255 / 255 = 1.0, g = 128 / 255 = 0.5019608, b = 0. The
            // category keeps id 11.
            Assert.Contains("\"designCategoryID\":11,\"designCategoryName\":\"Furniture\",\"designCategoryColor\":{\"r\":1.0,\"g\":0.5019608,\"b\":0.0", EditorPanelTests.SaveFile(editor, "DesignCategoryLib"));
            // Nothing is saved under id 12, the next id after Furniture.
            Assert.DoesNotContain("\"designCategoryID\":12", EditorPanelTests.SaveFile(editor, "DesignCategoryLib"));

            using TestEditor restarted = new TestEditor(editor.Folder);
            Assert.Contains("Furniture #FF8000", ListedCategories(restarted.Run("frame 3\nscreen")));
        }

        [Fact]
        public void ADesignItemImportedInTheEditorGetsACategoryAndADescriptionReachesTheMainLibraryAndIsDeleted()
        {
            TestEditor editor = new TestEditor();
            string toImport = Path.Combine(editor.Folder, "Assets", "Resources", "Designs", "ToImport");
            // A copy of the Box prefab under a new name serves as a fresh design waiting in
            // ToImport.
            File.Copy(Path.Combine(toImport, "..", "Imported", "Box.prefab"), Path.Combine(toImport, "Chair.prefab"));
            // imported (with its preview) in the design-item editor, then given a category and a description in the old window
            editor.Run("frame 3\nclick addBtn\ntype categoryNameInputField Furniture\nclick saveBtn\n" +
                "choose ImporterSwitcher_Dropdown DESIGN_ITEM_EDITOR\nframe\nclick ImportAllDesignItems_Button\nframe\nclick DesignItem_Button 3\nframe\n" +
                "click RetakeScreenshot_Button\nclick SaveDesignItemLib_Button\nframe\nchoose ImporterSwitcher_Dropdown DESIGN_ITEM_EDITOR\nframe\n" +
                "click Open_ScpDesignImporter\nframe\nclick elementBtn(Clone) 3\nframe\ntype designDescriptionInput A plain chair\n" +
                "type designCategorySelector/searchInput Furn\nclick categoryList(Clone)\nclick saveBtn");
            // its bounds kept: the importer's load of a prefab no longer waiting in Designs/ToImport finds none, as in Unity
            Assert.Contains("\"elementName\":\"Chair\",\"elementID\":4,\"designItemDescription\":\"A plain chair\",\"designItemCategoryIDs\":[11],\"designItemStyle\":0," +
                "\"designItemPrefabPath\":\"Chair\",\"relativeBoundsCenter\":{\"x\":0.0,\"y\":0.5,\"z\":0.0},\"boundsSize\":{\"x\":1.0,\"y\":1.0,\"z\":1.0}", EditorPanelTests.SaveFile(editor, "DesignItemLib"));

            using TestEditor restarted = new TestEditor(editor.Folder);
            Assert.Contains("Card_Label \"Chair\"", restarted.Run("frame 3\nclick Button_Container_Library_Card 2\nframe\nclick Button_Container_Library_Card 1\nframe\nscreen"));
            restarted.Run("click Open_ScpDesignImporter\nframe\nclick elementBtn(Clone) 3\nframe\nclick designDeleteBtn\nclick saveBtn");
            // Once deleted and saved, the item no longer appears anywhere in the library file.
            Assert.DoesNotContain("Chair", EditorPanelTests.SaveFile(restarted, "DesignItemLib"));
        }

        [Fact]
        public void ALevelHoldingAPropOfADeletedDesignItemStillOpensWithItsHierarchy()
        {
            TestEditor editor = new TestEditor();
            // Places a Box prop in the level, then deletes the Box design item and saves the
            // library.
            editor.Run("frame 3\nclick .Icon_Object\nframe\nclick .Icon_Move\nframe\npoint 6 0 -2\nframe 2\ntap LEFT_CLICK\nframe 3\ntap CANCEL\nframe\n" +
                "click Open_ScpDesignImporter\nframe\nclick elementBtn(Clone) 2\nframe\nclick designDeleteBtn\nclick saveBtn\nframe");
            Assert.DoesNotContain("\"elementName\":\"Box\"", EditorPanelTests.SaveFile(editor, "DesignItemLib"));

            using TestEditor restarted = new TestEditor(editor.Folder);
            // The restarted level still lists the prop in its hierarchy even though its design
            // item is gone.
            Assert.Matches("Button Selection_Button \"PropsInstance\\d+\"", restarted.Run("frame 3\nscreen"));
        }

        [Fact]
        public void ACompositeDesignGetsTheDoorCategoryADescriptionAndAPreviewCutsADoorAfterARestartAndIsDeleted()
        {
            TestEditor editor = new TestEditor();
            // a new design (after Empty, Door and Window: id 3)
            editor.Run("frame 3\nclick Open_ScpCompositeDesignEditor_old\nframe\nclick createNewCompositeDesignBtn\nframe\ntype designNameInput Plank door\n" +
                "type designDescriptionInput Boards on a frame\ntype designCategorySelector/searchInput Doors\nclick categoryList(Clone)\n" +
                "click doorScreenShotBtn\nframe 4\nclick saveBtn\nframe");
            // The category picked through the "Doors" search is saved by its id.
            Assert.Contains("\"compositeDesignID\":3,\"compositeDesignName\":\"Plank door\",\"compositeDesignDescription\":\"Boards on a frame\",\"designCategoryIDs\":[9]", EditorPanelTests.SaveFile(editor, "CompositeDesignLib"));

            // after a restart: at the root among the doors, its card starts the door tool with it
            using TestEditor restarted = new TestEditor(editor.Folder);
            string cards = string.Join(" ", Regex.Matches(restarted.Run("frame 3\nscreen"), "Card_Label \"([^\"]*)\"").Select(m => m.Groups[1].Value));
            // The new design is listed right after the three built-in ones.
            Assert.Contains("Wall Door Window Plank door", cards);
            restarted.Run(WallTests.Room + "\ntap CANCEL\nframe\nclick Button_Container_Library_Card 7\nframe\npoint 1 0 0.4\nframe\ntap LEFT_CLICK\npoint 2 0 0.4\nframe\ntap LEFT_CLICK\nframe 3");
            // The level refers to the door by its composite design id, 3.
            Assert.Contains("\"frameCompositeDesignID\":3", File.ReadAllText(Path.Combine(restarted.LevelsFolder, "NewLevel0.json")));

            // The fourth button is the new design, after Empty, Door and Window.
            restarted.Run("click Open_ScpCompositeDesignEditor_old\nframe\nclick compositeDesignBtn(Clone) 4\nclick designDeleteBtn\nclick saveBtn\nframe");
            Assert.DoesNotContain("Plank door", EditorPanelTests.SaveFile(restarted, "CompositeDesignLib"));
        }
    }
}
