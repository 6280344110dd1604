/*
 * Keeps NUnit test classes as text files under the project's Assets/Tests folder, in an edit-mode
 * or play-mode subfolder. Each public operation reads the file into a list of lines, edits that
 * list, and writes it back joined with "\n". Test methods are found by their "public void Name()"
 * signature line and bounded by marker comments. A new method goes just before the "// End of
 * class" line, and its body runs from two lines below the signature up to the line holding "// End
 * of test".
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class TestGenerator {
    public const string TESTS_FOLDER = "Tests";
    public const string EDITMODE_TESTS_FOLDER = "EditModeTests";
    public const string PLAYMODE_TESTS_FOLDER = "PlayModeTests";

    /// <summary>
    /// Creates the file with an empty class first if needed, so the body of a missing test is
    /// inserted before that class's end marker.
    /// </summary>
    public static void EditOrCreateTest(string fileName, bool isTestMode, string testName, string testContent) {
        string testFilePath = GetTestFilePath(fileName, isTestMode);
        if (!HasTestFile(fileName, isTestMode)) {
            CreateNewTestFile(testFilePath, fileName, new List<string>());
        }
        List<string> testFileLines = GetTestFileContent(testFilePath);
        EditOrCreateTest(testFileLines, testName, testContent);
        File.WriteAllText(testFilePath, string.Join("\n", testFileLines));
    }

    public static void CreateNewTestFile(string filePath, string fileName, List<string> usingList) {
        var fileContent = GetDefaultTestFileContent(fileName, usingList);
        File.WriteAllText(filePath, fileContent);
    }

    public static void DeleteTest(string fileName, bool isTestMode, string testName) {
        string testFilePath = GetTestFilePath(fileName, isTestMode);
        if (!HasTestFile(fileName, isTestMode)) {
            return;
        }
        List<string> testFileLines = GetTestFileContent(testFilePath);
        DeleteTest(testFileLines, testName);
        File.WriteAllText(testFilePath, string.Join("\n", testFileLines));
    }


    /// <summary>
    /// isTestMode true selects EditModeTests, false selects PlayModeTests; for example ("Foo",
    /// true) gives dataPath + "/Tests/EditModeTests/Foo.cs".
    /// </summary>
    public static string GetTestFilePath(string fileName, bool isTestMode) {
        return Application.dataPath + "/" + TESTS_FOLDER + "/" + (isTestMode ? EDITMODE_TESTS_FOLDER : PLAYMODE_TESTS_FOLDER) + "/" + fileName + ".cs";
    }
    public static bool HasTestFile(string fileName, bool isTestMode) {
        return File.Exists(GetTestFilePath(fileName, isTestMode));
    }

    /// <summary>
    /// Rereads the file on each call, so the answer reflects what is on disk now.
    /// </summary>
    public static bool HasTest(string fileName, bool isTestMode, string testName) {
        if (!HasTestFile(fileName, isTestMode)) {
            return false;
        }
        string testFilePath = GetTestFilePath(fileName, isTestMode);
        List<string> testFileLines = GetTestFileContent(testFilePath);
        return GetTestLineIndex(testFileLines, testName) != -1;
    }

    public static string GetTestContent(string fileName, bool isTestMode, string testName) {
        if( !HasTestFile(fileName, isTestMode)) {
            return null;
        }
        string testFilePath = GetTestFilePath(fileName, isTestMode);
        List<string> testFileLines = GetTestFileContent(testFilePath);
        int testLineIndex = GetTestLineIndex(testFileLines, testName);
        if (testLineIndex == -1) {
            return null;
        }
        string testContent = "";
        // Starts two lines below the signature to skip the "{" line. The two-tab indent added when
        // writing is kept, so content "a" comes back as "\t\ta\n".
        for(int i = testLineIndex + 2; i < testFileLines.Count && !testFileLines[i].Contains("// End of test"); i++) {
            testContent += testFileLines[i] + "\n";
        }
        return testContent;
    }

    /// <summary>
    /// The class line has no attribute, so later inserts rely only on the "// End of class" marker
    /// that ends this text.
    /// </summary>
    private static string GetDefaultTestFileContent(string fileName, List<string> usingList) {
        string poundsUsings = string.Join("\n", usingList.Select(u => "using " + u + ";"));
        return "using System.Collections;\nusing System.Collections.Generic;\nusing UnityEngine;\nusing NUnit.Framework;\n\n"
            + poundsUsings + "\n\npublic class " + fileName + " : MonoBehaviour\n{\n\n}// End of class";
    }

    private static List<string> GetTestFileContent(string filePath) {
        if (!File.Exists(filePath)) {
            return null;
        }
        // Splits on '\n' only, matching the "\n" join used when writing.
        return File.ReadAllText(filePath).Split('\n').ToList();
    }


    private static void EditOrCreateTest(List<string> testFileLines, string testName, string testContent) {
        int testLineIndex = GetTestLineIndex(testFileLines, testName);
        if (testLineIndex == -1) {
            testLineIndex = CreateNewTest(testFileLines, testName);
        }
        ReplaceTestContent(testFileLines, testLineIndex, testContent);
    }

    /// <summary>
    /// Matching includes "()", so searching for "Foo" finds "public void Foo()" but not "public
    /// void Foo2()". The first match wins.
    /// </summary>
    private static int GetTestLineIndex(List<string> testFileLines, string testName) {
        for (int i = 0; i < testFileLines.Count; i++) {
            if (testFileLines[i].Contains("public void " + testName + "()")) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Removes at the same index each time, because the following lines shift up; the "// End of
    /// test" line itself is kept.
    /// </summary>
    private static void RemoveTestContent(List<string> testFileLines, int testLineIndex) {
        int i = testLineIndex + 2;
        while(i < testFileLines.Count && !testFileLines[i].Contains("// End of test")) {
            testFileLines.RemoveAt(i);
        }
    }

    private static void ReplaceTestContent(List<string> testFileLines, int testLineIndex, string testContent) {
        RemoveTestContent(testFileLines, testLineIndex);
        List<string> testContentLines = testContent.Split('\n').ToList();
        // Prefixes every line, including an empty last line left by a trailing "\n", with two tabs
        // so the body nests inside the method.
        testContentLines = testContentLines.Select(l => "\t\t" + l).ToList();
        testFileLines.InsertRange(testLineIndex + 2, testContentLines);
    }

    /// <summary>
    /// Inserts the five lines of a method shell, whose empty body line is later replaced, at the
    /// end-of-class marker, which shifts that marker down.
    /// </summary>
    private static int CreateNewTest(List<string> testFileLines, string testName) {
        int testLineLocation = GetNewTestLineLocation(testFileLines);
        testFileLines.Insert(testLineLocation, "\t[Test]");
        testFileLines.Insert(testLineLocation + 1, "\tpublic void " + testName + "()");
        testFileLines.Insert(testLineLocation + 2, "\t{");
        testFileLines.Insert(testLineLocation + 3, "\t");
        testFileLines.Insert(testLineLocation + 4, "\t} // End of test");
        // Returns the signature line, one below "[Test]", so callers use the same offset of two to
        // reach the body.
        return testLineLocation + 1;
    }

    private static int GetNewTestLineLocation(List<string> testFileLines) {
        for (int i = 0; i < testFileLines.Count; i++) {
            if (testFileLines[i].Contains("// End of class")) {
                return i;
            }
        }
        return -1;
    }

    private static void DeleteTest(List<string> testFileLines, string testName) {
        int testLineIndex = GetTestLineIndex(testFileLines, testName);
        if (testLineIndex == -1) {
            return;
        }
        // Steps back to the "[Test]" line, which is expected directly above the signature, so the
        // attribute is removed too.
        testLineIndex--;
        while (!testFileLines[testLineIndex].Contains("// End of test")) {
            testFileLines.RemoveAt(testLineIndex);
        }
        // Removes the closing "} // End of test" line, which ends the loop but is not removed
        // inside it.
        testFileLines.RemoveAt(testLineIndex);
    }
}
