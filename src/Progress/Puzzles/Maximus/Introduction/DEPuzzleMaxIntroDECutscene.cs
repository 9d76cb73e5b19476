/*
 * Completes Max's Desktop Explorer install puzzle when the MaxDEInstalled cutscene finishes,
 * saving that the cutscene was seen. At initialization, if that cutscene has not been seen but the
 * software is recorded as installed, the install record is removed, so the software counts as
 * installed only on saves where the seen flag is set.
 */
using Cutscene;
using Event;
using Program;
using Progress.SaveData;
using SODefinitions.Puzzle;
using Steam;
using System.Linq;
using UnityEngine;

namespace Progress.Puzzles.Maximus.Introduction
{
    [CreateAssetMenu(fileName = "M-XMaxIntroCutscene", menuName = "DEPuzzle/Max/M-XMaxIntroCutscene", order = 1)]
    public class DEPuzzleMaxIntroDECutscene : DEPuzzle, IDESubscriber<DECutsceneEvent>
    {
        [SerializeField]
        float screenSaverWaitTime = 30.0f;
        readonly string desktopExplorerFilePath = "CARRY_THAT_WEIGHT/DE_Installer.exe";

        public override System.Collections.Generic.List<DEUser> User => new() { DEUser.Maximus };

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            
            DECutsceneObserver.Instance.AddSubscriber(this);

            if (!NextRoomsPersistenceRepository.Instance.GetHasSeenMaxDECutscene()
                && SaveDataManager.Instance.GetSoftwareInstalled().Contains(DESoftwareType.MaxDesktopExplorer))
            {
                SaveDataManager.Instance.RemoveSoftwareInstalled(DESoftwareType.MaxDesktopExplorer);
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            DECutsceneObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DECutsceneEvent cutsceneEvent)
        {
            // Only the CutsceneFinished event of MaxDEInstalled counts; the seen flag is saved
            // before self-completion, so a later initialization keeps the install record.
            if (cutsceneEvent.Cutscene != DECutscene.MaxDEInstalled 
                || cutsceneEvent.EventType != DECutsceneEventType.CutsceneFinished)
                return;

            NextRoomsPersistenceRepository.Instance.SetHasSeenMaxDECutscene(true);
            ProgressController.Instance.SelfCompletePuzzle(this);
        }
    }
}
