using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using Program;
using Program.Pizarro;
using SODefinitions.Puzzle;
using UnityEngine;
using Utils;
using Progress.SaveData;

namespace Progress.Puzzles
{
    /// <summary>
    /// Checks the magic word the player writes between magicWord tags in the Following A Voice
    /// storyteller file. It then runs the matching action set and reloads the file.
    /// </summary>
    [CreateAssetMenu(fileName = "A2Spells", menuName = "DEPuzzle/Halibut/Temple/A2Spells")]
    public class DEPuzzleSpells : DEPuzzle
    {
        [SerializeField] private ActionContainer magicWordInannaActions;
        [SerializeField] private ActionContainer magicWordAlternatePasswordActionContainer;
        [SerializeField] private ActionContainer magicWordKassandraActionContainer;
        [SerializeField] private ActionContainer magicWordIncorrectActionContainer;
        [SerializeField] private ActionContainer magicWordDestroyedTagsActionContainer;
        [SerializeField] private string inannaMagicWordMatch;
        [SerializeField] private string kassandraMagicWordMatch;
        [SerializeField] private List<string> alternatePasswordWordMatches;
        
        private readonly string followingAVoiceReqFileId = "a2_followingAVoice";
        private readonly string leftWallFilepath = "puzzleA2/left_wall.img";
        private readonly string puzzleA2Filepath = "puzzleA1/puzzleA2.folder";
        private bool startedOverwritingStoryteller;

        public override List<DEUser> User => new() {DEUser.Halibut};
        public override string PuzzleCongratsMessage => "HAL_A2Spells_EndMessage";
        protected override bool HasPizarroPuzzleClearedMessage => true;

        public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues =>
            new() { new DEPizarroTalkToMeDialogue("HAL_TalkToMe_PuzzleA2", DEPizarroAnimation.None) };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_PuzzleA2", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_13", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };

        public override List<DEPizarroSystemTipDialogue> PizarroSystemTipCompletedDialogues => new()
        {
            new DEPizarroSystemTipDialogue("HAL_Tip_PuzzleA2", DEPizarroSystemTipPriority.Puzzle, DEPizarroAnimation.None),
            new DEPizarroSystemTipDialogue("HAL_Tip_General_13", DEPizarroSystemTipPriority.OS, DEPizarroAnimation.None)
        };


        public override void InitializePuzzle()
        {
            base.InitializePuzzle();

            // Clears the in-progress flag on each start so an earlier run cannot block validation.
            startedOverwritingStoryteller = false;
        }

        public override async void ReceiveMessage(DEOSEvent osEvent)
        {
            base.ReceiveMessage(osEvent);

            switch (osEvent.OSEventType)
            {
                case DEOSEventType.FileSystemReload:
                    // During the message exchange between the kids (leading into the final puzzle), the storyteller messages
                    // transform and get really long, which overflows the height of the window. Placing this here instead of 
                    // the farther down DEOSEventType is necessary b/c the reload happens before the window opens.
                    if (osEvent.FileOperationType == DEOSFileOperationType.FileUpdated &&
                        osEvent.FileData.file.requiredFileId == followingAVoiceReqFileId &&
                        !osEvent.TriggeredByAction)
                    {
                        ValidateStpOverwrite(osEvent.FileData);
                    }

                    break;

                case DEOSEventType.FileOpened:
                    // For a2, the player should immediately see Pizarro near the front wall. But there's no need to
                    // repeat it if the player puts in the correct password and revisits the cave.
                    if (osEvent.FileData.file.GetFilepath() == leftWallFilepath)
                    {
                        // The persisted flag makes the left-wall message show only once. Once it
                        // is recorded, revisiting the cave shows nothing.
                        if (!CavePersistenceRepository.Instance.HasSingleTriggerSfxPlayed("a2CorrectMagicWord"))
                        {
                            await UniTask.WaitForSeconds(.5f);
                            DEPizarroEvent.Sender.SendSimpleMessageEvent("HAL_A2Spells_leftWall",
                                DEPizarroAnimation.Suspicious);
                            CavePersistenceRepository.Instance.AddSingleTriggerSfxPlayed("a2CorrectMagicWord");
                        }
                    }
                    // If the Following A Voice decryption episode's file was deleted, recreate it when rotating the sarcophagus
                    else if (osEvent.FileData.file.GetFilepath() == puzzleA2Filepath)
                    {
                        // The file is rebuilt only when no file in puzzleA2 carries the required
                        // id. The reload that follows carries no file data.
                        var puzzleA2 = await FileIO.ReadDirectoryFromIDAsync("puzzleA2");
                        if (!puzzleA2.fileList.Exists(x => x.requiredFileId == followingAVoiceReqFileId))
                        {
                            await FileIO.RegenerateFileFromFileName(followingAVoiceReqFileId, "puzzleA2");
                            DEOSEvent.Sender.SendFileSystemReloadWithOperationType(DEOSFileOperationType.FileRegenerated, null, false);
                        }
                    }

                    break;
            }
        }

        private async void ValidateStpOverwrite(DEFileData fileData)
        {
            // While an overwrite coroutine runs, later updates are dropped so two action sets
            // never run at once.
            if (startedOverwritingStoryteller || fileData.file.requiredFileId != followingAVoiceReqFileId) return;

            var currentFollowingAVoiceFilepath = fileData.file.GetFilepath();
            var textFileStp = (DEStoryteller)(await FileIO.ReadFileFromFilePath(currentFollowingAVoiceFilepath)).data;
            var storytellerText = textFileStp.text;
            var newActions = new List<DEAction>();

            // Pattern to match text between <magicWord> and </magicWord>, match and group. 
            // Regex.Match(storytellerText, magicWordTagPatter, Regex.RegexOptions.IgnoreCase | Regex.RegexOptions.Singleline) finds the first magicWord tag in a string.
            // Regex.Matches(storytellerText, magicWordTagPatter, Regex.RegexOptions.IgnoreCase | Regex.RegexOptions.Singleline) finds all tags, but it's not necessary here.
            // As long as there is only one magicWord tag, either option will work, but using Match to avoid cases
            // where a user may have been able to break the script be entering multiple tags as their magic word.
            var magicWordTagPattern = @"<magicWord>(.*?)</magicWord>";
            // The lazy group with Singleline spans newlines and stops at the first closing tag.
            // For example, "<magicWord>a</magicWord><magicWord>b</magicWord>" yields "a".
            var magicWordTagMatch = System.Text.RegularExpressions.Regex.Match(storytellerText, magicWordTagPattern,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase |
                System.Text.RegularExpressions.RegexOptions.Singleline);

            var incorrectMagicWord = "";


            if (magicWordTagMatch.Success)
            {
                var magicWordFromStp = magicWordTagMatch.Groups[1].Value;
                // Example: " {Inanna} " becomes "Inanna". Comparisons ignore case.
                var normalizedMagicWord = (magicWordFromStp ?? "").Trim().StripSurroundingBraces();
                // The checks run in order: Inanna, Kassandra, alternate passwords, then incorrect.
                // A word that is in both a match field and the alternate list takes the earlier
                // branch.
                if (string.Equals(normalizedMagicWord, inannaMagicWordMatch, StringComparison.OrdinalIgnoreCase))
                {
                    AudioController.PlayOneShot(FMODEvents.Instance.a2CorrectMagicWord);
                    newActions.AddRange(magicWordInannaActions.actions);
                }
                else if (string.Equals(normalizedMagicWord, kassandraMagicWordMatch, StringComparison.OrdinalIgnoreCase))
                {
                    newActions.AddRange(magicWordKassandraActionContainer.actions);
                }
                else
                {
                    // Keeps the raw, untrimmed text for the replacement event. An empty tag leaves
                    // this "", so the plain reload path runs.
                    incorrectMagicWord = magicWordFromStp;
                    newActions.AddRange(alternatePasswordWordMatches.Any(w => string.Equals(normalizedMagicWord, w, StringComparison.OrdinalIgnoreCase))
                        ? magicWordAlternatePasswordActionContainer.actions
                        : magicWordIncorrectActionContainer.actions);
                }
            }
            else
            {
                // destroy tags actions
                newActions.AddRange(magicWordDestroyedTagsActionContainer.actions);
            }
            
            DECoroutineRunner.Run(RunStorytellerOverwriteAction(newActions, currentFollowingAVoiceFilepath, incorrectMagicWord));
        }

        /// <summary>
        /// Holds the in-progress flag for the whole run. Actions run one after another, each waited
        /// on before the next.
        /// </summary>
        private IEnumerator RunStorytellerOverwriteAction(List<DEAction> actions, string filepath,
            string incorrectMagicWord = "")
        {
            startedOverwritingStoryteller = true;

            foreach (var action in actions) yield return DECoroutineRunner.Run(action.Execute());

            // Only incorrect and alternate words carry a replacement, and only when the raw word
            // is not empty.
            if (incorrectMagicWord != "")
                DEWindowEvent.Sender.SendStorytellerReloadWithReplacementEvent(filepath, incorrectMagicWord);
            else
                DEWindowObserver.Instance.SendMessage(new DEWindowEvent(DEWindowEventType.WindowReload, filepath));

            startedOverwritingStoryteller = false;
        }
    }
}
