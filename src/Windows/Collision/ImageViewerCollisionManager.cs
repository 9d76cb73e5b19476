/*
 * Tracks registered image and cursor BoxCollider2D components. Each FixedUpdate it purges
 * destroyed ones, tests every pair of active colliders for bounds overlap, and turns changes in
 * the set of overlapping pairs into Start, Stay and Exit events sent through
 * DEImageColliderObserver. Pairs are keyed by instance ids ordered top then bottom by render
 * order. activeCollisions and previousFramePairs must stay in step, so unregistering, window close
 * and window focus each edit both and send their own events. Registrars add and remove colliders,
 * and window events from DEWindowObserver force exits or restarts for a file path.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Event;

namespace Windows.Collision
{
    public class ImageViewerCollisionManager : MonoBehaviour, IDESubscriber<DEWindowEvent>
    {
        /// <summary>
        /// Creates a persistent GameObject hosting the manager on first access, so callers need no
        /// scene setup. Once the quit flag is set it returns null instead, which is why teardown
        /// code checks HasInstance first.
        /// </summary>
        public static ImageViewerCollisionManager Instance
        {
            get
            {
                // Don't create a new instance during shutdown - that leaks a GameObject.
                if (applicationIsQuitting) return null;
                if (instance) return instance;

                var go = new GameObject("ImageViewerCollisionManager");
                DontDestroyOnLoad(go);
                // AddComponent runs Awake right away, and Awake already stores this component as
                // the instance, so this assignment agrees with it.
                instance = go.AddComponent<ImageViewerCollisionManager>();
                return instance;
            }
        }

        // Safe accessor that doesn't create a new instance during shutdown.
        public static bool HasInstance => instance != null && !applicationIsQuitting;

        private static ImageViewerCollisionManager instance;
        private static bool applicationIsQuitting;

        /// <summary>Read-only view of the registered colliders.</summary>
        public IReadOnlyDictionary<int, RegisteredCollider> RegisteredCollidersView => registeredColliders;

        /// <summary>Read-only view of the active collisions.</summary>
        public IReadOnlyDictionary<CollisionPairKey, ActiveCollisionState> ActiveCollisionsView => activeCollisions;

        /// <summary>
        /// Registry of collider instances.
        /// Key is the collider's InstanceId for O(1) lookups.
        /// Value stores the identity + metadata.
        /// </summary>
        private readonly Dictionary<int, RegisteredCollider> registeredColliders = new Dictionary<int, RegisteredCollider>();

        /// <summary>
        /// Dictionary of currently active collisions.
        /// Key is a CollisionPairKey identifying which two instances collided.
        /// Value tracks the collision state so transitions and overlap are computed consistently.
        /// </summary>
        private readonly Dictionary<CollisionPairKey, ActiveCollisionState> activeCollisions = new Dictionary<CollisionPairKey, ActiveCollisionState>();

        /// <summary>
        /// Pairs seen on the previous FixedUpdate.
        /// Used to present consistent collision enter, stay, and exit transitions.
        /// </summary>
        private readonly HashSet<CollisionPairKey> previousFramePairs = new HashSet<CollisionPairKey>();

        /// <summary>
        /// Pairs seen in the current FixedUpdate scan.
        /// Reused each update to avoid allocating per frame.
        /// </summary>
        private readonly HashSet<CollisionPairKey> currentFramePairs = new HashSet<CollisionPairKey>();

        private float stayMessageTimer = 0f;
        /// <summary>
        /// Stay events go out once the accumulated fixed time reaches this many seconds; with a
        /// fixed step of 0.02 the timer passes it on every step, so Stay is then sent on each
        /// FixedUpdate.
        /// </summary>
        private const float SamplingMessageRate = 0.01f;

        private void Awake()
        {
            // A second manager removes its own GameObject, so only the first one keeps the
            // registry and receives window events.
            if (instance && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnEnable()
        {
            DEWindowObserver.Instance.AddSubscriber(this);
        }

        private void OnDisable()
        {
            DEWindowObserver.Instance.DeleteSubscriber(this);
        }

        private void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        private void OnApplicationQuit()
        {
            applicationIsQuitting = true;
        }

        public void RegisterCollider(BoxCollider2D collider, string filePath, string tag, Transform imageRoot, WindowController windowController = null, bool isVirtualCursor = false)
        {
            if (!collider)
            {
                Debug.LogWarning("[ImageViewerCollisionManager] Attempted to register a null collider.");
                return;
            }

            var instanceId = collider.GetInstanceID();

            // Registering the same collider again replaces its metadata in place but leaves its
            // active pairs alone; those pair states keep the ids they were created with.
            if (registeredColliders.ContainsKey(instanceId))
            {
                Debug.LogWarning($"[ImageViewerCollisionManager] Collider already registered: {filePath} ({tag}). Updating.");
            }

            registeredColliders[instanceId] = new RegisteredCollider
            {
                Id = new CollisionInstanceId(instanceId, filePath, tag),
                Collider = collider,
                ImageRoot = imageRoot,
                WindowController = windowController,
                IsVirtualCursor = isVirtualCursor
            };
        }

        public void UnregisterCollider(BoxCollider2D collider)
        {
            if (collider == null)
                return;

            var id = collider.GetInstanceID();
            if (!registeredColliders.ContainsKey(id))
                return;

            // Each orphaned pair gets its Exit event while the collider is still registered,
            // because SendEvent drops any event whose two colliders cannot both be found.
            var orphanedPairs = activeCollisions
                .Where(kvp => kvp.Value.ColliderA.InstanceId == id || kvp.Value.ColliderB.InstanceId == id)
                .ToList();

            foreach (var pair in orphanedPairs)
            {
                var state = pair.Value;
                SendEvent(state, DEImageColliderEventType.Exit);
                activeCollisions.Remove(pair.Key);
                previousFramePairs.Remove(pair.Key);
            }

            registeredColliders.Remove(id);
        }

        public bool IsRegistered(BoxCollider2D collider)
        {
            if (collider == null)
                return false;

            return registeredColliders.ContainsKey(collider.GetInstanceID());
        }

        /// <summary>
        /// Only registrations are rewritten; SendEvent reads file paths from the registrations, so
        /// later events report the new path. RegisteredCollider is a class, so assigning to
        /// registration.Id changes the stored entry without modifying the dictionary during
        /// enumeration.
        /// </summary>
        public void UpdateFilePath(string oldFilePath, string newFilePath)
        {
            foreach (var kvp in registeredColliders)
            {
                var registration = kvp.Value;
                if (registration.Id.FilePath == oldFilePath)
                {
                    registration.Id = new CollisionInstanceId(registration.Id.InstanceId, newFilePath, registration.Id.Tag);
                }
            }
        }

        /// <summary>
        /// Order matters: the purge runs first so the scan never touches destroyed colliders, the
        /// scan fills currentFramePairs and updates states, and the transition pass compares that
        /// set against previousFramePairs to send events.
        /// </summary>
        private void FixedUpdate()
        {
            PurgeStaleColliders();
            ScanCollisions();
            ProcessCollisionTransitions();
        }

        /// <summary>
        /// Removes dead colliders and their orphaned collision pairs.
        /// Runs before scanning so dead references never reach the bounds checks.
        /// Uses snapshot lists because this mutates the dictionary being enumerated.
        /// </summary>
        private void PurgeStaleColliders()
        {
            var deadInstanceIds = registeredColliders
                .Where(kvp => !kvp.Value.IsAlive)
                .Select(kvp => kvp.Key)
                .ToList();

            foreach (var instanceId in deadInstanceIds)
            {
                var deadCollider = registeredColliders[instanceId];
                // Remove before computing pair cleanup so GetRegistered returns null for this id.
                registeredColliders.Remove(instanceId);

                // A dead collider's pairs are dropped without Exit events, since SendEvent could
                // no longer resolve the removed registration.
                var orphanedPairs = activeCollisions
                    .Where(kvp => kvp.Value.ColliderA.InstanceId == instanceId || kvp.Value.ColliderB.InstanceId == instanceId)
                    .Select(kvp => kvp.Key)
                    .ToList();

                foreach (var pairKey in orphanedPairs)
                {
                    activeCollisions.Remove(pairKey);
                    previousFramePairs.Remove(pairKey);
                }

                if (orphanedPairs.Count > 0)
                {
                    Debug.Log($"[ImageViewerCollisionManager] Purged stale collider [{deadCollider.Id}] with {orphanedPairs.Count} orphaned collisions.");
                }
            }
        }

        /// <summary>
        /// Scan only currently active-in-hierarchy colliders.
        /// Detects new collisions and refreshes existing ones.
        /// Uses bounds intersection instead of Physics2D.OverlapBox.
        /// </summary>
        private void ScanCollisions()
        {
            currentFramePairs.Clear();

            // Snapshot of colliders whose GameObject is active in the hierarchy. Disabled ones
            // stay registered but take no part, so their pairs end with Exit on the next
            // transition pass.
            var activeColliders = registeredColliders.Values.Where(c => c.IsActive).ToList();
            int count = activeColliders.Count;

            for (int i = 0; i < count; i++)
            {
                var colliderA = activeColliders[i];

                // Starting j at i + 1 tests each unordered pair once: n colliders need n(n-1)/2
                // tests, so 5 colliders cost 10 bounds checks per step.
                for (int j = i + 1; j < count; j++)
                {
                    var colliderB = activeColliders[j];

                    // Colliders under the same non-null image root never pair, so parts of one
                    // image do not collide with each other; two colliders with null roots are
                    // still tested.
                    if (colliderA.ImageRoot == colliderB.ImageRoot && colliderA.ImageRoot != null)
                        continue;

                    if (!colliderA.Collider.bounds.Intersects(colliderB.Collider.bounds))
                        continue;

                    RegisteredCollider topCollider;
                    RegisteredCollider bottomCollider;
                    // The higher render order becomes top, and the virtual cursor reports
                    // int.MaxValue, so against an image it is top. On a tie, the earlier collider
                    // in the snapshot becomes top.
                    if (colliderA.RenderOrder >= colliderB.RenderOrder)
                    {
                        topCollider = colliderA;
                        bottomCollider = colliderB;
                    }
                    else
                    {
                        topCollider = colliderB;
                        bottomCollider = colliderA;
                    }

                    // The key has a direction, so (top 7, bottom 3) and (top 3, bottom 7) are
                    // different pairs. If two overlapping windows swap render order, the old key
                    // ends with Exit and the new key begins with Start.
                    var pairKey = new CollisionPairKey(topCollider.Id.InstanceId, bottomCollider.Id.InstanceId);
                    currentFramePairs.Add(pairKey);

                    // A new state starts with FrameAge 0; its Start event is sent later by
                    // ProcessCollisionTransitions, which finds the key missing from
                    // previousFramePairs.
                    if (!activeCollisions.TryGetValue(pairKey, out var state))
                    {
                        state = new ActiveCollisionState
                        {
                            ColliderA = topCollider.Id,
                            ColliderB = bottomCollider.Id,
                            LastEventType = DEImageColliderEventType.Start,
                            NormalizedOverlap = CalculateNormalizedOverlap(colliderA.Collider, colliderB.Collider),
                            FrameAge = 0
                        };
                        activeCollisions[pairKey] = state;
                    }
                    else
                    {
                        // Existing pairs get a fresh overlap on every step, even on steps that
                        // send no Stay, so each sampled Stay carries the current value.
                        state.NormalizedOverlap = CalculateNormalizedOverlap(colliderA.Collider, colliderB.Collider);
                        state.LastEventType = DEImageColliderEventType.Stay;
                        state.FrameAge++;
                    }
                }
            }
        }

        /// <summary>
        /// Compares current results against previous results.
        /// Sends the next event type through DEImageColliderObserver.
        /// </summary>
        private void ProcessCollisionTransitions()
        {
            stayMessageTimer += Time.fixedDeltaTime;

            // Resetting to zero rather than subtracting discards any excess time, so Stay never
            // fires more than once per step.
            bool shouldSendStayMessages = stayMessageTimer >= SamplingMessageRate;
            if (shouldSendStayMessages)
                stayMessageTimer = 0f;

            // Start goes to keys present now but absent last step, including pairs that a window
            // close or an unregister removed from previousFramePairs.
            foreach (var pairKey in currentFramePairs)
            {
                if (!previousFramePairs.Contains(pairKey) && activeCollisions.TryGetValue(pairKey, out var state))
                {
                    state.LastEventType = DEImageColliderEventType.Start;
                    SendEvent(state, DEImageColliderEventType.Start);
                }
            }

            // Stay is a sampled warning/pulse channel, not a per-frame animation path.
            if (shouldSendStayMessages)
            {
                foreach (var pairKey in currentFramePairs)
                {
                    if (previousFramePairs.Contains(pairKey) && activeCollisions.TryGetValue(pairKey, out var state))
                    {
                        state.LastEventType = DEImageColliderEventType.Stay;
                        SendEvent(state, DEImageColliderEventType.Stay);
                    }
                }
            }

            // Exit goes to keys seen last step but not now. The state is then removed, so a later
            // overlap of the same pair starts fresh with FrameAge 0.
            foreach (var pairKey in previousFramePairs)
            {
                if (!currentFramePairs.Contains(pairKey) && activeCollisions.TryGetValue(pairKey, out var state))
                {
                    state.LastEventType = DEImageColliderEventType.Exit;
                    SendEvent(state, DEImageColliderEventType.Exit);
                    activeCollisions.Remove(pairKey);
                }
            }

            // The current set is copied rather than swapped because both sets are readonly fields
            // reused on every step.
            previousFramePairs.Clear();
            foreach (var p in currentFramePairs)
                previousFramePairs.Add(p);
        }

        private void SendEvent(ActiveCollisionState state, DEImageColliderEventType eventType)
        {
            var colliderA = GetRegistered(state.ColliderA.InstanceId);
            var colliderB = GetRegistered(state.ColliderB.InstanceId);

            // An event is skipped when either side is no longer registered, so callers that force
            // exits must send them before removing a registration.
            if (colliderA == null || colliderB == null)
                return;

            // The top collider's path, tag and collider come first and the bottom collider's come
            // last, following the direction of the pair key.
            var colliderEvent = new DEImageColliderEvent(
                eventType,
                colliderA.Id.FilePath,
                colliderA.Id.Tag,
                colliderA.Collider,
                colliderB.Id.FilePath,
                colliderB.Id.Tag,
                state.NormalizedOverlap,
                colliderB.Collider
            );

            DEImageColliderObserver.Instance.SendMessage(colliderEvent);
        }

        private RegisteredCollider GetRegistered(int instanceId)
        {
            registeredColliders.TryGetValue(instanceId, out var collider);
            return collider;
        }

        /// <summary>
        /// Handles WindowClose and WindowFocus events.
        /// Resets collision state deterministically.
        /// </summary>
        public void ReceiveMessage(DEWindowEvent windowEvent)
        {
            // Close handling removes the pairs outright; if the same colliders still overlap on
            // the next scan, they are missing from previousFramePairs and so Start again.
            if (windowEvent.WindowEventType == DEWindowEventType.WindowClose)
            {
                CleanupCollisionsForFilePath(windowEvent.Filepath);
                return;
            }

            if (windowEvent.WindowEventType != DEWindowEventType.WindowFocus)
                return;

            var focusedFilePath = windowEvent.Filepath;
            if (string.IsNullOrEmpty(focusedFilePath))
                return;

            // Matched against the file paths stored in each pair state when it was created.
            var involvedPairs = activeCollisions
                .Where(kvp => kvp.Value.ColliderA.FilePath == focusedFilePath || kvp.Value.ColliderB.FilePath == focusedFilePath)
                .ToList();

            // Every Exit goes out before any Start, so listeners see all involved pairs cleared
            // before any is restored.
            foreach (var pair in involvedPairs)
                SendEvent(pair.Value, DEImageColliderEventType.Exit);

            // These pairs stay in activeCollisions and previousFramePairs, so on the next
            // FixedUpdate they continue as Stay rather than sending a second Start.
            foreach (var pair in involvedPairs)
            {
                var colliderA = GetRegistered(pair.Value.ColliderA.InstanceId);
                var colliderB = GetRegistered(pair.Value.ColliderB.InstanceId);

                // Overlap is refreshed only when both colliders are registered and active;
                // otherwise the Start carries the last stored value.
                if (colliderA != null && colliderB != null && colliderA.IsActive && colliderB.IsActive)
                {
                    pair.Value.NormalizedOverlap = CalculateNormalizedOverlap(colliderA.Collider, colliderB.Collider);
                }

                SendEvent(pair.Value, DEImageColliderEventType.Start);
                pair.Value.LastEventType = DEImageColliderEventType.Start;
                pair.Value.FrameAge = 0;
            }
        }

        /// <summary>
        /// Force-exits all active collisions involving the given filepath.
        /// Used when a window is closing to ensure hover state is properly cleared.
        /// </summary>
        private void CleanupCollisionsForFilePath(string filepath)
        {
            if (string.IsNullOrEmpty(filepath))
                return;

            var involvedPairs = activeCollisions
                .Where(kvp => kvp.Value.ColliderA.FilePath == filepath || kvp.Value.ColliderB.FilePath == filepath)
                .ToList();

            foreach (var pair in involvedPairs)
            {
                SendEvent(pair.Value, DEImageColliderEventType.Exit);
                activeCollisions.Remove(pair.Key);
                previousFramePairs.Remove(pair.Key);
            }
        }

        /// <summary>
        /// Divides the overlap area by the smaller box's area, so 1 means the smaller box lies
        /// fully inside the larger one. Example: boxes spanning 0..4 by 0..2 and 2..6 by 1..3 each
        /// have area 8; their overlap is 2 by 1, giving 2 / 8 = 0.25.
        /// </summary>
        private static float CalculateNormalizedOverlap(BoxCollider2D collider1, BoxCollider2D collider2)
        {
            var bounds1 = collider1.bounds;
            var bounds2 = collider2.bounds;

            if (!bounds1.Intersects(bounds2))
                return 0f;

            var min1 = bounds1.min;
            var max1 = bounds1.max;
            var min2 = bounds2.min;
            var max2 = bounds2.max;

            // Converting to Vector2 drops z, so only the x and y extents count.
            Vector2 overlapMax = Vector2.Min(max1, max2);
            Vector2 overlapMin = Vector2.Max(min1, min2);
            Vector2 overlapSize = overlapMax - overlapMin;

            float area1 = bounds1.size.x * bounds1.size.y;
            float area2 = bounds2.size.x * bounds2.size.y;
            float smallerArea = Mathf.Min(area1, area2);

            // A box with zero width or height would cause a division by zero, so it yields 0.
            if (smallerArea <= 0f) return 0f;

            float overlapArea = overlapSize.x * overlapSize.y;
            return overlapArea / smallerArea;
        }

        private void OnDrawGizmos()
        {
            foreach (var kvp in registeredColliders)
            {
                var registration = kvp.Value;
                if (!registration.IsActive)
                    continue;

                var bounds = registration.Collider.bounds;
                // Yellow marks the virtual cursor and green marks images; the lines between the
                // centers of each pair are coloured by the pair's last event type.
                Gizmos.color = registration.IsVirtualCursor ? new Color(1f, 1f, 0f, 0.3f) : new Color(0f, 1f, 0f, 0.3f);
                Gizmos.DrawWireCube(bounds.center, bounds.size);
            }

            foreach (var kvp in activeCollisions)
            {
                var state = kvp.Value;
                var colliderA = GetRegistered(state.ColliderA.InstanceId);
                var colliderB = GetRegistered(state.ColliderB.InstanceId);

                if (colliderA == null || colliderB == null || !colliderA.IsActive || !colliderB.IsActive)
                    continue;

                Gizmos.color = state.LastEventType switch
                {
                    DEImageColliderEventType.Start => Color.cyan,
                    DEImageColliderEventType.Stay => Color.yellow,
                    DEImageColliderEventType.Exit => Color.red,
                    _ => Color.white
                };

                Gizmos.DrawLine(colliderA.Collider.bounds.center, colliderB.Collider.bounds.center);
            }
        }
    }
}
