using System.IO;

/// <summary>
/// The current profile, made on first use (read from the save folder when saved before).
/// </summary>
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

    private WBProfile m_currentProfile;

    public WBProfile CurrentProfile
    {
        get
        {
            if (m_currentProfile == null)
            {
                m_currentProfile = File.Exists(ProfilePath) ? WBProfile.Load(File.ReadAllText(ProfilePath)) : new WBProfile();
            }
            return m_currentProfile;
        }
        set { m_currentProfile = value; }
    }

    public string ProfilePath
    {
        get { return Path.Combine(FilePathing.ApplicationSaveDataPath, "Profile.txt"); }
    }

    public void SaveCurrentProfile()
    {
        Directory.CreateDirectory(FilePathing.ApplicationSaveDataPath);
        File.WriteAllText(ProfilePath, CurrentProfile.Save());
    }
}
