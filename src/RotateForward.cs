/*
 * Once Activate sets _rotate and caches the Rigidbody, LateUpdate spins objToRotate about the
 * body's velocity direction at speed degrees per second.
 */
using UnityEngine;

public class RotateForward : MonoBehaviour {

	[SerializeField] private Transform objToRotate;
	[SerializeField] private float speed = 10f;

	private bool _rotate;
	private Vector3 _axis;
	private Rigidbody _rb;

	private void Activate() {
		_rotate = true;

		_rb = GetComponent<Rigidbody>();
		_axis = Vector3.Cross(Vector3.up, _rb.velocity.normalized).normalized;
	}

	private void LateUpdate()
	{
		if(!_rotate)
			return;
		_axis = Vector3.Cross(Vector3.up, _rb.velocity.normalized).normalized;
		objToRotate.localRotation *= Quaternion.AngleAxis(Time.deltaTime * speed, _rb.velocity.normalized);
	}
}
