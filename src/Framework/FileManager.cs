using System.IO;

public class FileManager
{
    private static FileManager m_instance = null;

    // Where single-player data is saved: a folder of this machine's temp directory unless set.
    public string m_singleplayerSavePath = Path.Combine(Path.GetTempPath(), "WBGame", "Save") + Path.DirectorySeparatorChar;

    /// <summary>
    /// Created on first use and kept for the rest of the process.
    /// </summary>
    public static FileManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new FileManager();
            }
            return m_instance;
        }
    }

    public bool CheckDirectory(string path)
    {
        return Directory.Exists(path);
    }

    public void CreateDirectory(string path)
    {
        // Also creates any missing parent folders; an existing folder is left as it is.
        Directory.CreateDirectory(path);
    }

    /// <summary>
    /// The path ends with a separator, so callers append a file name directly.
    /// </summary>
    public string GetSingleplayerSavePath()
    {
        return m_singleplayerSavePath;
    }
}
