/*
 * Blinks a text element on and off at a fixed interval while this object is enabled, and stops
 * blinking when it is disabled.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Login
{
    // Minor class used to indicate something has changed with regards to the
    // security questions
    public class NewSecurityQuestionBadgeController : MonoBehaviour
    {
        [SerializeField] private TMP_Text flickerText;
        [SerializeField] private float flickerInterval;

        /// <summary>
        /// Holds the running loop so OnDisable can stop the exact coroutine OnEnable started. It
        /// stays null when no text is assigned.
        /// </summary>
        Coroutine flickerCoroutine;

        // --- Monobehaviours

        void OnEnable()
        {
            if (flickerText)
            {
                flickerCoroutine = StartCoroutine(Flicker());
            }
        }

        void OnDisable()
        {
            if (flickerCoroutine != null)
            {
                StopCoroutine(flickerCoroutine);
            }
        }

        // --- Coroutines

        IEnumerator Flicker()
        {
            while (true)
            {
                // Each pass flips visibility, so each phase lasts flickerInterval. An interval of
                // zero still waits one frame per flip.
                flickerText.enabled = !flickerText.enabled;
                yield return new WaitForSeconds(flickerInterval);
            }
        }
    }
}
