using System.Collections;
using System.Linq;
using Cysharp.Threading.Tasks;
using OS;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

namespace Progress.Actions.Tower.Cutscene
{
  public class SafeModeEyeBSODFlickerAction : DEAction
  {
    /// <summary>
    /// Slow phase runs 0–8.2 s and fast phase 8.2–11.2 s, giving 3.0 s.
    /// </summary>
    private const float TotalDuration = 11.2f;
    private const float FastPhaseStartTime = 8.2f;
    private const float SlowFlickerCycleMin = 0.33f;
    private const float SlowFlickerCycleMax = 1.0f;
    private const float SlowFlickerOnTimeMin = 0.05f;
    private const float SlowFlickerOnTimeMax = 0.25f;
    private const float FastFlickerCycleMin = 0.45f;
    private const float FastFlickerCycleMax = 0.6f;
    private const float FastFlickerOnTime = 0.30f;

    public DEActionId ActionId => DEActionId.SafeModeEyeBSODFlicker;
    public bool IsDebugIgnorable => true;

    public IEnumerator Execute()
    {
      var sceneName = DESceneUtils.GetSceneName(DEScene.SafeModeEyePSOD);

      // If the scene is not already loaded, load it additively
      if (!DESceneUtils.IsSceneLoaded(sceneName)) {
        yield return DESceneUtils.LoadSceneAdditively(DEScene.SafeModeEyePSOD).ToCoroutine();
      }

      // Wait a frame for the scene to settle
      yield return null;

      var scene = SceneManager.GetSceneByName(sceneName);
      var sceneCamera = FindSceneCamera(scene);

      if (!sceneCamera) {
        Debug.LogError($"[SafeModeEyeBSODFlickerAction] No Camera found in scene '{sceneName}'.");
        yield break;
      }

      var cameraComponent = (Behaviour)sceneCamera;

      // The camera starts off so the first flicker begins dark.
      cameraComponent.enabled = false;

      var elapsed = 0f;
      // Slow Erratic Flicker Phase (0 to 8.2 seconds)
      while (elapsed < FastPhaseStartTime) {
        // Calculate how much time is left in the slow phase
        var timeRemainingInPhase = FastPhaseStartTime - elapsed;

        // Determine the duration of this specific flicker cycle
        var cycleTime = Mathf.Min(Random.Range(SlowFlickerCycleMin, SlowFlickerCycleMax), timeRemainingInPhase);

        // Determine the ON time, ensuring it doesn't exceed cycle time
        var maxValidOnTime = Mathf.Min(SlowFlickerOnTimeMax, cycleTime * 0.5f);
        // On time is capped at half the cycle: a 0.4 s cycle allows 0.05–0.2 s on, the rest off.
        var onTime = Random.Range(SlowFlickerOnTimeMin, maxValidOnTime);
        var offTime = cycleTime - onTime;

        cameraComponent.enabled = true;
        yield return new WaitForSeconds(onTime);

        cameraComponent.enabled = false;
        // Off waits of 10 ms or less are skipped.
        if (offTime > 0.01f) yield return new WaitForSeconds(offTime);

        // Counts planned cycle time, not measured wait time, so real duration can run longer than
        // 8.2 s.
        elapsed += cycleTime;
      }

      // Fast Rapid Flicker Phase (8.2 to 11.2 seconds)
      // Duration is hardcoded 3 seconds
      var fastPhaseElapsed = 0f;
      var fastPhaseDuration = TotalDuration - FastPhaseStartTime; // 3.0 seconds

      while (fastPhaseElapsed < fastPhaseDuration) {
        // Determine the duration of this fast cycle
        var cycleTime = Random.Range(FastFlickerCycleMin, FastFlickerCycleMax);

        // Ensure we don't overshoot the hard deadline of the phase
        var timeRemaining = fastPhaseDuration - fastPhaseElapsed;
        // Clipping the last cycle makes the summed cycle times reach exactly 3.0 s, which ends the
        // loop.
        cycleTime = Mathf.Min(cycleTime, timeRemaining);

        cameraComponent.enabled = true;
        yield return new WaitForSeconds(FastFlickerOnTime);

        cameraComponent.enabled = false;
        // A 0.45–0.6 s cycle with 0.30 s on leaves 0.15–0.30 s off.
        var offTime = cycleTime - FastFlickerOnTime;
        if (offTime > 0.01f) yield return new WaitForSeconds(offTime);

        fastPhaseElapsed += cycleTime;
      }

      // Guarantee OFF state before unloading
      cameraComponent.enabled = false;

      // Unload the scene
      yield return SceneManager.UnloadSceneAsync(sceneName);
    }

    private static Camera FindSceneCamera(Scene scene) {
      // Searches inactive children too and returns the first camera from the earliest root that
      // has one; roots without a camera give null and are skipped.
      return scene.GetRootGameObjects().Select(root => root.GetComponentInChildren<Camera>(true))
        .FirstOrDefault(cam => cam);
    }
  }
}
