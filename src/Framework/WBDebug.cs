using UnityEngine;

public static class WBDebug
{
    /// <summary>
    /// Same output as DebugConsole.Log, but takes only string messages.
    /// </summary>
    public static void Log(string message)
    {
        Debug.Log(message);
    }
}
