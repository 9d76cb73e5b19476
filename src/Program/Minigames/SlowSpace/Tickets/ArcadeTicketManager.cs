/*
 * Listens for slow-space events and, on UpdateTickets, grants the last round's tickets as image
 * files inside an inventory folder, creating that folder first if it does not exist. SyncTickets
 * starts one file-add per ticket, waits for all of them, plays the player's get-item animation and
 * then opens a mall conversation. The OK option of that conversation runs FinishTicketAnimation,
 * which finishes the animation, opens the ticket folder and ends the conversation. Awaits are tied
 * to this object's destroy token, and the async void entry points swallow the resulting
 * cancellation. The subscription runs from Awake to OnDestroy.
 */
using Cysharp.Threading.Tasks;
using Event;
using Event.MiniGames;
using Event.NextRooms;
using Files;
using Models.NextRooms;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Progress;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using static StringConstants.FileSysConstants;

namespace Program.Minigames.SlowSpace.Tickets
{
    public class ArcadeTicketManager : MonoBehaviour, IDESubscriber<DESlowSpaceEvent>
    {
        [SerializeField] private string ticketFolderId = "arcadeTickets";
        [SerializeField] private string ticketFolderFilePath = "inventory_progress/arcadeTickets.folder";
        [SerializeField] private string singleTicketFilePath = "inventory_progress/ticket.img";
        [SerializeField] private string ticketFolderCreatedDialogueId = "ArcadeTicketsFolderCreated_Dialogue";
        [SerializeField] private string ticketsGrantedDialogueId = "ArcadeTicketsGranted_Dialogue";
        [SerializeField] private NextRoomsCharacterAnimationController playerAnimationController;

        private readonly string okDialogueOption = "Generic_Ok_Option";
        /// <summary>
        /// Taken in Awake; cancels pending awaits once this component is destroyed.
        /// </summary>
        private CancellationToken destroyToken;

        private void Awake()
        {
            destroyToken = this.GetCancellationTokenOnDestroy();
            DESlowSpaceObserver.Instance.AddSubscriber(this);
        }

        private void OnDestroy()
        {
            DESlowSpaceObserver.Instance.DeleteSubscriber(this);
        }

        private async void FinishTicketAnimation()
        {
            try
            {
                // Order matters: the animation finishes, then the folder opens, and only then does
                // the conversation end.
                await playerAnimationController.FinishGetItemAnimation().AttachExternalCancellation(destroyToken);
                await new DEOpenFileAction { checkForDuplicate = true, filepathToOpen = $"inventory/{ticketFolderId}.folder", dependantSoftware = DESoftwareType.Mall }.Execute().ToUniTask(this).AttachExternalCancellation(destroyToken);
                DEMallEvent.Sender.SendEndConversationEvent();
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
        }

        private async UniTask SyncTickets(int accumulatedTickets)
        {
            var wasTicketFolderCreated = false;
            // Whether the folder had to be created picks both the dialogue and the animation; a
            // first grant uses the folder-created pair.
            if (!await FileIO.FileExists($"inventory/{ticketFolderId}.folder", DEUser.NotSet).AttachExternalCancellation(destroyToken))
            {
                await new DEFileAddAction { filepathToAdd = ticketFolderFilePath, directoryID = Maximus.InventoryFolderId, markAsRecentlyAdded = true }.Execute().ToUniTask(DECoroutineRunner.Instance).AttachExternalCancellation(destroyToken);
                wasTicketFolderCreated = true;
            }

            // An empty list for 0 tickets completes at once, so the dialogue still shows with "0";
            // a negative count throws ArgumentOutOfRangeException before any ticket is added.
            List<UniTask> ticketTasks = new(accumulatedTickets);
            for (int i = 0; i < accumulatedTickets; i++)
            {
                // Each ticket is its own add action using the same source path.
                DEFileAddAction fileAddAction = new() { filepathToAdd = singleTicketFilePath, directoryID = ticketFolderId };
                ticketTasks.Add(fileAddAction.Execute().ToUniTask(this).AttachExternalCancellation(destroyToken));
            }

            var dialogueId = wasTicketFolderCreated ? ticketFolderCreatedDialogueId : ticketsGrantedDialogueId;
            var ticketsDialogue = new DENextRoomsDialogue
            {
                dialogueId = dialogueId,
                dialogueLocKeys = new[] { dialogueId },
                options = new[] { this.okDialogueOption }
            };

            // This local shadows the field, so the field's id is reached through this.; the
            // conversation's option and this node's action binding share that id.
            var okDialogueOption = new DENextRoomsDialogue
            {
                dialogueId = this.okDialogueOption,
                dialogueLocKeys = new[] { this.okDialogueOption },
                actionBinding = this.okDialogueOption
            };

            // The bindings are keyed by the node object, so FinishTicketAnimation runs when that
            // OK node is chosen.
            var dialogueBindings = new Dictionary<DENextRoomsDialogue, Action>
            {
                { okDialogueOption, FinishTicketAnimation }
            };

            // Supplies the ticket count as the text replacement for the chosen dialogue.
            var replacements = new List<(string, IList<object>)>
            {
                (dialogueId, new object[] { accumulatedTickets.ToString() })
            };

            // The adds already started in the loop; this only waits for all of them before the
            // animation.
            await UniTask.WhenAll(ticketTasks);
            await playerAnimationController.PlayGetItemAnimation(wasTicketFolderCreated ? DENextRoomsPlayerAvailableItems.FolderCreated : DENextRoomsPlayerAvailableItems.SmallTickets).AttachExternalCancellation(destroyToken);
            DEMallEvent.Sender.SendConversationEvent(ticketsDialogue, dialogueBindings, replacements);
        }

        public async void ReceiveMessage(DESlowSpaceEvent slowSpaceEvent)
        {
            // Every other event type is ignored.
            if (slowSpaceEvent.SlowSpaceEventType != SlowSpaceEventType.UpdateTickets)
            {
                return;
            }

            try
            {
                await SyncTickets(slowSpaceEvent.LastRoundTickets);
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
        }
        
        /// <summary>
        /// Dev only
        /// </summary>
        public async void GiveOneTicket()
        {
            try
            {
                // Grants exactly one ticket through the same path a round result uses.
                await SyncTickets(1);
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
        }
    }
}
