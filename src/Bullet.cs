using UnityEngine;

/// <summary>
/// One kind of ammo: its card look, the ball prefab and marker it throws, and how it aims.
/// </summary>
public class Bullet : ScriptableObject
{
    public Sprite icon;
    public bool infinite;
    public string bulletName;
    public Color selected, deSelected;
    public AudioClip startSound;
    public BombTrigger bullet;
    public GameObject aim;
    public float aimSpeed, up, force;
    public int stepCount;
    public int dropChance;
}
