/*
 * Keeps a queue of inactive projectile GameObjects for each projectile type, so the minigame can
 * reuse projectiles instead of creating one for every shot. One scene-persistent instance is
 * reached through Instance. InitializePools fills one queue per type from the matching prefab and
 * size. GetFromPool dequeues and activates an object, or instantiates one when the queue is empty
 * or missing. ReturnToPool deactivates an object and queues it again. FlushObjectPools empties the
 * dictionary, so until InitializePools runs again GetFromPool falls back to instantiating.
 */
using System.Collections.Generic;
using Program.Minigames.SlowSpace.Projectiles;
using UnityEngine;

namespace Program.Minigames.SlowSpace
{
    public class SlowSpaceObjectPooler : MonoBehaviour
    {
        /// <summary>
        /// Parent transform for every pooled and fallback-instantiated projectile; InitializePools
        /// and GetFromPool both dereference it, so it must be assigned before either runs.
        /// </summary>
        [SerializeField] private GameObject projectileRoot;
        
        [Header("Object Pool Settings")]
        [SerializeField] private int simpleProjectilePoolSize = 100;
        [SerializeField] private int lineProjectilePoolSize = 5;
        [SerializeField] private int sineProjectilePoolSize = 100;
        [SerializeField] private int chargingProjectilePoolSize = 20;
        [SerializeField] private int expansionProjectilePoolSize = 50;
        [SerializeField] private int trackingProjectilePoolSize = 20;
        
        [Header("Projectile Prefabs")]
        [SerializeField] private GameObject simpleProjectilePrefab;
        [SerializeField] private GameObject lineProjectilePrefab;
        [SerializeField] private GameObject sineProjectilePrefab;
        [SerializeField] private GameObject chargingProjectilePrefab;
        [SerializeField] private GameObject expansionProjectilePrefab;
        [SerializeField] private GameObject trackingProjectilePrefab;
        
        /// <summary>
        /// Maps each projectile type to its queue of currently inactive objects; objects handed out
        /// by GetFromPool are not referenced here again until they are returned.
        /// </summary>
        private readonly Dictionary<SSProjectileType, Queue<GameObject>> projectilePool = new();

        public static SlowSpaceObjectPooler Instance { get; private set; }

        private void Awake()
        {
            // Unity's implicit bool conversion treats a destroyed instance as false, so a stale
            // reference is replaced; a second live pooler destroys its own GameObject and leaves
            // Instance unchanged.
            if (Instance && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Keeps the pooler and the projectiles parented under it alive across scene loads.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Builds a new queue for each of the six types and stores it over any queue already held
        /// for that type.
        /// </summary>
        public void InitializePools()
        {
            var simpleProjectilePoolingQueue = new Queue<GameObject>();
            for (var i = 0; i < simpleProjectilePoolSize; i++)
            {
                var bullet = Instantiate(simpleProjectilePrefab, projectileRoot.transform);
                // Deactivated at once so pre-spawned copies neither render nor run their scripts
                // until GetFromPool activates them.
                bullet.SetActive(false);
                simpleProjectilePoolingQueue.Enqueue(bullet);
            }
            projectilePool[SSProjectileType.Straight] = simpleProjectilePoolingQueue;
            
            var lineProjectilePoolingQueue = new Queue<GameObject>();
            for (var i = 0; i < lineProjectilePoolSize; i++)
            {
                var bullet = Instantiate(lineProjectilePrefab, projectileRoot.transform);
                bullet.SetActive(false);
                lineProjectilePoolingQueue.Enqueue(bullet);
            }
            projectilePool[SSProjectileType.Line] = lineProjectilePoolingQueue;
            
            var sineProjectilePoolingQueue = new Queue<GameObject>();
            for (var i = 0; i < sineProjectilePoolSize; i++)
            {
                var bullet = Instantiate(sineProjectilePrefab, projectileRoot.transform);
                bullet.SetActive(false);
                sineProjectilePoolingQueue.Enqueue(bullet);
            }
            projectilePool[SSProjectileType.Sine] = sineProjectilePoolingQueue;
            
            var chargingProjectilePool = new Queue<GameObject>();
            for (var i = 0; i < chargingProjectilePoolSize; i++)
            {
                var bullet = Instantiate(chargingProjectilePrefab, projectileRoot.transform);
                bullet.SetActive(false);
                chargingProjectilePool.Enqueue(bullet);
            }
            projectilePool[SSProjectileType.Charging] = chargingProjectilePool;
            
            var expansionProjectilePoolingQueue = new Queue<GameObject>();
            for (var i = 0; i < expansionProjectilePoolSize; i++)
            {
                var bullet = Instantiate(expansionProjectilePrefab, projectileRoot.transform);
                bullet.SetActive(false);
                expansionProjectilePoolingQueue.Enqueue(bullet);
            }
            projectilePool[SSProjectileType.Expansion] = expansionProjectilePoolingQueue;
            
            var trackingProjectilePoolingQueue = new Queue<GameObject>();
            for (var i = 0; i < trackingProjectilePoolSize; i++)
            {
                var bullet = Instantiate(trackingProjectilePrefab, projectileRoot.transform);
                bullet.SetActive(false);
                trackingProjectilePoolingQueue.Enqueue(bullet);
            }
            projectilePool[SSProjectileType.Tracking] = trackingProjectilePoolingQueue;
        }
        
        /// <summary>
        /// Deactivates first, then enqueues. A missing key, as after FlushObjectPools, gets a new
        /// queue, so returned objects are still kept. Nothing checks whether the object is already
        /// queued, so returning it twice queues it twice.
        /// </summary>
        public void ReturnToPool(SSProjectileType projectileType,GameObject obj)
        {
            obj.SetActive(false);
            if (!projectilePool.ContainsKey(projectileType))
            {
                projectilePool[projectileType] = new Queue<GameObject>();
            }
            projectilePool[projectileType].Enqueue(obj);
        }
        
        public GameObject GetFromPool(SSProjectileType projectileType)
        {
            // Checking Count first avoids Dequeue throwing InvalidOperationException on an empty
            // queue.
            if (projectilePool.ContainsKey(projectileType) && projectilePool[projectileType].Count > 0)
            {
                var obj = projectilePool[projectileType].Dequeue();
                obj.SetActive(true);
                return obj;
            }

            // When the pool is exhausted or absent, a new instance is made from the type's prefab.
            // Live projectiles can then outnumber the configured size, and once that extra object
            // is returned the queue grows by one.
            GameObject projectile = projectileType switch
            {
                SSProjectileType.Straight => Instantiate(simpleProjectilePrefab, projectileRoot.transform),
                SSProjectileType.Line => Instantiate(lineProjectilePrefab, projectileRoot.transform),
                SSProjectileType.Sine => Instantiate(sineProjectilePrefab, projectileRoot.transform),
                SSProjectileType.Charging => Instantiate(chargingProjectilePrefab, projectileRoot.transform),
                SSProjectileType.Expansion => Instantiate(expansionProjectilePrefab, projectileRoot.transform),
                SSProjectileType.Tracking => Instantiate(trackingProjectilePrefab, projectileRoot.transform),
                _ => null
            };
            
            // Only a type outside the six handled cases reaches the error log, and the caller then
            // receives null.
            if (projectile != null)
            {
                projectile.SetActive(true);
                return projectile;
            }
            
            Debug.LogError($"No pool found for projectile type: {projectileType}");
            return null;
        }
        
        /// <summary>
        /// Visits only objects currently sitting in a queue and deactivates them; it neither
        /// enqueues nor dequeues anything.
        /// </summary>
        public void ReturnAllToPool()
        {
            foreach (var pool in projectilePool.Values)
            {
                foreach (var obj in pool)
                {
                    obj.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Drops every queue reference without destroying or deactivating the GameObjects
        /// themselves.
        /// </summary>
        public void FlushObjectPools()
        {
            projectilePool.Clear();
        }
    }
}
