/*
 * A trigger volume that freezes the maze player and runs a three-second zoom onto the monster. The
 * zoom starts only while the player stays inside and the monster sprite is being rendered.
 * Entering the volume tightens the player's rotation tolerance. Once the conditions hold, a
 * coroutine retargets the camera, eases the field of view toward 60 and fires the monster and
 * screen effects at set fractions of the run before the monster ends the demo.
 */
using System.Collections;
using Cinemachine;
using OS._3D.Player;
using OS.ScreenSaver.Maze.Player;
using UnityEngine;
using UnityEngine.Serialization;

namespace OS.ScreenSaver
{
    public class FocusObject : MonoBehaviour
    {
        [SerializeField] private MonsterController monster;
        [SerializeField] private CinemachineVirtualCamera virtualCamera;
        [FormerlySerializedAs("playerMovementController")] [SerializeField] private MazePlayerMovementController mazePlayerMovementController; // Player object
        /// <summary>
        /// One-shot latch that is set when the zoom starts and never cleared, so the sequence runs
        /// at most once per instance.
        /// </summary>
        private bool hasStartedZoomInIntoMonster;

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Player"))
            {
                mazePlayerMovementController.SetPlayerRotationEpsilon(0.5f);
            }
        }

        private void OnTriggerStay(Collider other)
        {
            if (!other.gameObject.CompareTag("Player")) return;
            // isVisible is true while any camera renders the sprite. Skipping while the player is
            // mid-rotation keeps the zoom from starting with the view half turned.
            if (!monster.GetComponent<SpriteRenderer>().isVisible || mazePlayerMovementController.IsPlayerHalfwayThroughRotating() || hasStartedZoomInIntoMonster) return;
            hasStartedZoomInIntoMonster = true;
            mazePlayerMovementController.SetPlayerCanMove(false);
            mazePlayerMovementController.SetPlayerCanLookAround(false);
           
            StartCoroutine(ZoomIn());
        }

        private IEnumerator ZoomIn()
        {
            var targetFOV = 60.0f; // The FOV you want to ease into
            var duration = 3.0f;
            var initialFOV = virtualCamera.m_Lens.FieldOfView;
            var elapsed = 0f;
            var hasAttacked = false;
            var hasScreamed = false;

            while (elapsed < duration)
            {
                if (!mazePlayerMovementController.IsPlayerRotating())
                {
                    virtualCamera.gameObject.transform.parent = null;
                    virtualCamera.LookAt = monster.transform;
                    virtualCamera.Follow = monster.transform;
                }
                
                
                elapsed += Time.deltaTime;
                // Fraction of the run; for example, 1.5 s of 3 s gives t = 0.5. Lerp clamps t, so
                // the field of view never passes 60.
                float t = elapsed / duration;

                // Ease the FOV using Lerp
                virtualCamera.m_Lens.FieldOfView = Mathf.Lerp(initialFOV, targetFOV, t);
                
                // Play sounds at specific times:
                if (t > 0.2f && !hasScreamed)
                {
                    monster.Scream();
                    hasScreamed = true;
                }

                // With duration 3, the scream fires after 0.6 s and this attack after 1.2 s; each
                // one's flag makes it fire once.
                if (t > 0.4f && !hasAttacked)
                {
                    OS.Daemon.PostProcessingVFXController.Instance.SetHorizontalGlitchDistortionActive(true);
                    Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.crashSequenceGlitching, 0.1f);
                    monster.AttackPlayer();
                    hasAttacked = true;
                }

                // Unlike the two steps above, this call has no flag, so it runs on every frame
                // after about 2.7 s.
                if (t > 0.9)
                {
                    OS.Daemon.PostProcessingVFXController.Instance.SetInvertedFuckedUpShitActive(true);
                }

                yield return null;
            }

            // Ensure the FOV reaches its target at the end
            virtualCamera.m_Lens.FieldOfView = targetFOV;
            monster.FinishDemo();
        }

    }
}
