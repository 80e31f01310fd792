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

    public Object LoadResource(string path, string name)
    {
        return Resources.Load(path + name);
    }
}
