/*
 * A prize object in the arcade that, while selected, switches to its own camera, plays a DOTween
 * bounce on its scale and turns on a shader flag on its material. SetupPrizeController supplies
 * the prize data and camera id, and ClaimPrize records the prize through the persistence
 * repository. Awake captures the resting scale and position, and every animation starts from them
 * and returns to them.
 */
using DG.Tweening;
using Program.NextRooms.CameraZones;
using Progress.SaveData;
using UnityEngine;
using UnityEngine.Serialization;

namespace Program.NextRooms.InteractableObjects.Arcade
{
    public class ArcadePrizeController : MonoBehaviour
    {
        /// <summary>
        /// The shader property id is resolved once and shared by all instances.
        /// </summary>
        private static readonly int IsInteractable = Shader.PropertyToID("_Is_Interactable");

        [SerializeField] public DEArcadePrize prize;
        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the old field name "renderer".
        /// </summary>
        [FormerlySerializedAs("renderer")] [SerializeField] private Renderer arcadeRenderer;
        
        /// <summary>
        /// This is the total time for all bounces, split evenly over the up and down halves.
        /// </summary>
        [SerializeField] private float durationInSeconds = 2f;
        [SerializeField] private float scaleMultiplier = 1.3f; 
        [SerializeField] private int numberOfBounces = 3;
        [SerializeField] private Ease easeType = Ease.OutQuad;
        
        private Vector3 originalScale;
        private Vector3 originalPosition;
        private string cameraId;
        
        private void Awake()
        {
            // Store the original scale and position
            originalScale = transform.localScale;
            originalPosition = transform.localPosition;
        }
        
        public void PlayDanceAnimation()
        {
            // Stop any previous tweens
            transform.DOKill();
            
            // The reset stops a restart during a bounce from scaling up from an already enlarged
            // size.
            transform.localScale = originalScale;
            transform.localPosition = originalPosition;

            // Lets make it dance!
            var sequence = DOTween.Sequence();
            for (int i = 0; i < numberOfBounces; i++)
            {
                // With the defaults (2 s, 3 bounces), each tween lasts 2 / 6 ≈ 0.33 s: six tweens
                // going to 1.3× scale and back.
                sequence.Append(transform.DOScale(originalScale * scaleMultiplier, durationInSeconds / (numberOfBounces * 2))
                    .SetEase(easeType));
                sequence.Append(transform.DOScale(originalScale, durationInSeconds / (numberOfBounces * 2))
                    .SetEase(easeType));
            }
            
            // Restores the exact resting values in case easing left the transform slightly off.
            sequence.OnComplete(() =>
            {
                transform.localScale = originalScale;
                transform.localPosition = originalPosition;
            });

            sequence.Play();
        }

        public void SetPrizeSelected(bool isSelected)
        {
            if (isSelected)
            {
                // cameraId comes from SetupPrizeController, which has to run before the first
                // selection.
                CameraZoneManager.Instance.SwitchActiveCamera(cameraId);
                PlayDanceAnimation();
            }
            else
            {
                transform.DOKill();
            }
            
            // Accessing Renderer.material gives this renderer its own material instance, so only
            // this prize's flag changes; the value is 1 when selected and 0 otherwise.
            arcadeRenderer.material.SetFloat(IsInteractable, isSelected ? 1 : 0);
        }

        public void SetupPrizeController(DEArcadePrize arcadePrize, string cameraId)
        {
            this.prize = arcadePrize;
            this.cameraId = cameraId;
        }
        
        public DEArcadePrize GetPrize()
        {
            return this.prize;
        }

        public void ClaimPrize()
        {
            NextRoomsPersistenceRepository.Instance.ClaimArcadePrize(prize);
        }

        private void OnDestroy()
        {
            // Kills the tweens so none keep running on the destroyed transform.
            transform.DOKill();
        }
    }
}
