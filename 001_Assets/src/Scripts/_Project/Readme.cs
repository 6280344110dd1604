using UnityEngine;

/// <summary>
/// Project Readme class, utilised to save project data in a ScriptableObject.
/// </summary>
public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    /// <summary>
    /// Serialized with the asset, so its value persists between editor sessions like the other
    /// public fields.
    /// </summary>
    public bool loadedLayout;

    /// <summary>
    /// Project Readme class, data will be utilised in Readme Editor.
    /// </summary>
    [System.Serializable]
    public class Section
    {
        /// <summary>
        /// Section of the Readme Editor layout, can contain a clickable link.
        /// </summary>
        public string heading, text, linkText, url;
    }
}
