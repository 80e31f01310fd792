using System.Collections.Generic;
using UnityEngine;

public class ResourceManager
{
    private static ResourceManager m_instance;

    public static ResourceManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new ResourceManager();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// path and name are joined with no separator. Resources.Load returns null when nothing is
    /// found.
    /// </summary>
    public Object LoadResource(string path, string name)
    {
        return Resources.Load(path + name);
    }

    // The text of the TextAsset at path; a missing one throws KeyNotFoundException.
    public string LoadText(string path)
    {
        // The empty name makes path the whole resource path. An asset that is not a TextAsset also
        // gives null here.
        TextAsset file = LoadResource(path, string.Empty) as TextAsset;
        if (null == file)
        {
            throw new KeyNotFoundException("Unable to load resource: " + path);
        }
        return file.text;
    }
}
