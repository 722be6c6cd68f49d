using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers shared by the scripts.
/// </summary>
public static class UniversalFunctions
{
    /// <summary>
    /// Every behaviour of the scene that implements T.
    /// </summary>
    public static List<T> FindInterface<T>(bool includeInactive)
    {
        List<T> found = new List<T>();

        foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>(includeInactive))
        {
            if (behaviour is T match)
                found.Add(match);
        }

        return found;
    }
}
