/*
 * Moves a pooled UI projectile in a straight line and spins it. It is scored as survived and
 * returned to the pool once the game manager reports it outside the play area. While it overlaps a
 * ship that is not invulnerable, it sends game over. SetupProjectile supplies its direction,
 * speed, manager and ship transform. Movement uses delta time scaled by ProjectileTimeScale, but
 * rotation uses unscaled Time.deltaTime.
 */
using UnityEngine;

namespace Program.Minigames.SlowSpace.Projectiles
{
    public class ExpansionProjectile : MonoBehaviour
    {
        [Header("Visual Effects")]
        [SerializeField] private float rotationSpeed = 300f;
        [SerializeField] private RectTransform collisionRectTransform;

        private float moveSpeed = 5f;
        private Vector2 direction = Vector2.right;
        
        RectTransform rectTransform;
        private RectTransform spaceShipRectTransform;
        SlowSpaceGameManager slowSpaceGameManager;
        

        void Awake()
        {
            TryGetComponent(out rectTransform);
        }

        void Update()
        {
            // Until SetupProjectile has set the manager, the null check skips this exit test.
            if (slowSpaceGameManager && !slowSpaceGameManager.IsProjectilePartiallyInsidePlayArea(collisionRectTransform, 100f))
            {
                // If it's outside of the play area, it counts for a survived projectile and return to the pool
                slowSpaceGameManager.AddToScore(SSProjectileType.Expansion);
                SlowSpaceObjectPooler.Instance.ReturnToPool(SSProjectileType.Expansion, gameObject);
                return;
            }
            
            // Nothing here stops game over from being sent again on later frames that still
            // overlap; the projectile keeps moving either way.
            if (SlowSpaceGameManager.RectTransformOverlaps(collisionRectTransform, spaceShipRectTransform) 
                && !slowSpaceGameManager.GetSpaceShipController().IsInvulnerable())
            {
                slowSpaceGameManager.SendGameOverMessage();
                MoveProjectile();
                RotateProjectile(Time.deltaTime);
                return;
            }

            MoveProjectile();
            RotateProjectile(Time.deltaTime);
        }

        private void RotateProjectile(float deltaTime)
        {
            rectTransform.Rotate(Vector3.forward, rotationSpeed * deltaTime);
        }

        public void SetupProjectile(Vector2 direction, float moveSpeed, SlowSpaceGameManager slowSpaceGameManager, RectTransform spaceShipRectTransform)
        {
            this.direction = direction;
            this.moveSpeed = moveSpeed;
            this.spaceShipRectTransform = spaceShipRectTransform;
            this.slowSpaceGameManager = slowSpaceGameManager;
        }

        private void MoveProjectile()
        {
            var scaledSpeed = Time.deltaTime * SlowSpaceGameManager.ProjectileTimeScale;
            // Step = direction × moveSpeed × deltaTime × scale; for example, speed 200, delta
            // 0.016 and scale 1 give 3.2 units along a unit direction.
            rectTransform.anchoredPosition += direction * (moveSpeed * scaledSpeed);
        }
    }
}
