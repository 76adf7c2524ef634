using UnityEngine;

/// <summary>
/// Logging shortcuts for messages meant for whoever watches the editor console: room phase
/// changes, retries of the first attempt and the fall-from-sky sequence, missing scene references.
/// The context object, when given, is the one the console selects for the message.
/// </summary>
public static class DebugEditor
{
    public static void Log(string message, Object context = null)
    {
        Debug.Log(message, context);
    }

    public static void LogWarning(string message, Object context = null)
    {
        Debug.LogWarning(message, context);
    }

    public static void LogError(string message, Object context = null)
    {
        Debug.LogError(message, context);
    }
}
