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
            return Regex.Matches(screen, "Button categoryListBtn\\(Clone\\) (#\\w+)\\s+Text Text \"([^\"]*)\"").Select(m => m.Groups[2].Value + " " + m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void DesignCategoriesAreCreatedSearchedRenamedRecolouredDeletedAndSaved()
        {
            TestEditor editor = new TestEditor();
            editor.Run("frame 3\nclick Open_ScpDesignCategoryImporter\nclick addBtn\ntype categoryNameInputField Furniture\nclick categoryColorBtn\ntype categoryColorPicker #FF8000");
            // an empty name is taken as it is (the list shows a blank button)
            string screen = editor.Run("click addBtn\ntype categoryNameInputField\nframe\nscreen");
            Assert.Equal(new[] { "Floors #000000", "Doors and windows #000000", "Objects #00FF00", "Furniture #FF8000", " #FFFFFF" }, ListedCategories(screen));
            Assert.Equal(new[] { "Furniture #FF8000" }, ListedCategories(editor.Run("type searchBar Furn\nframe\nscreen")));
            editor.Run("type searchBar\nclick deleteBtn\nclick saveBtn");
            Assert.Contains("\"designCategoryID\":11,\"designCategoryName\":\"Furniture\",\"designCategoryColor\":{\"r\":1.0,\"g\":0.5019608,\"b\":0.0", EditorPanelTests.SaveFile(editor, "DesignCategoryLib"));
            Assert.DoesNotContain("\"designCategoryID\":12", EditorPanelTests.SaveFile(editor, "DesignCategoryLib"));

            using TestEditor restarted = new TestEditor(editor.Folder);
            Assert.Contains("Furniture #FF8000", ListedCategories(restarted.Run("frame 3\nscreen")));
        }

        [Fact]
        public void ADesignItemImportedInTheEditorGetsACategoryAndADescriptionReachesTheMainLibraryAndIsDeleted()
        {
            TestEditor editor = new TestEditor();
            string toImport = Path.Combine(editor.Folder, "Assets", "Resources", "Designs", "ToImport");
            File.Copy(Path.Combine(toImport, "..", "Imported", "Box.prefab"), Path.Combine(toImport, "Chair.prefab"));
            // imported (with its preview) in the design-item editor, then given a category and a description in the old window
            editor.Run("frame 3\nclick addBtn\ntype categoryNameInputField Furniture\nclick saveBtn\n" +
                "choose ImporterSwitcher_Dropdown DESIGN_ITEM_EDITOR\nframe\nclick ImportAllDesignItems_Button\nframe\nclick DesignItem_Button 3\nframe\n" +
                "click RetakeScreenshot_Button\nclick SaveDesignItemLib_Button\nframe\nchoose ImporterSwitcher_Dropdown DESIGN_ITEM_EDITOR\nframe\n" +
                "click Open_ScpDesignImporter\nframe\nclick elementBtn(Clone) 3\nframe\ntype designDescriptionInput A plain chair\n" +
                "type designCategorySelector/searchInput Furn\nclick categoryList(Clone)\nclick saveBtn");
            Assert.Contains("\"elementName\":\"Chair\",\"elementID\":4,\"designItemDescription\":\"A plain chair\",\"designItemCategoryIDs\":[11]", EditorPanelTests.SaveFile(editor, "DesignItemLib"));

            using TestEditor restarted = new TestEditor(editor.Folder);
            Assert.Contains("Card_Label \"Chair\"", restarted.Run("frame 3\nclick Button_Container_Library_Card 2\nframe\nclick Button_Container_Library_Card 1\nframe\nscreen"));
            restarted.Run("click Open_ScpDesignImporter\nframe\nclick elementBtn(Clone) 3\nframe\nclick designDeleteBtn\nclick saveBtn");
            Assert.DoesNotContain("Chair", EditorPanelTests.SaveFile(restarted, "DesignItemLib"));
        }

        [Fact]
        public void ACompositeDesignGetsTheDoorCategoryADescriptionAndAPreviewCutsADoorAfterARestartAndIsDeleted()
        {
            TestEditor editor = new TestEditor();
            editor.Run("frame 3\nclick Open_ScpCompositeDesignEditor_old\nframe\nclick compositeDesignBtn(Clone) 1\ntype designNameInput Plank door\n" +
                "type designDescriptionInput Boards on a frame\ntype designCategorySelector/searchInput Doors\nclick categoryList(Clone)\n" +
                "click doorScreenShotBtn\nframe 4\nclick saveBtn\nframe");
            Assert.Contains("\"compositeDesignID\":0,\"compositeDesignName\":\"Plank door\",\"compositeDesignDescription\":\"Boards on a frame\",\"designCategoryIDs\":[9]", EditorPanelTests.SaveFile(editor, "CompositeDesignLib"));

            // after a restart: at the root among the doors, its card starts the door tool with it
            using TestEditor restarted = new TestEditor(editor.Folder);
            string cards = string.Join(" ", Regex.Matches(restarted.Run("frame 3\nscreen"), "Card_Label \"([^\"]*)\"").Select(m => m.Groups[1].Value));
            Assert.Contains("Wall Plank door Door Window", cards);
            restarted.Run(WallTests.Room + "\ntap CANCEL\nframe\nclick Button_Container_Library_Card 5\nframe\npoint 1 0 0.4\nframe\ntap LEFT_CLICK\npoint 2 0 0.4\nframe\ntap LEFT_CLICK\nframe 3");
            Assert.Contains("\"insideCompositeDesignID\":0", File.ReadAllText(Path.Combine(restarted.LevelsFolder, "NewLevel0.json")));

            restarted.Run("click Open_ScpCompositeDesignEditor_old\nframe\nclick compositeDesignBtn(Clone) 1\nclick designDeleteBtn\nclick saveBtn\nframe");
            Assert.DoesNotContain("Plank door", EditorPanelTests.SaveFile(restarted, "CompositeDesignLib"));
        }
    }
}
