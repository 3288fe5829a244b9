using UnityEngine;

/// <summary>
/// One level look: light intensity, fog, and the materials the building takes on.
/// </summary>
public class Enviroment : MonoBehaviour
{
    public float lightValue;

    [SerializeField] private Color fogColor;
    [SerializeField] private float fogDensity;
    [SerializeField] private Material[] materials;

    public void SetFog()
    {
        RenderSettings.fog = true;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = fogDensity;
    }

    public Material[] GetEnvMaterials()
    {
        return materials;
    }
}
