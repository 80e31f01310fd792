using System;

public class WBProfileManager
{
    private static WBProfileManager m_instance = null;

    public static WBProfileManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new WBProfileManager();
            }
            return m_instance;
        }
    }

    public WBProfile CurrentProfile { get; set; }

    public void SaveCurrentProfile()
    {
        throw new NotImplementedException("gap");
    }
}
