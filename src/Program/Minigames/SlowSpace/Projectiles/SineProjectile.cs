/*
 * Moves a pooled UI projectile forward along a direction while weaving sideways on a sine wave,
 * with an optional charging phase in which it holds still and shows a charging animation.
 * SetupProjectile resets all per-flight state for a reused object and places it. Each Update then
 * checks for leaving the play area, finishes charging, plays the launch sound once, tests overlap
 * with the ship and moves. The animator is reset when returning to the pool and on disable, so a
 * reused projectile does not start in the charging pose.
 */
using UnityEngine;

namespace Program.Minigames.SlowSpace.Projectiles
{
    public class SineProjectile : MonoBehaviour
    {
        [SerializeField] private bool shouldCharge;
        [SerializeField] private float chargingTime = 2f;
        [SerializeField] private float chargeOffsetMultiplier = 2f;
        [SerializeField] private RectTransform collisionRectTransform;

        /// <summary>
        /// Multiplies elapsed scaled time, so with 2 one full weave takes π ≈ 3.14 seconds of
        /// scaled time.
        /// </summary>
        private const float FREQUENCY = 2f;
        /// <summary>
        /// Peak sideways offset from the straight path, in anchored-position units.
        /// </summary>
        private const float AMPLITUDE = 50f;
        private float moveSpeed = 5f;
        private Vector2 direction = Vector2.right;
        private Vector2 perpendicular;

        private RectTransform rectTransform;
        private RectTransform spaceShipRectTransform;
        private SlowSpaceGameManager slowSpaceGameManager;
        private float time;
        private Vector2 currentPosition;
        private Animator projectileAnimator;
        
        float timeCharging;
        bool isChargingComplete;
        bool hasPlayedProjectileSFX;

        static readonly int IsCharging = Animator.StringToHash("IsCharging");
        float cachedDeltaTime;
        /// <summary>
        /// Holds the last applied sine offset so that only the change is added each frame.
        /// </summary>
        float previousSineValue = 0f;
        
        private void Awake()
        {
            TryGetComponent(out rectTransform);
            TryGetComponent(out projectileAnimator);
        }

        private void Update()
        {
            cachedDeltaTime = Time.deltaTime * SlowSpaceGameManager.ProjectileTimeScale;
            
            if (slowSpaceGameManager && !slowSpaceGameManager.IsProjectilePartiallyInsidePlayArea(collisionRectTransform, 100f))
            {
                // If it's outside of the play area, it counts for a survived projectile
                slowSpaceGameManager.AddToScore(SSProjectileType.Sine);
                ReturnToPool();
                return;
            }

            // The overlap test comes after this, so a projectile that is still charging cannot end
            // the game.
            if (shouldCharge && !isChargingComplete)
            {
                UpdateCharging();
                return;
            }

            // Setup sets this flag to true unless shouldTriggerSFX was passed. As a result, only
            // projectiles set up with that flag play the sound, once, on their first frame after
            // charging.
            if (!hasPlayedProjectileSFX)
            {
                hasPlayedProjectileSFX = true;
                Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.wormhole_sineWaveEnemyPropulsion, 0.1f);
            }

            if (SlowSpaceGameManager.RectTransformOverlaps(collisionRectTransform, spaceShipRectTransform)
                && !slowSpaceGameManager.GetSpaceShipController().IsInvulnerable())
            {
                slowSpaceGameManager.SendGameOverMessage();
                MoveProjectile();
                return;
            }
            
            MoveProjectile();
        }
        
        private void UpdateCharging()
        {
            // Charging counts unscaled Time.deltaTime, so its length does not follow
            // ProjectileTimeScale, unlike movement.
            timeCharging += Time.deltaTime;
            if (timeCharging >= chargingTime)
            {
                CompleteCharging();
            }
        }

        private void CompleteCharging()
        {
            isChargingComplete = true;
            if (projectileAnimator)
            {
                projectileAnimator.SetBool(IsCharging, false);
                // Evaluating the animator with a zero step applies the cleared flag at once
                // instead of on its next update.
                projectileAnimator.Update(0f);
            }
        }

        public void SetupProjectile(Vector2 startPosition, Vector2 direction, float moveSpeed, SlowSpaceGameManager slowSpaceGameManager,
            RectTransform spaceShipRectTransform, bool shouldTriggerSFX = false)
        {
            this.direction = direction;
            // The direction rotated 90° counterclockwise; for example, (1, 0) gives (0, 1).
            perpendicular = new Vector2(-direction.y, direction.x);
            this.moveSpeed = moveSpeed;
            this.spaceShipRectTransform = spaceShipRectTransform;
            this.slowSpaceGameManager = slowSpaceGameManager;
            
            time = 0f;
            timeCharging = 0f;
            isChargingComplete = false;
            previousSineValue = 0f;
            // Clearing the launch-sound flag, like the resets above it, is needed because the pool
            // reuses the object.
            hasPlayedProjectileSFX = !shouldTriggerSFX;            
            
            if (projectileAnimator != null)
            {
                projectileAnimator.SetBool(IsCharging, false);
                projectileAnimator.Rebind();           // Resets to default state
                projectileAnimator.Update(0f);         // Forces a neutral frame
            }

            if (shouldCharge)
            {
                // Moves the start forward by one frame of unscaled motion times the multiplier;
                // for example, speed 100, multiplier 2 and delta 0.02 give 4 units.
                Vector2 chargeOffset = direction * (moveSpeed * chargeOffsetMultiplier * Time.deltaTime);
                currentPosition = startPosition + chargeOffset;
                
                if (projectileAnimator != null)
                {
                    projectileAnimator.SetBool(IsCharging, true);
                }
            }
            else
            {
                currentPosition = startPosition;
            }
            
            rectTransform.anchoredPosition = currentPosition;
        }

        private void MoveProjectile()
        {
            time += cachedDeltaTime;
            var forwardMovement = direction * (moveSpeed * cachedDeltaTime);
            // Because time and previousSineValue both start at 0, the weave begins on the path and
            // not at a jump.
            var sineValue = Mathf.Sin(time * FREQUENCY) * AMPLITUDE;
            
            // Adding only the difference keeps the total sideways offset equal to sin(time × 2) ×
            // 50; at time ≈ 0.785 that is 50.
            var sineMovement = perpendicular * (sineValue - previousSineValue);
            previousSineValue = sineValue;

            currentPosition += forwardMovement + sineMovement;
            rectTransform.anchoredPosition = currentPosition;
        }

        private void ReturnToPool()
        {
            // The animator is reset before the object goes back to the pool, so a reused
            // projectile starts from a neutral state.
            ResetAnimator();
            SlowSpaceObjectPooler.Instance.ReturnToPool(SSProjectileType.Sine, gameObject);
        }
        
        /// <summary>
        /// Ensures the animator is properly reset before returning to pool
        /// </summary>
        private void ResetAnimator()
        {
            if (projectileAnimator != null)
            {
                projectileAnimator.SetBool(IsCharging, false);
                projectileAnimator.Rebind();
                
                // Only try to update if the gameObject is active
                if (gameObject.activeInHierarchy)
                {
                    projectileAnimator.Update(0f);
                }
            }
        }

        /// <summary>
        /// Covers deactivation by any path, not only ReturnToPool.
        /// </summary>
        private void OnDisable()
        {
            ResetAnimator();
        }
    }
}
