using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the bullets in card order, the first one infinite.
/// </summary>
public class GameDB : MonoBehaviour
{
    public static GameDB Instance;

    public List<Bullet> bullets;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Returns the first bullet whose running dropChance total passes roll (0..100), else the
    /// first bullet.
    /// </summary>
    public Bullet GetBulletForDrop(int roll)
    {
        int total = 0;
        foreach (var bullet in bullets)
        {
            total += bullet.dropChance;
            if (total > roll)
            {
                return bullet;
            }
        }
        return bullets[0];
    }
}
