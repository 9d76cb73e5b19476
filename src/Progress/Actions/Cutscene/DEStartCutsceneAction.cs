/*
 * Plays the configured cutscene through the shared controller and polls its state on each yielded
 * frame until it reads stopped, so the action lasts as long as the cutscene.
 */
using System.Collections;
using Cutscene;
using UnityEngine;

namespace Progress.Actions.Cutscene
{
    public class DEStartCutsceneAction : DEAction
    {
        [SerializeField] public DECutscene CutsceneId;
        public DEActionId ActionId => DEActionId.StartCutscene;
        public bool IsDebugIgnorable => true;

        public IEnumerator Execute()
        {
            var cutsceneController = CutsceneController.Instance;
            cutsceneController.PlayCutscene(CutsceneId);
            var cutsceneState = cutsceneController.GetCutsceneState();
            
            Debug.Log($"TowerCutscene: Playing {CutsceneId}");
            
            // If the controller already reports stopped right after the play call, the action ends
            // without yielding.
            while (cutsceneState != DECutsceneState.Stopped)
            {
                yield return null;
                cutsceneState = cutsceneController.GetCutsceneState();
            }
        }
    }
}
