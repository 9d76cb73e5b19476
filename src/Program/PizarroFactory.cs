/*
 * Shows the Pizarro assistant window whenever a Pizarro event arrives and chooses what it says.
 * Each event reuses or spawns the window, moves it so it and its bubble stay on the canvas, loads
 * the localized line, and sets up the controller in the way the event type asks for. For an ask
 * prompt it offers the first available talk-to-me dialogue and a system tip picked through a
 * shared index, and falls back to random per-user "exhausted" lines when none remain. The
 * controller's callbacks and the tip chain advance that index and mark dialogues as seen in
 * SaveDataManager, and a new-user progress event resets the index to zero.
 */
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Event.Progress;
using Models;
using Progress;
using Progress.Puzzles;
using Program.Pizarro;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;
using Windows;
using static Audio.FMODEvents;
 
namespace Program
{
    public class PizarroFactory : MonoBehaviour, IDESubscriber<DEPizarroEvent>, IDESubscriber<DEProgressEvent>
    {
        /// <summary>
        /// Lines used once a user has no available talk-to-me dialogue left. Admin's list is empty,
        /// so GetExhaustedDialogue falls back to Halibut's lines for Admin.
        /// </summary>
        private readonly Dictionary<DEUser, List<DEPizarroTalkToMeDialogue>> exhaustedTalkToMeDialogues = new()
        {
            {
                DEUser.Halibut, new List<DEPizarroTalkToMeDialogue>
                {
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.ExhaustedTalkToMe1, DEPizarroAnimation.Sassy),
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.ExhaustedTalkToMe2, DEPizarroAnimation.Sassy),
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.ExhaustedTalkToMe3, DEPizarroAnimation.Sassy),
                }
            },
            {
                DEUser.Maximus, new List<DEPizarroTalkToMeDialogue>
                {
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.ExhaustedTalkToMe4, DEPizarroAnimation.Sassy),
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.ExhaustedTalkToMe5, DEPizarroAnimation.Sassy),
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.ExhaustedTalkToMe6, DEPizarroAnimation.Sassy),
                }
            },
            {
                DEUser.Admin, new List<DEPizarroTalkToMeDialogue>()
            },
            {
                DEUser.GMaximus, new List<DEPizarroTalkToMeDialogue>
                {
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.Guppy_ExhaustedDialogue_1, DEPizarroAnimation.Sassy),
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.Guppy_ExhaustedDialogue_2, DEPizarroAnimation.Sassy),
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.Guppy_ExhaustedDialogue_3, DEPizarroAnimation.Sassy),
                }
            },
             {
                DEUser.GHalibut, new List<DEPizarroTalkToMeDialogue>
                {
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.Guppy_ExhaustedDialogue_1, DEPizarroAnimation.Sassy),
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.Guppy_ExhaustedDialogue_2, DEPizarroAnimation.Sassy),
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.Guppy_ExhaustedDialogue_3, DEPizarroAnimation.Sassy),
                }
            },

            {
                DEUser.GAdmin, new List<DEPizarroTalkToMeDialogue>
                {
                     new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.Guppy_ExhaustedDialogue_1, DEPizarroAnimation.Sassy),
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.Guppy_ExhaustedDialogue_2, DEPizarroAnimation.Sassy),
                    new DEPizarroTalkToMeDialogue(StringConstants.PizarroConstants.Guppy_ExhaustedDialogue_3, DEPizarroAnimation.Sassy),
                }
            }
        };

        /// <summary>
        /// Fallback system tips for when no available tip is left or the index has run past them.
        /// This map is read with the indexer, not TryGetValue, so any user that reaches a system
        /// tip lookup must have an entry here.
        /// </summary>
        private readonly Dictionary<DEUser, List<DEPizarroSystemTipDialogue>> exhaustedSystemTipsByUser = new()
        {
            {
                DEUser.Halibut, new List<DEPizarroSystemTipDialogue>
                {
                    new DEPizarroSystemTipDialogue(StringConstants.PizarroConstants.ExhaustedHalSystemTip1, DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                    new DEPizarroSystemTipDialogue(StringConstants.PizarroConstants.ExhaustedHalSystemTip2, DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                    new DEPizarroSystemTipDialogue(StringConstants.PizarroConstants.ExhaustedHalSystemTip3, DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                }
            },
            {
                DEUser.Maximus, new List<DEPizarroSystemTipDialogue>
                {
                    new DEPizarroSystemTipDialogue(StringConstants.PizarroConstants.ExhaustedMaxSystemTip1, DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                    new DEPizarroSystemTipDialogue(StringConstants.PizarroConstants.ExhaustedMaxSystemTip2, DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                    new DEPizarroSystemTipDialogue(StringConstants.PizarroConstants.ExhaustedMaxSystemTip3, DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                }
            },
             {
                DEUser.Admin, new List<DEPizarroSystemTipDialogue>
                {
                    new DEPizarroSystemTipDialogue(StringConstants.PizarroConstants.ExhaustedMaxSystemTip1, DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                    new DEPizarroSystemTipDialogue(StringConstants.PizarroConstants.ExhaustedMaxSystemTip2, DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                    new DEPizarroSystemTipDialogue(StringConstants.PizarroConstants.ExhaustedMaxSystemTip3, DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                }
            },

            {
                DEUser.GMaximus, new List<DEPizarroSystemTipDialogue>
                {
                    new DEPizarroSystemTipDialogue(StringConstants.PizarroConstants.Guppy_NoTip_Dialogue, DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                }
            },
            {
                DEUser.GHalibut, new List<DEPizarroSystemTipDialogue>
                {
                    new DEPizarroSystemTipDialogue(StringConstants.PizarroConstants.Guppy_NoTip_Dialogue, DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                }
            },

            {
                DEUser.GAdmin, new List<DEPizarroSystemTipDialogue>
                {
                    new DEPizarroSystemTipDialogue(StringConstants.PizarroConstants.Guppy_NoTip_Dialogue, DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None),
                }
            }
        };

        /// <summary>
        /// Created in Awake and shared by every random pick of an exhausted dialogue or tip.
        /// </summary>
        private System.Random random;
        /// <summary>
        /// Position in the current list of available system tips. OnSystemTipRequested and
        /// GiveAdditionalSystemTip advance it, and a NewUser progress event sets it back to 0.
        /// </summary>
        private int currentSystemTipIndex = 0;
        
        /// <summary>
        /// Extra space to the left of the window rect that EnsurePizarroVisible also keeps on the
        /// canvas, for the speech bubble.
        /// </summary>
        private const float BubbleLeftExtension = 304f;
        /// <summary>
        /// Extra space below the window rect that EnsurePizarroVisible keeps on the canvas, added
        /// to its own 48-unit bottom margin.
        /// </summary>
        private const float BubbleBottomExtension = 32f;

        /// <summary>
        /// Subscribes to both Pizarro and progress events for the lifetime of this component.
        /// </summary>
        private void Awake()
        {
            DEPizarroObserver.Instance.AddSubscriber(this, false);
            DEProgressObserver.Instance.AddSubscriber(this, false);
            random = new System.Random();
        }

        private void OnDestroy()
        {
            // Unsubscribes from both observers so they no longer call this component after it is
            // destroyed.
            DEPizarroObserver.Instance.DeleteSubscriber(this);
            DEProgressObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Declared async void, so the sender of the event does not wait for the window to be
        /// built. The steps run in order: get or spawn the window, clamp it, load the text,
        /// initialize by event type, then set up, focus and finalize the window.
        /// </summary>
        public async void ReceiveMessage(DEPizarroEvent pizarroEvent)
        {
            // The spawn sound plays for every event, including the SafeMode case that returns
            // early below.
            AudioController.PlayOneShot(FMODEvents.Instance.pizarroSpawn, 0.1f);
            WindowController pizarroWindow = DEWindowManager.Instance.GetUniqueInstanceWindow(DESoftwareType.Pizarro, "soft_Pizarro");
            // A new window is spawned only if no unique Pizarro window exists or the event asks
            // for a copy. Otherwise the existing window is reused.
            if (pizarroWindow == null || pizarroEvent.ShouldSpawnCopy)
            {
                pizarroWindow = await WindowSpawnerController.SpawnWindow(new WindowRecipe(
                    DESoftwareType.Pizarro,
                    "soft_Pizarro",
                    pizarroEvent.WindowSpawningType,
                    pizarroEvent.ScreenPositionOffset == default ? WindowPositionConstants.PizarroDefaultPos : pizarroEvent.ScreenPositionOffset,
                    default,
                    TaskbarTabType.User,
                    false,
                    DESoftwareType.Unknown,
                    null,
                    pizarroEvent.ShouldSpawnCopy));
            }
            else
            {
                // Pizarro window exists & we weren't explicitly told to spawn a copy
                RectTransform pizarroTransform = pizarroWindow.GetComponent<RectTransform>();
                // The reused window keeps its recipe, and only its spawning type and, below, its
                // offset are updated.
                WindowRecipe windowRecipe = pizarroWindow.GetWindowRecipe();
                windowRecipe.SpawningType = pizarroEvent.WindowSpawningType;
                // The window moves only if a position was given. Cutscenes are the exception: they
                // always apply their offset, even a zero one.
                if (pizarroEvent.ScreenPositionOffset != default || pizarroEvent.EventType == DEPizarroEventType.CutsceneMessage)
                {
                    windowRecipe.Offset = pizarroEvent.ScreenPositionOffset;
                    WindowSpawnerController.Instance.SetWindowPosition(pizarroTransform, windowRecipe);
                }
            }
            // Runs after any spawn or move, so the final position also keeps the bubble margins.
            EnsurePizarroVisible(pizarroWindow);
            PizarroController pizarroController = pizarroWindow.GetComponent<PizarroController>();
            // Registered on every event so the controller can report back which talk-to-me or
            // system tip id the player picked.
            pizarroController.SetPizarroDialogueActions(OnTalkToMeRequested, OnSystemTipRequested);
            // The dialogue id is loaded for every event type, though ask prompts may replace or
            // add to it below.
            DELocalizedPizarroDialogue localizedDialogue = await GetPizarroDialogueText(pizarroEvent.DialogueId);
            if (pizarroEvent.EventType == DEPizarroEventType.DebugMessage)
            {
                // Debug messages show the raw id text instead of its localized text.
                localizedDialogue.dialogueText = pizarroEvent.DialogueId;
            }
            switch (pizarroEvent.EventType)
            {
                case DEPizarroEventType.SimpleMessage:
                case DEPizarroEventType.DebugMessage:
                    // A system tip gets two localized replies. The first one chains into
                    // GiveAdditionalSystemTip for another tip.
                    if (pizarroEvent.IsSystemTip) 
                    {
                        localizedDialogue.firstOption = await DEPizarroDialogue.LoadPizarroDialogueLocalizedText("Generic_AskForAnotherSystemTip");
                        localizedDialogue.secondOption = await DEPizarroDialogue.LoadPizarroDialogueLocalizedText("Generic_ThankForTip");
                        pizarroController.InitializeSimplePizarroWithCustomFirstReply(localizedDialogue, pizarroEvent.PizarroAnimation, GiveAdditionalSystemTip);
                    }
                    else
                    {
                        pizarroController.InitializeSimplePizarro(localizedDialogue, pizarroEvent.PizarroAnimation, null);
                    }
                    break;
                case DEPizarroEventType.TriggerAvailablePizarroMessage:
                    // SafeMode stops here, after the window has been spawned and clamped but
                    // before it is initialized, titled or finalized.
                    if (SaveDataManager.Instance.GetCurrentUser() == DEUser.SafeMode)
                    {
                        return;
                    }
                    List<DEPizarroTalkToMeDialogue> talkToMeDialogues = SaveDataManager.Instance.GetAvailableTalkToMeDialogues();
                    DEUser user = SaveDataManager.Instance.GetCurrentUser();
                    // The first available talk-to-me dialogue is offered. If none remain, a random
                    // exhausted line for this user is used.
                    DEPizarroTalkToMeDialogue talkToMeDialogue = talkToMeDialogues.Any() ? talkToMeDialogues.First() : GetExhaustedDialogue(user);
                    List<DEPizarroSystemTipDialogue> systemTipDialogue = SaveDataManager.Instance.GetAvailableSystemTipDialogues();
                    var exhaustedSystemTips = exhaustedSystemTipsByUser[user];
                    // With no available tips, a random exhausted tip is used. Otherwise the tip at
                    // the index is used while the index is in range, and a random exhausted tip
                    // once it is not. Example: 3 tips and index 3 gives 3 <= 2, which is false, so
                    // an exhausted tip is picked.
                    DEPizarroSystemTipDialogue systemTip = !systemTipDialogue.Any() ? exhaustedSystemTips[random.Next(exhaustedSystemTips.Count)] : currentSystemTipIndex <= systemTipDialogue.Count - 1 ? systemTipDialogue[currentSystemTipIndex] : exhaustedSystemTips[random.Next(exhaustedSystemTips.Count)];
                    // While the R2AboutSecondStep puzzle is started, its custom two-reply question
                    // replaces the normal ask prompt.
                    if (SaveDataManager.Instance.GetStartedPuzzles().Contains(DEPuzzleId.R2AboutSecondStep))
                    {
                        DELocalizedPizarroDialogue about_step_2_dialogue = await GetPizarroDialogueText(StringConstants.PizarroConstants.R2AboutStep2Question);
                        string about_step_2_reply_1 = StringConstants.PizarroConstants.R2AboutStep2QuestionFollowup1;
                        string about_step_2_reply_2 = StringConstants.PizarroConstants.R2AboutStep2QuestionFollowup2;
                        pizarroController.InitializeCustomMessagePizarro(about_step_2_dialogue, StringConstants.PizarroConstants.R2AboutStep2QuestionReply1, StringConstants.PizarroConstants.R2AboutStep2QuestionReply2, about_step_2_reply_1, about_step_2_reply_2);
                    }
                    else
                    {
                        pizarroController.InitializeAskPizarro(localizedDialogue, talkToMeDialogue, systemTip);
                    }
                    
                    break;
                case DEPizarroEventType.CutsceneMessage:
                    // Cutscenes also pass the event's mode, skip setting and reply-button setting
                    // to the controller.
                    pizarroController.InitializeCutscenePizarro(localizedDialogue, pizarroEvent.PizarroAnimation, pizarroEvent.PizarroMode, pizarroEvent.IsUnskippable, pizarroEvent.DisableReplyButton);
                    break;
                case DEPizarroEventType.BlockingMessage:
                    pizarroController.InitializeBlockingPizarro(localizedDialogue, pizarroEvent.PizarroAnimation);
                    break;
            }
            // The title is localized before the window is set up and focused. Finalizing
            // first-time spawning comes last, after all content is in place.
            string softwareName = await LocalizationUtils.GetLocalizedSoftwareString("Pizarro_Title", null);
            pizarroWindow.SetupAndFocusWindow(softwareName, DESoftwareType.Pizarro, "soft_Pizarro", null);
            pizarroWindow.FinalizeFirstTimeSpawning();
        }

        /// <summary>
        /// Moves the window by the smallest offset that keeps its rect, widened by the bubble
        /// extensions, inside the WindowCanvas world rect. Unity returns the world corners in the
        /// order bottom-left, top-left, top-right, bottom-right.
        /// </summary>
        private void EnsurePizarroVisible(WindowController pizarroWindow)
        {
            if (pizarroWindow == null)
            {
                return;
            }
            
            Canvas windowCanvas = GameObject.Find("WindowCanvas").GetComponent<Canvas>();
            
            RectTransform pizarroBoundingBox = pizarroWindow.GetComponent<RectTransform>();
            RectTransform pizarroRoomBoundingBox = windowCanvas.GetComponent<RectTransform>();

            Vector3[] myCorners= new Vector3[4];
            pizarroBoundingBox.GetWorldCorners(myCorners);
            
            Vector3[] parentCorners = new Vector3[4];
            pizarroRoomBoundingBox.GetWorldCorners(parentCorners);
            
            Vector3 blCorner = parentCorners[0];
            Vector3 trCorner = parentCorners[2];
            
            Vector3 offset = Vector3.zero;

            // inflate left edge by the bubble extension
            float leftExtension = BubbleLeftExtension;
            // Example: a window left edge at x=200 minus 304 gives -104. Against a canvas left
            // edge at 0, the window shifts right by 104.
            float inflatedLeft = myCorners[0].x - leftExtension;
            if (inflatedLeft < blCorner.x)
            {
                offset.x = blCorner.x - inflatedLeft;
            }
            
            // inflate right edge: tail is on left so no left extension needed
            if (myCorners[2].x > trCorner.x)
            {
                offset.x = trCorner.x - myCorners[2].x;
            }
            
            // inflate bottom edge
            float bottomExtension = BubbleBottomExtension;
            float inflatedBottom = myCorners[0].y - bottomExtension;
            // The bottom margin is the bubble extension plus another 48 above the canvas bottom.
            if (inflatedBottom < blCorner.y + 48f)
            {
                offset.y = blCorner.y + 48f - inflatedBottom;
            }
            
            // inflate top edge: no extension needed
            if (myCorners[1].y > trCorner.y)
            {
                offset.y = trCorner.y - myCorners[1].y;
            }
            
            if (offset != Vector3.zero)
            {
                // The window moves in world space only when some edge overflowed.
                pizarroBoundingBox.position += offset;
            }
        }

        /// <summary>
        /// Picks a random exhausted talk-to-me line for the user. A missing or empty entry, such as
        /// Admin's, logs an error and uses Halibut's list.
        /// </summary>
        private DEPizarroTalkToMeDialogue GetExhaustedDialogue(DEUser user)
        {
            if (!exhaustedTalkToMeDialogues.TryGetValue(user, out var exhaustedDialogues) || exhaustedDialogues.Count == 0)
            {
                Debug.LogError("Found no valid user for exhausted dialogues, falling back to halibut but please fix");
                exhaustedDialogues = exhaustedTalkToMeDialogues[DEUser.Halibut];
            }
            return exhaustedDialogues[random.Next(exhaustedDialogues.Count)];
        }

        /// <summary>
        /// Wraps a single localization key in a one-line dialogue so it can be resolved to its
        /// localized form.
        /// </summary>
        private async UniTask<DELocalizedPizarroDialogue> GetPizarroDialogueText(string dialogueId)
        {
            DEPizarroDialogue dialogue = new DEPizarroDialogue
            {
                dialogLocKeys = new[] { dialogueId }
            };
            return await dialogue.GetLocalizedPizarroDialogue();
        }

        private void ResetSystemTipIndex()
        {
            currentSystemTipIndex = 0;
        }
        
        /// <summary>
        /// Runs when the player asks for another tip. It plays the reply sound, picks a tip by the
        /// same rule as the ask prompt, advances the index and sends the tip as a new
        /// simple-message event.
        /// </summary>
        private void GiveAdditionalSystemTip()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.pizarroReplyButtonInteract, 0.1f);
            List<DEPizarroSystemTipDialogue> systemTipDialogue = SaveDataManager.Instance.GetAvailableSystemTipDialogues();
            DEPizarroSystemTipDialogue systemTip = null;
            DEUser user = SaveDataManager.Instance.GetCurrentUser();
            var exhaustedSystemTips = exhaustedSystemTipsByUser[user];
            if (systemTipDialogue.Any())
            {
                // Once the index is past the last available tip, one random exhausted tip is shown
                // before the index wraps.
                systemTip = currentSystemTipIndex <= systemTipDialogue.Count - 1 ? systemTipDialogue[currentSystemTipIndex] : exhaustedSystemTips[random.Next(exhaustedSystemTips.Count)];
            }
            else
            {
                systemTip = exhaustedSystemTips[random.Next(exhaustedSystemTips.Count)];
            }
            currentSystemTipIndex++;
            // Restart the index
            if (currentSystemTipIndex > systemTipDialogue.Count)
            {
                currentSystemTipIndex = 0;
            }
            DEPizarroEvent.Sender.SendSimpleMessageEvent(systemTip.dialogueId, systemTip.pizarroAnimation, true);
        }

        /// <summary>
        /// Records the picked tip as seen and moves the index on, so the next ask prompt offers the
        /// next tip.
        /// </summary>
        private void OnSystemTipRequested(string systemTipDialogueId)
        {
            SaveDataManager.Instance.AddSeenSystemTipDialogues(systemTipDialogueId);
            currentSystemTipIndex++;
        }

        /// <summary>
        /// The picked talk-to-me dialogue is marked seen and deleted from the available list, so
        /// the next ask prompt's First() gives a different one.
        /// </summary>
        private void OnTalkToMeRequested(string talkToMeDialogueId)
        {
            SaveDataManager.Instance.AddSeenTalkToMeDialogues(talkToMeDialogueId);
            SaveDataManager.Instance.DeleteTalkToMeDialogue(talkToMeDialogueId);
        }

        /// <summary>
        /// Only NewUser changes anything here, since the tip index belongs to the user's tip list.
        /// Other progress events are ignored.
        /// </summary>
        public void ReceiveMessage(DEProgressEvent progressEvent)
        {
            switch(progressEvent.Type)
            {
                case DEProgressEventType.NewUser:
                    // Reset the index when the user changes
                    ResetSystemTipIndex();
                    break;
            }
        }
    }
}
