using UnityEngine;

// The game's log: formats a message and writes it to the Unity log.
public static class Logger
{
    public static void Log(string format, params object[] args)
    {
        Debug.Log(string.Format(format, args));
    }

    public static void Error(string format, params object[] args)
    {
        Debug.LogError(string.Format(format, args));
    }
}
