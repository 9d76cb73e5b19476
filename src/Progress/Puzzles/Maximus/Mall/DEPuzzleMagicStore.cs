/*
 * Runs the Maximus magic store puzzle. On initialization it checks the saved state of the zoltar
 * interactable; if that state is the picked value and no inventory file carries the fortune
 * ticket's required file id, it runs a serialized action container to create the ticket. Renaming
 * an image in the card deck directory plays a draw sound for an expected card name and a shuffle
 * sound for any other name. Completion clears the used items after the base steps.
 */
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using Program;
using Program.Pizarro;
using Progress.SaveData;
using UnityEngine;
using Utils;
using UnityEngine.Rendering; 
using Progress.Actions.NextRooms;
using SODefinitions.Puzzle;
using System.Linq;

namespace Progress.Puzzles.Maximus.Mall
{
    [CreateAssetMenu(fileName = "M-XMagicStore", menuName = "DEPuzzle/Max/M-XMagicStore", order = 1)]
    public class DEPuzzleMagicStore : DEPuzzle
    {
        [SerializeField] private List<string> usedItems;
        const string ZarrohInteractableID = "XMagicStore_zoltar";
        /// <summary>
        /// The renamed file's filename is matched against these names with an exact, case-sensitive
        /// List.Contains, so any other spelling, such as 6d, gets the shuffle sound.
        /// </summary>
        private readonly List<string> correctCardNames = new(){"6D", "JH", "3S"};
        const string FortuneTicketRequiredFileId = "m_px_fortuneTicket";

        [Header("Soft Lock Fixes for Magic Store")]
        [SerializeField] ActionContainer fortuneTicketCreationActionContainer;

        public override List<DEUser> User => new() { DEUser.Maximus };

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new()
        {
            new DEPizarroTalkToMeDialogue("MAX_TalkToMe_MagicStore", DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_MagicStore", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_General_6", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("Max_Tip_MagicStore", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("Max_Tip_General_6", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();

            // Any other saved state, including none, ends initialization here without reading the
            // inventory.
            if (NextRoomsPersistenceRepository.Instance.GetInteractableState(ZarrohInteractableID) != "XMagicStore_zoltar_picked")
                return;

            var filesInFortuneBackground = await FileIO.ReadDirectoryFromIDAsync("inventory");
            // The inventory is scanned for any file with the ticket's required file id. If one
            // exists, the actions are skipped, so a second ticket is not created.
            if (filesInFortuneBackground.fileList.Any(file => file.requiredFileId == FortuneTicketRequiredFileId))
                return;

            await fortuneTicketCreationActionContainer.RunActionsAsUniTask();
        }

        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            yield return base.CompletePuzzle(isDebug);
            DECleanupInventoryAction cleanupInventoryAction = new();
            cleanupInventoryAction.requireFileIds = usedItems;
            yield return cleanupInventoryAction.Execute();
        }

        public override void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            // Null file data and files outside the card deck directory are filtered out first,
            // which keeps the file field reads below from dereferencing a null.
            if (osEvent.FileData == null || osEvent.FileData.file.parentDirectoryID != StringConstants.FileSysConstants.Maximus.CardDeckDirectoryId)
            {
                return;
            }

            if (osEvent.OSEventType == DEOSEventType.FileRenamed && osEvent.FileData.file.type == DEFileType.img)
            {
                if(correctCardNames.Contains(osEvent.FileData.file.filename))
                {
                    Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.nr_cardDeckDraw);
                }
                else
                {
                    Audio.AudioController.PlayOneShot(Audio.FMODEvents.Instance.nr_cardDeckShuffle);
                }
            }
        }


    }
}
