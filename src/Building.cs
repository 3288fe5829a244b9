using UnityEngine;

/// <summary>
/// A level's building; its parts are its child colliders, each worth an equal share of maxScore.
/// </summary>
public class Building : MonoBehaviour
{
    public int maxScore;

    /// <summary>
    /// True once no active part is left (inactive colliders are not returned).
    /// </summary>
    public bool IsDestroyed { get { return GetComponentsInChildren<Collider>().Length == 0; } }

    public void Break(Collider part)
    {
        if (!part.gameObject.activeSelf)
        {
            return;
        }
        part.gameObject.SetActive(false);
        // The share counts every part, broken ones included, so it stays the same all round.
        int parts = GetComponentsInChildren<Collider>(true).Length;
        GameManager.Instance.activePlayer.AddScore(maxScore / parts);
    }

    public void SetEnvMaterial(Material[] materials)
    {
        // Included inactive, since this runs before the building is activated.
        foreach (var renderer in GetComponentsInChildren<Renderer>(true))
        {
            renderer.materials = materials;
        }
    }
}
