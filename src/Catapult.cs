using System.Collections;
using UnityEngine;

/// <summary>
/// One side's catapult: swings its arm, releases the loaded ball, then reloads.
/// </summary>
public class Catapult : MonoBehaviour
{
    public Transform ballHolder, startShootPoint;

    [SerializeField] private bool isPlayer;
    [SerializeField] private Transform arm;

    private bool _firing;

    public void StartFire()
    {
        // A second release during the swing is ignored, so the arm's rest rotation is kept.
        if (_firing)
        {
            return;
        }
        StartCoroutine(Fire());
    }

    private IEnumerator Fire()
    {
        _firing = true;
        var rest = arm.localRotation;
        // The arm swings 90 degrees forward in 0.2 s of scaled time.
        for (float t = 0; t < 1; t += Time.deltaTime / 0.2f)
        {
            arm.localRotation = rest * Quaternion.Euler(90 * t, 0, 0);
            yield return null;
        }
        arm.localRotation = rest * Quaternion.Euler(90, 0, 0);
        GameManager.Instance.Shooter.CatapultFire();
        yield return new WaitForSeconds(0.5f);
        GameManager.Instance.Shooter.Reload(isPlayer);
        arm.localRotation = rest;
        _firing = false;
    }
}
