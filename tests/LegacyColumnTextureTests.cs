using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace BuildingEditor.Tests
{
    // The first commit's uGUI column-preset editor and texture importer, opened from the legacy canvas's switcher.
    public class LegacyColumnTextureTests
    {
        private static string[] Elements(string screen)
        {
            // Joins each element's position and mesh size into one string, so two screens can be
            // compared element by element.
            return Regex.Matches(screen, "ScpColumnElementInstance \"[^\"]*\" id -?\\d+ at (\\([^)]*\\)) mesh \\(([^)]*)\\)").Select(m => m.Groups[1].Value + m.Groups[2].Value).ToArray();
        }

        [Fact]
        public void AWordLeftInOneSizeFieldDoesNotLoseTheNumberTypedInTheOther()
        {
            using TestEditor editor = new TestEditor();
            // X gets a word and Y a number. The saved preset must keep Y = 3 with X left at its
            // 0.5.
            editor.Run("frame 3\nclick Open_ScpSimpleColumnPresetEditor\nframe\nclick createNewElementBtn\nframe\nchoose widthModeDropdown MIN_MAX\nframe\n" +
                "type minDimensionVectorDisplayer_X wide\nframe\ntype minDimensionVectorDisplayer_Y 3\nframe\nclick saveBtn\nframe");
            // Spaces and newlines are stripped so the match does not depend on how the JSON is
            // laid out.
            Assert.Contains("\"minDimensions\":{\"x\":0.5,\"y\":3.0}", EditorPanelTests.SaveFile(editor, "SimpleColumnPresetLib").Replace(" ", "").Replace("\n", ""));
        }

        [Fact]
        public void LegacyColumnPresetEditorMakesAPresetTheLibraryAndTheColumnToolUse()
        {
            // No using here: the variable is reassigned below to an editor restarted on the same
            // folder.
            TestEditor editor = new TestEditor();
            // a new preset: rotation step 45, a Box (end) and a Default (hybrid, its maximum length typed in the second displayer)
            // element, a third added and removed; a width typed as a word is logged and ignored, a choice in dropdown 0 refused; the
            // minimum width typed above the maximum is kept as typed (the code does not compare them)
            string output = editor.Run("frame 3\nclick Open_ScpSimpleColumnPresetEditor\nframe\nclick createNewElementBtn\nframe\ntype nameInputField Striped\nframe\n" +
                "choose widthModeDropdown MIN_MAX\nframe\ntype minDimensionVectorDisplayer_X wide\nframe\ntype minDimensionVectorDisplayer_X 2\nframe\n" +
                "choose rotationModeDropdown SEQUENTIAL\nframe\ntype rotationStepInputField 45\nframe\n" +
                "click addColumnElementBtn\nframe\nclick elementBtn(Clone) 2\nframe\nclick addColumnElementBtn\nframe\nclick elementBtn(Clone) 1\nframe\n" +
                "click addColumnElementBtn\nframe\nclick elementBtn(Clone) 1\nframe\nclick removeButton 3\nframe\n" +
                "choose elementTypeDropdown END\nframe\ntype probabilityInputField 5\nframe\ntype minLengthInputField 0.2\nframe\n" +
                "type maxLengthInputField 0.4\nframe\ntype marginInputField 0.9\nframe\ntype maxLengthInputField 0.6 2\nframe\nchoose elementTypeDropdown MIDDLE 0\nframe\nclick saveBtn\nframe\n" +
                "choose ImporterSwitcher_Dropdown COLUMN_PRESET_EDITOR\nframe\nclick ColumnPreset_Button 3\nframe\nclick RetakeScreenshot_Button\nframe\n" +
                "click SaveColumnPresetLib_Button\nframe");
            Assert.DoesNotContain("! type", output); // the handler's exception is logged as Unity's event system does, the command not refused
            // rotationMode 2 and dimensionsMode 2 follow the SEQUENTIAL and MIN_MAX choices. The
            // minimum x of 2.0 stays above the maximum x of 1.5. Only two elements are saved
            // because the third was removed.
            Assert.Matches("\"elementName\":\"Striped\",\"elementID\":5,.*\"rotationMode\":2,\"rotationStep\":45.0,.*\"dimensionsMode\":2,\"minDimensions\":\\{\"x\":2.0,\"y\":0.5\\}," +
                "\"maxDimensions\":\\{\"x\":1.5,\"y\":1.5\\},\"columnElements\":\\[\\{\"elementName\":\"Box\",\"elementType\":2,\"designID\":3,\"isCompositeDesign\":false," +
                "\"proba\":5.0,\"minLength\":0.2,\"maxLength\":0.4,.*\"marginFactor\":0.9,.*\\{\"elementName\":\"Default\",\"elementType\":0,[^\\]]*\"maxLength\":0.6,[^\\]]*\\]\\}\\]",
                EditorPanelTests.SaveFile(editor, "SimpleColumnPresetLib").Replace(" ", "").Replace("\n", ""));

            // after a restart the main library lists it (13th card); its card starts the column tool with it
            editor = new TestEditor(editor.Folder);
            // The points (6, 0, -2) and (6, 0, 0) give a column 2 units long.
            string screen = editor.Run("frame 3\nclick Button_Container_Library_Card 13\nframe\npoint 6 0 -2\nframe\ntap LEFT_CLICK\npoint 6 0 0\nframe\ntap LEFT_CLICK\nframe 3\nscreen");
            Assert.Contains("Label Card_Label \"Striped\"", screen);
            string[] elements = Elements(screen);
            Assert.StartsWith("(6, 0, -2)", elements[0]); // an end piece at each end, one between
            // "At least" three: two end pieces plus one or more between them.
            Assert.True(elements.Length >= 3);
            Assert.Contains("\"columnPresetID\":5", File.ReadAllText(Path.Combine(editor.LevelsFolder, "NewLevel0.json")));
            using TestEditor restarted = new TestEditor(editor.Folder);
            // A second restart rebuilds the column from the level file with the same positions and
            // sizes.
            Assert.Equal(elements, Elements(restarted.Run("frame 3\nscreen")));
        }

        [Fact]
        public void LegacyTextureImporterCutsATriangleAndAPolygonItemWithTheirCorners()
        {
            TestEditor editor = new TestEditor();
            EditorPanelTests.WriteTextureTriplet(editor, "Brick");
            // a triangle whose first corner is dragged to the grid point (0.2, 0.2) of the image (400..912 x 200..712)
            editor.Run("frame 3\nchoose ImporterSwitcher_Dropdown FULL_TEXTURE_IMPORTER\nframe\nclick ImportTextures_Button\nframe\n" +
                "click Open_TextureImporter\nframe\nclick megaTextureElement(Clone) 1\nframe\nclick CreateTextureItemBtn\nframe\n" +
                "choose textureShapeDropdown ETriangle\nframe\npointer 400 200\nframe\ntap LEFT_CLICK\ntap LEFT_CLICK\npointer 502.4 302.4\nframe\ntap LEFT_CLICK");
            // a corner dropped outside the image (snapping off) is refused: the item keeps it where it was
            editor.Run("pointer 912 200\nframe\ntap LEFT_CLICK\nclick textureCornerSnappingToggle\ntap LEFT_CLICK\npointer 1000 150\nframe\ntap LEFT_CLICK");
            // a polygon (snapping on again): its 2nd corner (the one selected in the triangle before the new item and the shape
            // change), then its 5th, dragged
            editor.Run("click textureCornerSnappingToggle\nclick CreateTextureItemBtn\nframe\nchoose textureShapeDropdown EPolygon\nframe\n" +
                "pointer 912 200\nframe\ntap LEFT_CLICK\ntap LEFT_CLICK\npointer 809.6 302.4\nframe\ntap LEFT_CLICK\n" +
                "pointer 656 456\nframe\ntap LEFT_CLICK\ntap LEFT_CLICK\npointer 758.4 558.4\nframe\ntap LEFT_CLICK\nclick OnSaveBtnClickedBtn\nframe");
            string lib = EditorPanelTests.SaveFile(editor, "TextureLib");
            // Corners are fractions of the 512-pixel image. The drag to (502.4, 302.4) gives
            // (102.4 / 512, 102.4 / 512) = (0.2, 0.2), stored as 0.19999999 after float rounding.
            // The second corner stays at (1, 0) because the drop outside the image was refused.
            Assert.Contains("\"name\":\"Brick_Standard 1\",\"id\":2,\"materialName\":\"Brick_Standard\",\"faceType\":1,\"geometryDataID\":-1," +
                "\"textureCorners\":[{\"x\":0.19999999,\"y\":0.19999999},{\"x\":1.0,\"y\":0.0},{\"x\":0.0,\"y\":1.0}]", lib);
            // (809.6 - 400) / 512 = 0.8 and (302.4 - 200) / 512 = 0.2 for the second corner.
            // (758.4 - 400) / 512 = (558.4 - 200) / 512 = 0.7 for the fifth.
            Assert.Contains("\"name\":\"Brick_Standard 2\",\"id\":3,\"materialName\":\"Brick_Standard\",\"faceType\":2,\"geometryDataID\":-1," +
                "\"textureCorners\":[{\"x\":0.0,\"y\":0.0},{\"x\":0.79999995,\"y\":0.19999999},{\"x\":1.0,\"y\":1.0},{\"x\":0.0,\"y\":1.0},{\"x\":0.70000005,\"y\":0.70000005}]", lib);

            using TestEditor restarted = new TestEditor(editor.Folder);
            string screen = restarted.Run("frame 3\nclick Open_TextureImporter\nframe\nclick megaTextureElement(Clone) 1\nframe\nscreen");
            // Both items are listed again after the restart.
            Assert.Contains("Text Text \"Brick_Standard 1\"", screen);
            Assert.Contains("Text Text \"Brick_Standard 2\"", screen);
        }
    }
}
