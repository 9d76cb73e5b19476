/*
 * Plays the serialized tower cutscene on the active tower cutscene controller. It then polls the
 * controller's state once per frame and keeps the coroutine alive until the state reads Stopped. A
 * completion message is logged at the end.
 */
using Cutscene;
using Program.Tower.Cutscene;
using Program.Tower.Navigation;
using UnityEngine;

namespace Progress.Actions.Tower.Cutscene
{
    /// <summary>
    /// This action will play the Cutscene and will await until completion or interruption
    /// </summary>
    public class DEStartTowerCutsceneAction : DEAction
    {
        [SerializeField] private DETowerCutscene towerCutscene;

        public DEActionId ActionId => DEActionId.StartTowerCutscene;
        public bool IsDebugIgnorable => true;

        public System.Collections.IEnumerator Execute()
        {
            var towerCutsceneController = TowerSceneNavigationController.Instance.GetActiveTowerCutsceneController();
            towerCutsceneController.PlayCutscene(towerCutscene);
            
            // State is read right after PlayCutscene, so if it already reports Stopped the loop is
            // skipped and the action ends in the same step.
            var cutsceneState = towerCutsceneController.GetCutsceneState();
            while (cutsceneState != DECutsceneState.Stopped)
            {
                yield return null;
                cutsceneState = towerCutsceneController.GetCutsceneState();
            }
            
            Debug.Log($"Cutscene: {towerCutscene} has finished");
        }
    }
}
