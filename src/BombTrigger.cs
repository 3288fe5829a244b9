using System;
using UnityEngine;

/// <summary>
/// The ball: once armed at launch, its first collision passes the turn, breaks the building parts
/// within radius, and destroys the ball.
/// </summary>
public class BombTrigger : MonoBehaviour
{
    public static Action Exploded;
    public static Vector3 collisionPoint;

    [SerializeField] private float radius;
    [SerializeField] private GameObject smoke;

    private bool _armed;

    private void Activate()
    {
        _armed = true;
    }

    public void SpawnSmoke()
    {
        Instantiate(smoke, transform);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!_armed)
        {
            return;
        }
        // Disarmed at once, since more contacts can arrive before Destroy takes effect.
        _armed = false;
        collisionPoint = transform.position;
        // Invoked first, so activePlayer is the thrower when the parts below score.
        Exploded?.Invoke();
        foreach (var collider in Physics.OverlapSphere(collisionPoint, radius))
        {
            var building = collider.GetComponentInParent<Building>();
            if (building)
            {
                building.Break(collider);
            }
        }
        if (Settings.Instance.IsVibro)
        {
            Vibration.Vibrate();
        }
        Destroy(gameObject);
    }
}
