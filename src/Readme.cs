using UnityEngine;

/// <summary>
/// Text pages, built from a ScriptableObject asset instead of being typed into a
/// text component. Written for the readme, but it is nothing specific to it.
/// </summary>
public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;

    /// <summary>
    /// Nothing in this class reads or writes this flag.
    /// </summary>
    public bool loadedLayout;

    [System.Serializable]
    public class Section
    {
        public string heading;
        public string text;
        public string linkText;
        public string url;
    }
}
