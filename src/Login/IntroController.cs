/*
 * Plays an intro video and loads the configured scene when the video reaches its end. Awake hooks
 * the end event and prepares the video early, and Start hides the cursor and starts playback. When
 * the destination is the blue screen, Start first logs the Halibut user off in audio and plays the
 * blue-screen sound.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Utils;

namespace Login
{
    public class IntroController : MonoBehaviour
    {
        [SerializeField] private float disclaimerDuration;

        [SerializeField] private OS.DEScene sceneToTransitionTo;
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private GameObject playTestDisclaimer;

        private void Awake()
        {
            videoPlayer.loopPointReached += OnVideoFinished;
            // Preparing in Awake gives the player a head start before Play is called in Start.
            videoPlayer.Prepare();
        }

        private void Start()
        {
            Cursor.visible = false;

            if (sceneToTransitionTo == OS.DEScene.BlueScreen)
            {
                Audio.AudioController.Instance.HandleUserLogOff(Progress.DEUser.Halibut);

                Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.blueScreenSFX, .1f);
                PlayCutscene();
            }
            else
            {
                PlayCutscene();
            }
        }

        private void PlayCutscene()
        {
            playTestDisclaimer.SetActive(false);
            videoPlayer.Play();
        }

        private void OnVideoFinished(VideoPlayer source)
        {
            // Called from loopPointReached, so the scene changes as soon as playback reaches its
            // end.
            DESceneUtils.LoadScene(sceneToTransitionTo, LoadSceneMode.Single);
        }

        private IEnumerator ShowPlayTestDisclaimer(float duration)
        {
            // After waiting the given seconds, this ends in the same state as PlayCutscene:
            // disclaimer hidden and video playing.
            yield return new WaitForSeconds(duration);
            playTestDisclaimer.SetActive(false);
            videoPlayer.Play();
        }
    }
}
