/// <summary>
/// Builds a test name and the C# source text of a test body for a geometry data object. The name
/// joins the cleaned texture name and parameter set name. The body has four possible parts:
/// generate data from the two IDs, build the expected object from creation strings of its fields,
/// compare the two, and, when requested, fail the test.
/// </summary>
public class ScpGeometryDataTestGenerator
{
    public static string GetGeometryDataTestName(ScpTextureGeometryData expectedGeometryData)
    {
        // If no parameter set has this ID, the cast gives null and the name falls back to the text
        // "NULL", so the name can still be built.
        var geoDataParams = ScpLibManager.GetLibOfType<ScpGeometryDataParamsLib>().GetLibElementByID(expectedGeometryData.GetGeometryDataParamsID()) as ScpGeometryDataParams;
        string geoDataParamsName = geoDataParams != null ? geoDataParams.GetElementName() : "NULL";

        var texItem = ScpLibManager.GetTextureLib().GetTextureItemByID(expectedGeometryData.GetTextureItemID());
        string texName = texItem != null ? texItem.GetName() : "NULL";

        return GetGeometryDataTestName(texName, geoDataParamsName);
    }

    public static string GetGeometryDataTestName(string textureName, string geometryDataParamsName)
    {
        // Each listed character becomes an underscore so the result can serve as an identifier.
        // For example, "Brick Wall" with "Basic-1" gives AUTO_GEOMETRY_DATA_Brick_Wall_Basic_1.
        string illegalChars = " !@#$%^&*()_+{}|:\"<>?-=[]\\;',./";
        for(int i = 0; i < illegalChars.Length; ++i)
        {
            var illegalChar = illegalChars[i];
            textureName = textureName.Replace(illegalChar.ToString(), "_");
            geometryDataParamsName = geometryDataParamsName.Replace(illegalChar.ToString(), "_");
        }
       return "AUTO_GEOMETRY_DATA_" + textureName + "_" + geometryDataParamsName;
    }

    public static string GetGeometryDataTestContent(ScpTextureGeometryData expectedGeometryData, bool shouldFail = false)
    {
        string content = "";
        // The blank lines keep the generation, expectation and comparison parts visually separate
        // in the emitted code.
        content += GetGenerateDataString(expectedGeometryData.GetTextureItemID(), expectedGeometryData.GetGeometryDataParamsID()) + "\n\n";
        content += GetExpectedDataGenerationString(expectedGeometryData) + "\n\n";
        content += GetCheckingString() + "\n";
        if (shouldFail)
        {
            // Assert.Fail is appended after the comparison, so the generated test fails even when
            // the data match.
            content += GetFailString() + "\n";
        }

        return content;
    }

    private static string GetGenerateDataString(int textureItemID, int geometryDataParamsID)
    {
        // The emitted statement declares the variable geometryData, which the checking statement
        // in GetCheckingString refers to.
        return $"ScpTextureGeometryData geometryData = GenerateGeometryData({textureItemID}, {geometryDataParamsID});";
    }

    private static string GetExpectedDataGenerationString(ScpTextureGeometryData expectedGeometryData)
    {
        // The field order here sets the argument order in the generated constructor text, so
        // reordering these lines changes the code that is emitted.
        var fieldsCreation = expectedGeometryData.GetElementID().GetCreationString() + ", \n" +
            expectedGeometryData.GetElementName().GetCreationString() + ", \n" +
            expectedGeometryData.GetTextureItemID().GetCreationString() + ", \n" +
            expectedGeometryData.GetVerticesUVs().GetCreationString() + ", \n" +
            expectedGeometryData.GetVerticesHeights().GetCreationString() + ", \n" +
            expectedGeometryData.GetTriangles().GetCreationString() + ", \n" +
            expectedGeometryData.GetGeometryDataParamsID().GetCreationString() + ", \n" +
            expectedGeometryData.GetDesignCategoryIDs().GetCreationString() + ", \n" +
            expectedGeometryData.GetDesignDescription().GetCreationString() + "\n";

        var classCreation = expectedGeometryData.GetClassCreationString(fieldsCreation);

        return $"ScpTextureGeometryData expectedGeometryData = " + classCreation + ";\n";
    }

    private static string GetCheckingString()
    {
        // This works only because the two earlier statements declared expectedGeometryData and
        // geometryData under exactly these names.
        return "CompareGeometryData(expectedGeometryData, geometryData);";
    }

    private static string GetFailString()
    {
        return "Assert.Fail();";
    }
}
