/*
 * Moves a pooled projectile around a four-edge loop and then sends it straight at the player.
 * SetupProjectile supplies the edge endpoints, speeds and manager. Each Update checks whether the
 * projectile has left the play area or hit the ship, then either advances it along the current
 * edge or keeps it flying in a fixed attack direction. The attack starts once the ship lies
 * roughly perpendicular to the current edge.
 */
using Audio;
using UnityEngine;

namespace Program.Minigames.SlowSpace.Projectiles
{
    public class TrackingProjectile : MonoBehaviour
    {
        #region Fields

        [Header("Movement Settings")]
        [SerializeField] private float perpendicularThreshold = 30f;
        [SerializeField] private RectTransform collisionRectTransform;
        
        private float edgeSpeed;
        private float attackSpeed;
        private RectTransform rectTransform;
        private RectTransform spaceShipRectTransform;
        private SlowSpaceGameManager slowSpaceGameManager;
        private Vector2 currentPosition;
        private Vector2 currentEdgeDirection;
        private int currentEdge;
        private Vector2[] edgeStartPositions;
        private Vector2[] edgeEndPositions;
        private float edgeProgress;
        private bool isAttacking;
        private Vector2 attackDirection;
        
        /// <summary>
        /// Holds the scaled frame time, computed once in Update and shared by both movement
        /// methods. Lowering ProjectileTimeScale therefore slows patrol and attack alike.
        /// </summary>
        private float cachedDeltaTime;

        #endregion

        #region Unity Lifecycle Methods

        private void Awake()
        {
            TryGetComponent<RectTransform>(out rectTransform);
        }

        private void Update()
        {
            cachedDeltaTime = Time.deltaTime * SlowSpaceGameManager.ProjectileTimeScale;

            // Check if is still in the playing area
            if (slowSpaceGameManager && !slowSpaceGameManager.IsProjectilePartiallyInsidePlayArea(rectTransform, 100f))
            {
                slowSpaceGameManager.AddToScore(SSProjectileType.Tracking);
                ReturnToPool();
                return;
            }

            // Overlap is checked every frame, but it ends the game only while the ship is not
            // invulnerable. The projectile keeps moving either way.
            if (SlowSpaceGameManager.RectTransformOverlapsRotated(collisionRectTransform, spaceShipRectTransform))
            {
                if (!slowSpaceGameManager.GetSpaceShipController().IsInvulnerable())
                {
                    slowSpaceGameManager.SendGameOverMessage();
                }
            }

            if (isAttacking)
            {
                MoveTowardsPlayer();
            }
            else
            {
                MoveAlongEdge();
                CheckPerpendicularToPlayer();
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Must run after Awake, because it reads the current anchored position from rectTransform.
        /// The edge arrays are walked modulo 4, so each needs four entries.
        /// </summary>
        public void SetupProjectile(int startEdge, Vector2[] edgeStarts, Vector2[] edgeEnds,
            float edgeSpeed, float attackSpeed, SlowSpaceGameManager slowSpaceGameManager,
            RectTransform spaceShipRectTransform)
        {
            this.edgeSpeed = edgeSpeed;
            this.attackSpeed = attackSpeed;
            this.spaceShipRectTransform = spaceShipRectTransform;
            this.slowSpaceGameManager = slowSpaceGameManager;

            edgeStartPositions = edgeStarts;
            edgeEndPositions = edgeEnds;
            currentEdge = startEdge;
            isAttacking = false;
            edgeProgress = 0f;

            currentPosition = rectTransform.anchoredPosition;
            SetEdgeDirection();
        }

        #endregion

        #region Private methods

        private void UpdateRotation(Vector2 direction)
        {
            // Subtracting 90 makes zero rotation face +y: direction (0, 1) gives 0 degrees and
            // direction (1, 0) gives -90 degrees.
            float angle = Mathf.Atan2(direction.y, direction.x) *
                Mathf.Rad2Deg;

            rectTransform.rotation = Quaternion.Euler(0, 0, angle - 90f);
        }

        private void SetEdgeDirection()
        {
            Vector2 edge = edgeEndPositions[currentEdge] - edgeStartPositions[currentEdge];
            currentEdgeDirection = edge.normalized;

            UpdateRotation(currentEdgeDirection);
        }

        private void MoveAlongEdge()
        {
            // Update position along edge
            Vector2 edge = edgeEndPositions[currentEdge] - edgeStartPositions[currentEdge];
            float edgeLength = edge.magnitude;
            // edgeProgress is a distance along the edge in anchored units, not a fraction.
            edgeProgress += edgeSpeed * cachedDeltaTime;

            // Check if reached the end of current edge
            if (edgeProgress >= edgeLength)
            {
                currentEdge = (currentEdge + 1) % 4;
                edgeProgress = 0f;
                SetEdgeDirection();
                currentPosition = edgeStartPositions[currentEdge];
            }
            else
            {
                currentPosition = edgeStartPositions[currentEdge] + currentEdgeDirection * edgeProgress;
            }

            rectTransform.anchoredPosition = currentPosition;
        }

        private void CheckPerpendicularToPlayer()
        {
            var playerPos = spaceShipRectTransform.position;
            // The ship's world position is converted into the parent's local space so that it can
            // be compared with the anchored currentPosition.
            Vector2 playerDirection = rectTransform.parent.InverseTransformPoint(playerPos) - (Vector3)currentPosition;
            // An absolute dot product below 0.15 means the ship lies within about 8.6 degrees of
            // perpendicular to the edge, on either side.
            float dot = Mathf.Abs(Vector2.Dot(playerDirection.normalized, currentEdgeDirection));

            if (dot < 0.15f)
            {
                StartAttack(playerDirection.normalized);
            }
        }

        private void StartAttack(Vector2 direction)
        {
            isAttacking = true;
            // The direction is fixed here and never recomputed, so the attack follows a straight
            // line.
            attackDirection = direction;

            AudioController.PlayInterruptableEvent(FMODEvents.Instance.wormhole_trackingEnemyPropulsion);
            UpdateRotation(attackDirection);
        }

        private void MoveTowardsPlayer()
        {
            currentPosition += attackDirection * (attackSpeed * cachedDeltaTime);
            rectTransform.anchoredPosition = currentPosition;
        }
        
        private void ReturnToPool()
        {
            SlowSpaceObjectPooler.Instance.ReturnToPool(SSProjectileType.Tracking, gameObject);
        }

        /// <summary>
        /// Clearing the attack state on disable means a reused pooled projectile starts out moving
        /// along an edge.
        /// </summary>
        private void OnDisable()
        {
            isAttacking = false;
            edgeProgress = 0f;
        }
        
        #endregion
    }
}
