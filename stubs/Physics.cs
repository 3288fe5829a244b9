// Stand-in for the engine's physics and camera: gravity, bodies moved only by Physics.Simulate,
// spheres colliding with axis-aligned boxes, raycasts and a pinhole camera.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }

    public enum RigidbodyInterpolation { None, Interpolate }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1;
        public bool isKinematic;
        public RigidbodyInterpolation interpolation;

        public Vector3 position => transform.position;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity += (mode == ForceMode.Impulse ? force : force * Time.fixedDeltaTime) / mass;
    }

    public class Collider : Behaviour
    {
    }

    /// <summary>Axis-aligned: the transform's rotation is not applied.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        private Vector3 Min => transform.position + center - size / 2;
        private Vector3 Max => transform.position + center + size / 2;

        internal float Distance(Vector3 point)
        {
            Vector3 min = Min, max = Max;
            var closest = new Vector3(Math.Clamp(point.x, min.x, max.x), Math.Clamp(point.y, min.y, max.y),
                Math.Clamp(point.z, min.z, max.z));
            return Vector3.Distance(point, closest);
        }

        internal bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 min = Min, max = Max;
            float near = 0, far = float.PositiveInfinity;
            distance = 0;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = ray.origin[axis], d = ray.direction[axis];
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < min[axis] || o > max[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[axis] - o) / d, t2 = (max[axis] - o) / d, side = -1;
                if (t1 > t2)
                {
                    (t1, t2, side) = (t2, t1, 1);
                }
                if (t1 > near)
                {
                    near = t1;
                    normal = new Vector3(axis == 0 ? side : 0, axis == 1 ? side : 0, axis == 2 ? side : 0);
                }
                far = Math.Min(far, t2);
                if (near > far)
                {
                    return false;
                }
            }
            // A ray starting inside a box hits it at distance 0 with a zero normal, whereas
            // Unity's raycast does not report colliders that contain its origin.
            distance = near;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class Collision
    {
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        /// <summary>
        /// Only box colliders take part in raycasts and overlaps; sphere colliders are never hit,
        /// unlike Unity, where every collider type can be.
        /// </summary>
        private static BoxCollider[] Boxes(int layerMask) =>
            Engine.Live<BoxCollider>().Where(b => (layerMask & (1 << b.gameObject.layer)) != 0).ToArray();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = -1)
        {
            hitInfo = default;
            foreach (var box in Boxes(layerMask))
            {
                if (box.Intersect(ray, out var distance, out var normal) && distance <= maxDistance &&
                    (hitInfo.collider is null || distance < hitInfo.distance))
                {
                    hitInfo = new RaycastHit
                    {
                        point = ray.origin + ray.direction * distance, normal = normal, distance = distance,
                        collider = box
                    };
                }
            }
            return !(hitInfo.collider is null);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) =>
            Boxes(layerMask).Where(b => b.Distance(position) <= radius).ToArray<Collider>();

        /// <summary>Moves every non-kinematic body one step and reports spheres touching boxes.</summary>
        public static void Simulate(float step)
        {
            foreach (var body in Engine.Live<Rigidbody>().Where(b => !b.isKinematic))
            {
                body.velocity += gravity * step;
                body.transform.position += body.velocity * step;
                var sphere = body.GetComponent<SphereCollider>();
                var box = sphere && sphere.enabled
                    ? Boxes(-1).FirstOrDefault(b => b.Distance(body.position) <= sphere.radius)
                    : null;
                // The message goes out on every step the sphere overlaps a box, and the body is
                // neither stopped nor bounced, unlike Unity, which sends OnCollisionEnter once per
                // contact, then OnCollisionStay, and resolves the contact.
                if (box)
                {
                    body.gameObject.SendMessage("OnCollisionEnter", new Collision());
                }
            }
        }
    }

    /// <summary>A pinhole with a vertical field of view; screen (0, 0) is the bottom left.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        /// <summary>
        /// Takes the first live camera, whereas Unity's Camera.main is the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.Live<Camera>().FirstOrDefault();

        private float Focal => Screen.height / 2f / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position,
            transform.rotation * new Vector3(position.x - Screen.width / 2f, position.y - Screen.height / 2f, Focal));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float scale = Focal / local.z;
            return new Vector3(Screen.width / 2f + local.x * scale, Screen.height / 2f + local.y * scale, local.z);
        }
    }
}
