/*
 * Plays a transition effect whenever the Cinemachine brain makes a different camera live. It
 * registers a listener on the camera-activated event of the brain that the zone manager exposes.
 * On each switch it looks up the incoming camera's zone config, and for a Fade effect it shows a
 * black panel that it fades to transparent and then hides.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Program.NextRooms.CameraZones
{
    public class CameraZoneEffectController : MonoBehaviour
    {
        [SerializeField] 
        private Image fadePanel;
        
        private CinemachineBrain cinemachineBrain;
        
        
        // Start is called before the first frame update
        void Start()
        {
            // Relies on the manager having set Instance in its Awake; if the brain is null, no
            // listener is registered and no effects ever play.
            cinemachineBrain = CameraZoneManager.Instance.GetCinemachineBrain();
            if (cinemachineBrain != null)
            {
                cinemachineBrain.m_CameraActivatedEvent.AddListener(OnCameraSwitched);
            }
        }
        
        private void OnDestroy()
        {
            if (cinemachineBrain != null)
            {
                cinemachineBrain.m_CameraActivatedEvent.RemoveListener(OnCameraSwitched);
            }
        }

        private void OnCameraSwitched(ICinemachineCamera fromCamera, ICinemachineCamera toCamera)
        {
            // Initial camera switch?
            if (toCamera == null || fromCamera == null)
            {
                return;
            }
            
            CameraZoneConfig cameraZoneConfig = CameraZoneManager.Instance.GetCameraZoneConfigFromCamera(toCamera);
            var cameraZoneEffectType = cameraZoneConfig.cameraZoneEffect.cameraZoneEffectType;
            switch (cameraZoneEffectType)
            {
                case CameraZoneEffectType.None:
                    break;
                case CameraZoneEffectType.Fade:
                    StartCoroutine(FadeRoutine(cameraZoneConfig.cameraZoneEffect.effectDuration));
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
        
        private IEnumerator FadeRoutine(float fadeDuration)
        {
            fadePanel.gameObject.SetActive(true);
            // Alpha is forced back to opaque black so each fade starts from full cover, even if an
            // earlier fade stopped midway.
            fadePanel.color = Color.black;
            yield return Fade(0f, fadeDuration);
            fadePanel.gameObject.SetActive(false);
        }

        private IEnumerator Fade(float targetAlpha, float fadeDuration)
        {
            var color = fadePanel.color;
            float startAlpha = color.a;
            float elapsedTime = 0;
        
            while (elapsedTime < fadeDuration)
            {
                elapsedTime += Time.deltaTime;
                // Lerp clamps t to 0..1, so overshoot on the last frame lands on the target; a 0.5
                // s fade at 0.1 s frames gives alpha 0.8, 0.6, 0.4, 0.2, 0.
                color.a = Mathf.Lerp(startAlpha, targetAlpha, elapsedTime / fadeDuration);
                fadePanel.color = color;
                yield return null;
            }

            // If the duration is zero or less, the loop never runs and alpha jumps straight to the
            // target.
            color.a = targetAlpha;
            fadePanel.color = color;
        }
    }
}
