/*
 * Moves a pooled UI projectile in a straight line, rotated to face its travel direction, with an
 * optional charging delay before it sets off. Update checks for leaving the play area, which
 * scores it, and waits out the charge with no movement or hit test. It then tests rotated overlap
 * with the ship, and on the first free frame after charging it clears the animator flag and plays
 * the propulsion event. SetupProjectile supplies direction, speed, manager and ship transform, and
 * resets the charge timer for reuse.
 */
using UnityEngine;

namespace Program.Minigames.SlowSpace.Projectiles
{
    public class StraightProjectile : MonoBehaviour
    {
        [SerializeField] bool shouldCharge;
        [SerializeField] float chargingTime = 2f;

        float moveSpeed = 5f;
        Vector2 direction = Vector2.right;
        
        RectTransform rectTransform;
        RectTransform spaceShipRectTransform;
        SlowSpaceGameManager slowSpaceGameManager;
        Animator projectileAnimator;

        static readonly int IsCharging = Animator.StringToHash("IsCharging");
        float timeCharging;
        bool isChargingComplete;

        void Awake()
        {
            TryGetComponent(out rectTransform);
            TryGetComponent(out projectileAnimator);
        }

        void Update()
        {
            if (slowSpaceGameManager && !slowSpaceGameManager.IsProjectilePartiallyInsidePlayArea(rectTransform, 100f))
            {
                // If it's outside of the play area, it counts for a survived projectile
                slowSpaceGameManager.AddToScore(SSProjectileType.Straight);
                SlowSpaceObjectPooler.Instance.ReturnToPool(SSProjectileType.Straight, gameObject);
                return;
            }

            // Counts unscaled Time.deltaTime, so the charge length ignores ProjectileTimeScale.
            if (shouldCharge && timeCharging < chargingTime)
            {
                timeCharging += Time.deltaTime;
                return;
            }

            // The rotated test matters because setup turns this rect toward its direction.
            if (SlowSpaceGameManager.RectTransformOverlapsRotated(rectTransform, spaceShipRectTransform) 
                && !slowSpaceGameManager.GetSpaceShipController().IsInvulnerable())
            {
                Debug.LogWarning("Colliding with Straight projectile sending GameOver Message");
                slowSpaceGameManager.SendGameOverMessage();
                MoveProjectile();
                return;
            }

            // Runs only on frames that did not overlap the ship, so an overlap right after
            // charging delays the animator change and sound.
            if (shouldCharge && timeCharging >= chargingTime && !isChargingComplete)
            {
                projectileAnimator.SetBool(IsCharging, false);
                Audio.AudioController.PlayInterruptableEvent(Audio.FMODEvents.Instance.wormhole_straightEnemyPropulsion);
                isChargingComplete = true;
            }
            
            MoveProjectile();
        }

        public void SetupProjectile(Vector2 direction, float moveSpeed, SlowSpaceGameManager slowSpaceGameManager, RectTransform spaceShipRectTransform)
        {
            this.direction = direction;
            this.moveSpeed = moveSpeed;
            this.spaceShipRectTransform = spaceShipRectTransform;
            this.slowSpaceGameManager = slowSpaceGameManager;
            // The pool reuses this object, so the timer must restart at zero.
            timeCharging = 0f;
            
            // The rect is turned so that its local up axis points along direction; for example,
            // (1, 0) gives angle 0 and a z rotation of −90°, which turns up (0, 1) into (1, 0).
            var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            rectTransform.rotation = Quaternion.Euler(0, 0, angle - 90f);

            if (shouldCharge)
            {
                isChargingComplete = false;
                projectileAnimator.SetBool(IsCharging, true);
                var scaledSpeed = Time.deltaTime * SlowSpaceGameManager.ProjectileTimeScale;
                // The start is nudged forward by four frames of movement; for example, speed 100,
                // delta 0.016 and scale 1 give 6.4 units.
                rectTransform.anchoredPosition += direction * (moveSpeed * scaledSpeed * 4f);
            }
        }

        private void MoveProjectile()
        {
            var scaledSpeed = Time.deltaTime * SlowSpaceGameManager.ProjectileTimeScale;
            rectTransform.anchoredPosition += direction * (moveSpeed * scaledSpeed);
        }
    }
}
