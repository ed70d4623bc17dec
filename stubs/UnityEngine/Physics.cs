// Stand-in for the Unity engine: box colliders taken as world-axis boxes, rays, sphere overlaps,
// falling bodies and trigger messages. No collision response.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;

        internal virtual void GetBox(out Vector3 min, out Vector3 max) { min = max = transform.position; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>The world-axis box around the transformed box.</summary>
        internal override void GetBox(out Vector3 min, out Vector3 max)
        {
            Quaternion rotation = transform.rotation;
            Vector3 scale = transform.lossyScale;
            Vector3 middle = transform.position + rotation * Vector3.Scale(scale, center);
            Vector3 half = Vector3.Scale(scale, size) / 2f;
            Vector3 ax = rotation * Vector3.right, ay = rotation * Vector3.up, az = rotation * Vector3.forward;
            Vector3 extent = new Vector3(
                Mathf.Abs(ax.x * half.x) + Mathf.Abs(ay.x * half.y) + Mathf.Abs(az.x * half.z),
                Mathf.Abs(ax.y * half.x) + Mathf.Abs(ay.y * half.y) + Mathf.Abs(az.y * half.z),
                Mathf.Abs(ax.z * half.x) + Mathf.Abs(ay.z * half.y) + Mathf.Abs(az.z * half.z));
            min = middle - extent;
            max = middle + extent;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;

        internal Vector3 velocity;
        internal Vector3 angularVelocity;

        /// <summary>Pushes the body away from position, as one physics step of the force.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            velocity += (transform.position - explosionPosition).normalized * explosionForce * Physics.ForceStep;
        }

        public void AddTorque(Vector3 torque) => angularVelocity += torque * Physics.ForceStep;
    }

    public struct RaycastHit
    {
        public Transform transform;
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
    }

    public static class Physics
    {
        internal const float ForceStep = 0.02f;
        private const float Gravity = -9.81f;
        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>The nearest box along the ray, leaving out boxes that hold the origin.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float nearest = float.MaxValue;

            foreach (Collider collider in PlayerLoop.Colliders())
            {
                collider.GetBox(out Vector3 min, out Vector3 max);
                if (Inside(origin, min, max))
                    continue;

                float enter = 0f, exit = float.MaxValue;
                int axis = -1;
                bool missed = false;
                for (int i = 0; i < 3 && !missed; i++)
                {
                    float o = Get(origin, i), d = Get(dir, i), lo = Get(min, i), hi = Get(max, i);
                    if (Mathf.Abs(d) < 1e-8f)
                    {
                        missed = o < lo || o > hi;
                        continue;
                    }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > enter) { enter = t1; axis = i; }
                    exit = Mathf.Min(exit, t2);
                    missed = enter > exit;
                }

                if (missed || axis < 0 || enter >= nearest)
                    continue;

                nearest = enter;
                Vector3 normal = Vector3.zero;
                Set(ref normal, axis, Get(dir, axis) > 0 ? -1f : 1f);
                hitInfo = new RaycastHit { transform = collider.transform, collider = collider, point = origin + dir * enter, normal = normal };
            }
            return hitInfo.collider != null;
        }

        /// <summary>The colliders on the mask's layers that the sphere touches.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            var found = new List<Collider>();
            foreach (Collider collider in PlayerLoop.Colliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                    continue;
                collider.GetBox(out Vector3 min, out Vector3 max);
                Vector3 closest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
                if (Vector3.Distance(closest, position) <= radius)
                    found.Add(collider);
            }
            return found.ToArray();
        }

        internal static void Reset() => touching = new HashSet<(Collider, Collider)>();

        /// <summary>Moves the falling bodies, then sends OnTriggerEnter for the pairs that start to overlap.</summary>
        internal static void Step(float deltaTime)
        {
            var colliders = new List<Collider>(PlayerLoop.Colliders());

            foreach (Collider collider in colliders)
            {
                Rigidbody body = collider.GetComponent<Rigidbody>();
                if (body == null || body.isKinematic)
                    continue;
                if (body.useGravity)
                    body.velocity += new Vector3(0, Gravity * deltaTime, 0);
                Transform t = body.transform;
                t.position += body.velocity * deltaTime;
                t.rotation = Quaternion.Euler(body.angularVelocity * deltaTime * Mathf.Rad2Deg) * t.rotation;
            }

            int count = colliders.Count;
            var min = new Vector3[count];
            var max = new Vector3[count];
            var hasBody = new bool[count];
            for (int i = 0; i < count; i++)
            {
                colliders[i].GetBox(out min[i], out max[i]);
                hasBody[i] = colliders[i].GetComponent<Rigidbody>() != null;
            }

            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!(a.isTrigger || b.isTrigger) || !(hasBody[i] || hasBody[j]) || !Overlap(min[i], max[i], min[j], max[j]))
                        continue;

                    now.Add((a, b));
                    if (touching.Contains((a, b)))
                        continue;
                    PlayerLoop.SendToAll(a.gameObject, "OnTriggerEnter", b);
                    PlayerLoop.SendToAll(b.gameObject, "OnTriggerEnter", a);
                }
            }
            touching = now;
        }

        private static bool Overlap(Vector3 minA, Vector3 maxA, Vector3 minB, Vector3 maxB)
        {
            for (int i = 0; i < 3; i++)
                if (Get(minA, i) >= Get(maxB, i) - 1e-4f || Get(minB, i) >= Get(maxA, i) - 1e-4f)
                    return false;
            return true;
        }

        private static bool Inside(Vector3 point, Vector3 min, Vector3 max) =>
            point.x > min.x && point.x < max.x && point.y > min.y && point.y < max.y && point.z > min.z && point.z < max.z;

        private static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        private static void Set(ref Vector3 v, int axis, float value)
        {
            if (axis == 0) v.x = value; else if (axis == 1) v.y = value; else v.z = value;
        }
    }
}
