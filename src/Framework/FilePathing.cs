using System;

public static class FilePathing
{
    public static string ApplicationSaveDataPath
    {
        get { throw new NotImplementedException("gap"); }
    }
}
