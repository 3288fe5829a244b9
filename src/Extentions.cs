using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Seeded randomness, so a level always gets the same building.
/// </summary>
public static class Extentions
{
    public static void ResetRandom()
    {
        Random.InitState(42);
    }

    /// <summary>
    /// Fisher-Yates shuffle in place.
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            var tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }
}
