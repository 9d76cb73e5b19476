/*
 * Drives the maze monster's animation and sound, and the scene change that ends the maze demo. The
 * Animator is fetched in Start, so AttackPlayer and the start-up coroutine rely on Start having
 * run.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OS.ScreenSaver
{
    public class MonsterController : MonoBehaviour
    {
        /// <summary>
        /// Hashed once so each SetTrigger call skips the string lookup.
        /// </summary>
        private static readonly int Haunt = Animator.StringToHash("Haunt");
        [SerializeField] private Transform playerGO;
        private Coroutine ambientScratchSFXCoroutine;

        private Animator animator;

        void Start()
        {
            animator = GetComponent<Animator>();
            ambientScratchSFXCoroutine = StartCoroutine(TriggerScratchesSFX());
        }

        private void OnDestroy()
        {
            StopCoroutine(ambientScratchSFXCoroutine);
            ambientScratchSFXCoroutine = null;
        }

        public void AttackPlayer()
        {
            animator.SetTrigger(Haunt);
            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.mazeMonster, 0.1f);
        }

        public void Scream()
        {
            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.mazeMonster, 0.1f);
        }

        public void FinishDemo()
        {
            StartCoroutine(GoToFinishDemo());
        }

        private IEnumerator GoToFinishDemo()
        {
            // Single mode replaces the loaded scenes with the new one.
            Utils.DESceneUtils.LoadScene(DEScene.HalibutPSOD, LoadSceneMode.Single);
            yield return null;
        }

        /// <summary>
        /// Runs for one frame: it sets the Haunt trigger and plays the monster sound once at
        /// start-up, then ends.
        /// </summary>
        private IEnumerator TriggerScratchesSFX()
        {
            animator.SetTrigger(Haunt);
            Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.mazeMonster, 0.1f);
            yield return null;
        }
    }
}
