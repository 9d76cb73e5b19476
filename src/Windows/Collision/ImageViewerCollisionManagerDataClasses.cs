using System;
using UnityEngine;
using Event;

namespace Windows.Collision
{
    /// <summary>
    /// Unique identity key for a collider instance.
    /// </summary>
    [Serializable]
    public readonly struct CollisionInstanceId : IEquatable<CollisionInstanceId>
    {
        public readonly int InstanceId;
        public readonly string FilePath;
        public readonly string Tag;

        /// <summary>
        /// A null path or tag becomes empty, so ToString and readers never see null.
        /// </summary>
        public CollisionInstanceId(int instanceId, string filePath, string tag)
        {
            InstanceId = instanceId;
            FilePath = filePath ?? string.Empty;
            Tag = tag ?? string.Empty;
        }

        /// <summary>
        /// Equality and hash use only InstanceId. Ids that differ only in FilePath or Tag compare
        /// equal, so a path change keeps existing dictionary keys valid.
        /// </summary>
        public bool Equals(CollisionInstanceId other) => InstanceId == other.InstanceId;
        public override bool Equals(object obj) => obj is CollisionInstanceId other && Equals(other);
        public override int GetHashCode() => InstanceId;
        public override string ToString() => $"[{InstanceId}] {FilePath} ({Tag})";
        public static bool operator ==(CollisionInstanceId left, CollisionInstanceId right) => left.Equals(right);
        public static bool operator !=(CollisionInstanceId left, CollisionInstanceId right) => !left.Equals(right);
    }

    /// <summary>
    /// Key for a collision pairing between two instances.
    /// O(1) lookup with no string parsing.
    /// </summary>
    public readonly struct CollisionPairKey : IEquatable<CollisionPairKey>
    {
        public readonly int TopId;
        public readonly int BottomId;

        /// <summary>
        /// Order matters: (Top 5, Bottom 7) and (Top 7, Bottom 5) are different keys.
        /// </summary>
        public CollisionPairKey(int topInstanceId, int bottomInstanceId)
        {
            TopId = topInstanceId;
            BottomId = bottomInstanceId;
        }

        public bool Equals(CollisionPairKey other) => TopId == other.TopId && BottomId == other.BottomId;
        public override bool Equals(object obj) => obj is CollisionPairKey other && Equals(other);
        /// <summary>
        /// unchecked lets the multiply wrap instead of throwing in a checked context. For example,
        /// Top 10 and Bottom 3 give 3970 ^ 3 = 3969.
        /// </summary>
        public override int GetHashCode() => unchecked(TopId * 397) ^ BottomId;
        public override string ToString() => $"(Top:{TopId} -> Bottom:{BottomId})";
        public static bool operator ==(CollisionPairKey left, CollisionPairKey right) => left.Equals(right);
        public static bool operator !=(CollisionPairKey left, CollisionPairKey right) => !left.Equals(right);
    }

    /// <summary>
    /// Tracks a registered 2D BoxCollider and its windowing metadata.
    /// </summary>
    [Serializable]
    public class RegisteredCollider
    {
        public CollisionInstanceId Id;
        public BoxCollider2D Collider;
        public Transform ImageRoot;
        public WindowController WindowController;
        public bool IsVirtualCursor;

        public int RenderOrder
        {
            get
            {
                // The virtual cursor always outranks every window. An image with no window
                // controller gets order 0.
                if (IsVirtualCursor)
                    return int.MaxValue;
                return WindowController ? WindowController.GetWindowOrderInLayer() : 0;
            }
        }

        /// <summary>
        /// Whether the cached collider reference still points at a live Unity object.
        /// False after scene transitions where the owning GameObject was destroyed.
        /// </summary>
        public bool IsAlive => Collider;

        /// <summary>
        /// Guards against stale references from scene transitions, disabled GameObjects, and destroyed colliders.
        /// </summary>
        public bool IsActive => Collider && Collider.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Tracks an active collision state between two instances.
    /// </summary>
    [Serializable]
    public class ActiveCollisionState
    {
        public CollisionInstanceId ColliderA;
        public CollisionInstanceId ColliderB;
        public DEImageColliderEventType LastEventType;
        public float NormalizedOverlap;
        public int FrameAge;
    }
}
