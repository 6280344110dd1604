using System.IO;
using ByteCobra.Logging;
using UnityEngine;

/// <summary>
/// Takes the preview pictures of the editors (column, stair and roof presets, design items, composite designs,
/// surface filling params) and saves them as PNG files under Assets/Resources, where the presets load them back
/// with Resources.Load.
/// Stand-in for a renderer: nothing is drawn in this port, so the picture is a flat grey placeholder of the asked
/// resolution. The layer, the super sampling and the two camera flags only matter to a real camera shot.
/// </summary>
public class ScpScreenShotter : MonoBehaviour
{
    private static readonly Color PLACEHOLDER_COLOR = new Color(0.8f, 0.8f, 0.8f, 1f);

    //-------------- CAPTURE --------------

    // assetPath is relative to the project folder (the one holding Assets/), e.g. "Assets/Resources/.../<id>_preview.png"
    public void CaptureScreenshot(string assetPath, string layerName, Vector2Int superSampling, Vector2Int resolution, bool transparentBackground, bool orthographic = false)
    {
        Texture2D screenshot = new Texture2D(resolution.x, resolution.y);
        Color[] pixels = new Color[resolution.x * resolution.y];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = PLACEHOLDER_COLOR;
        }
        screenshot.SetPixels(pixels);
        screenshot.Apply();

        string projectFolder = Path.GetDirectoryName(Application.dataPath);
        string fullPath = Path.Combine(projectFolder, assetPath);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
        File.WriteAllBytes(fullPath, screenshot.EncodeToPNG());

        Log.Info("Screenshot of layer " + layerName + " saved at " + fullPath);
    }
}
