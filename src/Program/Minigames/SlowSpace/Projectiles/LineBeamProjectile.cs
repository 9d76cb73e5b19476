using Audio;
using FMOD.Studio;
using UnityEngine;

namespace Program.Minigames.SlowSpace.Projectiles 
{
    /// <summary>
    ///     Functions by moving the beam along an edge of the window, with an energy beam spanning
    ///     between 2 sprites placed on the controlled edge and on the opposite one.
    /// </summary>
    public class LineBeamProjectile : MonoBehaviour
    {
        [SerializeField] private RectTransform upperBeam;
        [SerializeField] private RectTransform lowerBeam;
        [SerializeField] private RectTransform energyBeam;
        
        private float edgeSpeed;
        private float attackSpeed;

        private float moveSpeed = 5f;
        private Vector2 currentPosition;
        private Vector2 currentEdgeDirection;
        private Vector2 direction = Vector2.right;

        private int currentEdge;
        private Vector2[] edgeStartPositions;
        private Vector2[] edgeEndPositions;
        private float edgeProgress;
        private bool isAttacking;
        
        RectTransform rectTransform;
        RectTransform spaceShipRectTransform;
        SlowSpaceGameManager slowSpaceGameManager;
        Animator beamAnimator;

        float cachedDeltaTime;
        Vector2 playAreaDimensions;
        EventInstance eventInstance;
        private const string FadeParameter = "TriggerFade";
        
        private void Awake()
        {
            TryGetComponent(out rectTransform);
            TryGetComponent(out beamAnimator);
        }

        void Update()
        {
            // MoveAlongEdge reads this scaled delta, so it must be set before any move this frame.
            cachedDeltaTime = Time.deltaTime * SlowSpaceGameManager.ProjectileTimeScale;
            
            // Uses the root rect, not the energy beam, to decide when the whole projectile has
            // left the area.
            if (slowSpaceGameManager && !slowSpaceGameManager.IsProjectilePartiallyInsidePlayArea(rectTransform, 100f))
            {
                // If it's outside of the play area, it counts for a survived projectile and return to the pool
                slowSpaceGameManager.AddToScore(SSProjectileType.Line);
                ReturnToPool();
                return;
            }

            // A rotated overlap test is used because the energy beam is turned to the edge angle
            // in UpdateRotation.
            if (SlowSpaceGameManager.RectTransformOverlapsRotated(energyBeam, spaceShipRectTransform) && !slowSpaceGameManager.GetSpaceShipController().IsInvulnerable())
            {
                slowSpaceGameManager.SendGameOverMessage();
                MoveAlongEdge();
                return;
            }
            
            if (!isAttacking)
            {
                MoveAlongEdge();
            }
        }
        
        /// <summary>
        /// edgeStarts and edgeEnds must both hold an entry at startEdge. If an edge's start equals
        /// its end, the direction normalizes to zero and the beam stays put. Position is not set
        /// here; the first MoveAlongEdge overwrites it.
        /// </summary>
        public void SetupProjectile(int startEdge, Vector2[] edgeStarts, Vector2[] edgeEnds, float edgeSpeed, float attackSpeed, Vector2 playAreaDimensions,
            SlowSpaceGameManager slowSpaceGameManager, RectTransform spaceShipRectTransform)
        {
            this.edgeSpeed = edgeSpeed;
            this.attackSpeed = attackSpeed;
            this.spaceShipRectTransform = spaceShipRectTransform;
            this.slowSpaceGameManager = slowSpaceGameManager;
            
            edgeStartPositions = edgeStarts;
            edgeEndPositions = edgeEnds;
            currentEdge = startEdge;
            this.playAreaDimensions = playAreaDimensions;
            isAttacking = false;
            edgeProgress = 0f;

            // Start moving along this edge
            currentPosition = rectTransform.anchoredPosition;
            
            // The instance is kept so OnDisable can stop the sound when the beam is pooled.
            eventInstance = AudioController.Instance.PlayOneShotEvent(FMODEvents.Instance.wormhole_lineBeam);
            
            SetEdgeDirection();
        }
        
        private void SetEdgeDirection()
        {
            // Calculate direction along the edge
            var edgeVector = edgeEndPositions[currentEdge] - edgeStartPositions[currentEdge];
            currentEdgeDirection = edgeVector.normalized;

            // Perpendicular vector (pointing inside the play area)
            var inwardsDirection = new Vector2(-currentEdgeDirection.y, currentEdgeDirection.x);

            // Span of the play area across the current edge
            float beamOffset;
            // A mostly horizontal edge spans the play area's height, and a vertical edge spans its
            // width. Example: edge (1,0) on a 1920x1080 area gives a beamOffset of 1080.
            if (Mathf.Abs(currentEdgeDirection.x) > Mathf.Abs(currentEdgeDirection.y))
            {
                beamOffset = playAreaDimensions.y;
            }
            else
            {
                beamOffset = playAreaDimensions.x;
            }
            
            var upperHalfHeight = upperBeam.rect.height / 2;
            var lowerHalfHeight = lowerBeam.rect.height / 2;
            
            // Set top and bottom beams at half-height of themselves, pointing inside the play area on the correct edge
            // With current pivot settings by default, upper pivot goes at the controlled edge place, and lower pivot goes at the opposite place.
            upperBeam.anchoredPosition = inwardsDirection * upperHalfHeight; 
            // The lower sprite sits its own half-height inside the opposite edge, mirroring the
            // upper one.
            lowerBeam.anchoredPosition = inwardsDirection * (beamOffset - lowerHalfHeight);

            // With offset at 0, the branches below leave offsetX and offsetY at 0. Exact equality
            // also only matches axis-aligned edges.
            const float offset = 0f;

            // The beam length is the gap between the two end sprites. Example: 1080 - 40 - 40 =
            // 1000 for 80-high sprites.
            var vertical = beamOffset - upperHalfHeight - lowerHalfHeight;
            // Scaled by pivot.y so the placement accounts for where the beam's pivot sits along
            // its length.
            var offsetVertical = vertical * energyBeam.pivot.y;

            var offsetX = 0f;
            var offsetY = 0f;

            if (currentEdgeDirection == Vector2.down)
            {
                offsetY = -offset;
            }
            else if (currentEdgeDirection == Vector2.up)
            {
                offsetY = offset;
            }
            else if (currentEdgeDirection == Vector2.left)
            {
                offsetX = -offset;
            }
            else if (currentEdgeDirection == Vector2.right)
            {
                offsetX = offset;
            }

            // Set the position at one optimal location so it can grow from there.
            // On its curret rotation, we grow it on "down" which would lock it on the edge, 
            // meaning that any length applied on it will give it more vertical space towards the inwards direction.
            energyBeam.anchoredPosition = inwardsDirection * (upperHalfHeight + offsetVertical) + new Vector2(offsetX, offsetY - 20f);;                               
            // Only the height is set to the gap; the width is kept as authored.
            energyBeam.sizeDelta = new Vector2(energyBeam.sizeDelta.x, vertical);

            UpdateRotation(currentEdgeDirection);
        }
        
        private void MoveAlongEdge()
        {
            edgeProgress += edgeSpeed * cachedDeltaTime;
            // Recomputed from the edge start each frame instead of accumulated. edgeProgress is
            // not capped, so the beam runs past the edge end until the play-area check removes it.
            currentPosition = edgeStartPositions[currentEdge] + currentEdgeDirection * edgeProgress;
            rectTransform.anchoredPosition = currentPosition;
        }
        
        /// <summary>
        ///     Returns the current gameObject to the pool so it can be re-used.
        /// </summary>
        void ReturnToPool()
        {
            SlowSpaceObjectPooler.Instance.ReturnToPool(SSProjectileType.Line, gameObject);
        }
        
        /// <summary>
        ///     Updates the rotation of the beams to match the edge the beam is on.
        /// </summary>
        /// <param name="direction"> The current direction the beam is traveling. </param>
        private void UpdateRotation(Vector2 direction)
        {
            var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

            // The upper sprite is turned 180° from the lower one, so the two face each other
            // across the gap.
            upperBeam.rotation = Quaternion.Euler(0, 0, angle + 180);
            lowerBeam.rotation = Quaternion.Euler(0, 0, angle);
            energyBeam.rotation = Quaternion.Euler(0, 0, angle);
        }
        
        void OnDisable()
        {
            AudioController.Instance.StopOneShotEvent(eventInstance);
            // Cleared on disable so a pooled instance starts its next edge from progress 0.
            isAttacking = false;
            edgeProgress = 0f;
        }
    }
}
