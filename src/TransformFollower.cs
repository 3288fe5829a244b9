/*
 * Copies the lead transform's world position every frame and leaves rotation untouched.
 */
using UnityEngine;

public class TransformFollower : MonoBehaviour
{
    [SerializeField] private Transform lead;

    void Update()
    {
            transform.position = lead.position;
    }
}
