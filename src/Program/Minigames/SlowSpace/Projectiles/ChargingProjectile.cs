/*
 * Grows and spins a pooled UI projectile over a charging period, then spawns an evenly spaced ring
 * of expansion projectiles at a stored position and returns itself to the pool. Update does
 * nothing until SetupProjectile arms it, and that call also resets the timer and scale for a
 * reused object. Rotation and charge progress both run on delta time scaled by
 * SlowSpaceGameManager.ProjectileTimeScale. The game manager and ship transform are passed on to
 * each spawned ExpansionProjectile so it can score and detect hits.
 */
using UnityEngine;

namespace Program.Minigames.SlowSpace.Projectiles
{
    public class ChargingProjectile : MonoBehaviour
    {
        [Header("Visual Effects")]
        [SerializeField] private float rotationSpeed = 180f; // Degrees per second
        [SerializeField] private float startScale = 0.2f;

        /// <summary>
        /// The default is replaced on every SetupProjectile call.
        /// </summary>
        private float chargingTime = 5f; // Time taken to reach full scale
        private Vector2 startPosition = Vector2.zero;
        private int numberOfProjectiles = 8;
        
        private RectTransform rectTransform;
        private RectTransform spaceShipRectTransform;
        private SlowSpaceGameManager slowSpaceGameManager;
        private bool isCharging;
        private int remainingProjectiles;
        private float chargeTimer; // Counts up to fire projectiles
        private float projectileSpeed; // Speed of the expanding projectiles

        private void Awake()
        {
            TryGetComponent(out rectTransform);
        }

        private void Update()
        {
            if (!isCharging) return;

            // Scaled time drives both spin and charge, so lowering ProjectileTimeScale lengthens
            // the real-time wait before the burst.
            var deltaTime = Time.deltaTime * SlowSpaceGameManager.ProjectileTimeScale;
            chargeTimer += deltaTime;

            RotateProjectile(deltaTime);
            // With the defaults, chargeTimer 2.5 of 5 gives t = 0.5, so the scale lerps from 0.2
            // to 0.6.
            ScaleProjectile(chargeTimer / chargingTime);

            // isCharging stays true here; the next SetupProjectile restarts chargeTimer from zero.
            if (chargeTimer >= chargingTime)
            {
                FireBurst();
                Audio.AudioController.PlayInterruptableEvent(Audio.FMODEvents.Instance.wormhole_expandingEnemyPropulsion);
                SlowSpaceObjectPooler.Instance.ReturnToPool(SSProjectileType.Charging, gameObject);
            }
        }

        private void FireBurst()
        {
            for (int i = 0; i < numberOfProjectiles; i++)
            {
                // With 8 projectiles the angles are 0, 45, 90 … 315; with 0 the loop body never
                // runs.
                var angle = (360f / numberOfProjectiles) * i; // Divide 360 degrees evenly among the projectiles
                var direction = new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)).normalized;
                
                var projectile = SlowSpaceObjectPooler.Instance.GetFromPool(SSProjectileType.Expansion);
                // Setup runs before the position is set and the object is activated.
                projectile.GetComponent<ExpansionProjectile>().SetupProjectile(direction, projectileSpeed, slowSpaceGameManager, spaceShipRectTransform);
                // This sets the world position, not the anchored position.
                projectile.transform.position = startPosition;
                projectile.SetActive(true);
            }
        }

        public void SetupProjectile(Vector2 startPosition, float chargingTime, int numberOfProjectiles, float projectileSpeed, 
            SlowSpaceGameManager slowSpaceGameManager, RectTransform spaceShipRectTransform)
        {
            this.startPosition = startPosition;
            this.chargingTime = chargingTime;
            this.numberOfProjectiles = numberOfProjectiles;
            this.projectileSpeed = projectileSpeed;
            this.spaceShipRectTransform = spaceShipRectTransform;
            this.slowSpaceGameManager = slowSpaceGameManager;
            chargeTimer = 0f;
            isCharging = true;
            // Starting from startScale keeps a pooled object from reappearing at the size it had
            // when it fired.
            rectTransform.localScale = Vector3.one * startScale;
        }

        private void RotateProjectile(float deltaTime)
        {
            rectTransform.Rotate(Vector3.forward, rotationSpeed * deltaTime);
        }

        private void ScaleProjectile(float t)
        {
            // Clamping stops the scale from passing 1 on the frame where the timer overshoots
            // chargingTime.
            t = Mathf.Clamp01(t);
            var scale = Mathf.Lerp(startScale, 1f, t);
            rectTransform.localScale = Vector3.one * scale;
        }
    }
}
