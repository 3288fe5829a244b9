// Stand-ins for the ad service (ADManager), the phone's vibration (Vibration) and the trajectory
// helper (Dweiss). Ads and vibration only print a line; a video always counts as watched.
using System;
using UnityEngine;

public class ADManager
{
    public static ADManager _instance = new ADManager();

    public bool isshow;

    public void showInsert()
    {
        Console.WriteLine("ad: interstitial");
        isshow = true;
    }

    public void showVideo(Action done, Action failed)
    {
        Console.WriteLine("ad: video");
        done?.Invoke();
    }
}

public static class Vibration
{
    public static void Init()
    {
    }

    public static void Vibrate() => Console.WriteLine("vibrate");
}

namespace Dweiss
{
    public static class RigidbodyExtensions
    {
        /// <summary>The predicted world positions, one per fixed step times stepScale.</summary>
        public static Vector3[] CalculateMovement(this Rigidbody body, Vector3 offset, int steps, float stepScale,
            Vector3 velocity)
        {
            var result = new Vector3[steps];
            var position = body.position + offset;
            float dt = Time.fixedDeltaTime * stepScale;
            for (int i = 0; i < steps; i++)
            {
                velocity += Physics.gravity * dt;
                position += velocity * dt;
                result[i] = position;
            }
            return result;
        }
    }
}
