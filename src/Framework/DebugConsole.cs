using UnityEngine;

/// <summary>
/// Writes to Unity's console, as WBDebug.Log does, but accepts any object.
/// </summary>
public static class DebugConsole
{
    public static void Log(object message)
    {
        Debug.Log(message);
    }
}
