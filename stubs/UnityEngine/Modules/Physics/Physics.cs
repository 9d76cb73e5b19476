// Stand-in for UnityEngine's physics (colliders, Rigidbody2D, CharacterController, Physics queries): plain state, and ray/sphere queries against the world bounds of enabled colliders on active objects. No simulation, no contact messages.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>World-space axis-aligned bounds; a plain collider is a point at its transform.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        internal static Bounds BoxBounds(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 half = size * 0.5f;
            var result = new Bounds(t.TransformPoint(center - half), Vector3.zero);
            for (int i = 1; i < 8; i++)
                result.Encapsulate(t.TransformPoint(center + new Vector3(
                    (i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z)));
            return result;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => BoxBounds(transform, center, size);
    }

    /// <summary>Move displaces the transform; there are no walls to stop it.</summary>
    public class CharacterController : Collider
    {
        /// <summary>
        /// This is a fixed 1×2×1 box, the size of Unity's default controller (height 2, radius
        /// 0.5), and it ignores scale.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position, new Vector3(1f, 2f, 1f));
        public void Move(Vector3 motion)
        {
            if (enabled) transform.position += motion;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public virtual Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.zero);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds => Collider.BoxBounds(transform, offset, new Vector3(size.x, size.y, 0f));
    }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public RigidbodyType2D bodyType { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        /// <summary>
        /// The stub changes velocity at once and for every bodyType, whereas Unity applies the
        /// force at the next physics step and moves only Dynamic bodies. For example, force (10,0),
        /// mass 2 and fixedDeltaTime 0.02 add 0.1 to velocity.x.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static IEnumerable<Collider> Live(int layerMask)
        {
            foreach (var collider in Object.FindObjectsOfType<Collider>())
                if (collider.enabled && collider.gameObject.activeInHierarchy && (layerMask & (1 << collider.gameObject.layer)) != 0)
                    yield return collider;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);

        /// <summary>The nearest collider whose world bounds the ray enters within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            foreach (var collider in Live(layerMask))
            {
                // The test runs against axis-aligned world bounds, so a rotated box counts as hit
                // anywhere inside its bounding box, whereas Unity tests the collider's real shape.
                if (!RayBox(ray, collider.bounds, out float distance, out Vector3 normal) || distance > maxDistance) continue;
                if (found && distance >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { collider = collider, distance = distance, point = ray.GetPoint(distance), normal = normal };
                found = true;
            }
            return found;
        }

        /// <summary>Fills results with the colliders whose world bounds come within radius of position.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1)
        {
            int count = 0;
            foreach (var collider in Live(layerMask))
            {
                if (count == results.Length) break;
                if ((collider.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) results[count++] = collider;
            }
            return count;
        }

        // Slab test; a ray starting inside the box hits it at distance 0.
        static bool RayBox(Ray ray, Bounds box, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            Vector3 bmin = box.min, bmax = box.max, ro = ray.origin, rd = ray.direction;
            float[] min = { bmin.x, bmin.y, bmin.z }, max = { bmax.x, bmax.y, bmax.z }, o = { ro.x, ro.y, ro.z }, d = { rd.x, rd.y, rd.z };
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Approximately(d[axis], 0f))
                {
                    if (o[axis] < min[axis] || o[axis] > max[axis]) return false;
                    continue;
                }
                float t1 = (min[axis] - o[axis]) / d[axis], t2 = (max[axis] - o[axis]) / d[axis];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    float sign = d[axis] > 0f ? -1f : 1f;
                    normal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
                }
                if (t2 < far) far = t2;
                if (near > far || far < 0f) return false;
            }
            // Here a ray whose origin is inside the box reports a hit at 0, whereas Unity's
            // Raycast does not detect colliders that contain its origin.
            distance = near > 0f ? near : 0f;
            return true;
        }
    }
}
