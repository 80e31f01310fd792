public static class FilePathing
{
    /// <summary>
    /// The single-player save folder (FileManager's).
    /// </summary>
    public static string ApplicationSaveDataPath
    {
        get { return FileManager.Instance.GetSingleplayerSavePath(); }
    }
}
