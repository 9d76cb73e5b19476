/*
 * Reveals a polaroid by driving the material float "_Transform" from 0 to 1 over a set time. Start
 * sets it to 0, and RevealPolaroid is a coroutine to be run with StartCoroutine.
 */
using DG.Tweening;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects.General
{
    public class CorkBoardPolaroidController : MonoBehaviour
    {
        [SerializeField]
        private Renderer polaroidRenderer;

        private static readonly int Transform = Shader.PropertyToID("_Transform");

        void Start()
        {
            polaroidRenderer.material.SetFloat(Transform, 0f);
        }

        /// <summary>
        /// For example, with a duration of 1 and frames of 0.25 s, the value steps 0.25, 0.5, 0.75,
        /// 1.
        /// </summary>
        public System.Collections.IEnumerator RevealPolaroid(float revealDuration = 1f)
        {
            polaroidRenderer.material.SetFloat(Transform, 0f);

            float elapsedTime = 0f;
            while (elapsedTime < revealDuration)
            {
                elapsedTime += Time.deltaTime;
                // Lerp clamps the fraction, so a last frame that overshoots still gives 1.
                float currentValue = Mathf.Lerp(0f, 1f, elapsedTime / revealDuration);
                
                polaroidRenderer.material.SetFloat(Transform, currentValue);
                yield return null;
            }

            // Forces the final value even when the duration is 0 or less, where the loop never
            // runs.
            polaroidRenderer.material.SetFloat(Transform, 1f);
            yield return null;
        }
    }
}
