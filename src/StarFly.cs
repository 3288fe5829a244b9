/*
 * Flies this object from its start point to a Stars target along a bowed path, then adds one star
 * and destroys itself.
 */
using UnityEngine;

public class StarFly : MonoBehaviour
{
    public Stars target;
    public float speed;
    public float offset;
    public float _pos = 0f;
    private Vector3 startPos;
    public AnimationCurve curve;
    private Vector3 _side;

    void Start()
    {
        startPos = transform.position;
        var diff = target.transform.position - startPos;
        // Sideways direction at right angles to both the path and the camera view, scaled by
        // offset. The curve sets how far the path bows out.
        _side = Vector3.Cross(diff.normalized, Camera.main.transform.forward) *
                offset;
    }

    // Update is called once per frame
    void Update()
    {
        _pos += Time.deltaTime * speed;
        Vector3 pos = Vector3.Lerp(startPos, target.transform.position, _pos);
        transform.position = _side * curve.Evaluate(_pos) + pos;
        if (Vector3.Distance(transform.position, target.transform.position) < .1f)
        {
            target.AddStars(1);
            Destroy(gameObject);
        }
    }
}
