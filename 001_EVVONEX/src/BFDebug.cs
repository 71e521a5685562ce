using UnityEngine;

/// <summary>The game's debug log, on the engine's log.</summary>
public static class BFDebug
{
    public static void Log(string message_)
    {
        Debug.Log(message_);
    }
}
