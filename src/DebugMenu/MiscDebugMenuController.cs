/*
 * Builds a debug panel whose controls read and write game state through the persistence
 * repositories and the control panel singleton. OnEnable loads each toggle and field from its
 * stored value and only then attaches a handler, so this setup does not echo writes back;
 * OnDisable removes every listener those setup steps added. Unlock buttons run async routines that
 * rewrite chronolog registries or run roomie unlock actions in a fixed order. Cutscene buttons
 * start coroutines on the shared coroutine runner, and each routine sets a persisted flag before
 * switching the screen saver and starting its transition.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using OS;
using OS.ScreenSaver;
using Progress;
using Progress.Actions.NextRooms;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Program;
using Program.Chronolog;
using Program.NextRooms.Roomies;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace DebugMenu
{
    public class MiscDebugMenuController : MonoBehaviour
    {
        [Header("Misc Section")]
        [SerializeField] private TMP_Text gameVersionLabel;
        /// <summary>
        /// Pizarro controls are bound in SetupCustomPizarroControls and mirror values held by
        /// ControlPanelController, not by a repository.
        /// </summary>
        [SerializeField] private TMP_InputField customPizarroInputField;
        [SerializeField] private Toggle overridePizarroToggle;
        [SerializeField] private Toggle disablePizarroReplyBubbleToggle;
        [SerializeField] private OS.UI.DEDropdownController pizarroAnimationDropdown;
        [SerializeField] private Toggle getStuckInMazeToggle;
        [SerializeField] private Toggle isLoggedInIntoNextRoomsToggle;
        [SerializeField] private Toggle debugFloorMenuInNextRoomsToggle;
        [SerializeField] private Toggle disableLoadingScreenInNextRoomsToggle;
        [SerializeField] private Toggle guppyNextRoomsToggle;
        [SerializeField] private Button postCrashSequenceButton;
        [SerializeField] private Button adminInterludeSequenceButton;
        [SerializeField] private Button safeModeSequenceButton;
        [SerializeField] private Button startPizarroAnimation;
        [SerializeField] private Button stopPizarroAnimation;
        [SerializeField] private Button unlockAllRoomiesButton;
        [SerializeField] private Button unlockAllChronologEntries;
        [SerializeField] private Button unlockGuppyVariant1Button;
        [SerializeField] private Button unlockGuppyVariant2Button;
        [SerializeField] private Button unlockGuppyVariant3Button;
        [SerializeField] private Button unlockAllRoomieConversationsButton;

        /// <summary>
        /// Each reference is assigned once its cutscene starts and is not cleared anywhere in this
        /// class, so only the first click of each cutscene button starts anything while this
        /// component exists.
        /// </summary>
        private Coroutine postCrashSequenceRef;
        private Coroutine adminInterludeSequenceRef;
        private Coroutine safeModeSequenceRef;

        /// <summary>
        /// Name of the localization table every chronolog content lookup in UnlockMainUserEntries
        /// reads from.
        /// </summary>
        private const string ChronologLocalizationTable = "chronolog_contents";

        /// <summary>
        /// Fallback localization keys, looked up by an entry's exact filepath string, used only
        /// when the entry has no contentLocKey of its own. A filepath that is not listed yields
        /// null, and that entry's content stays unfilled.
        /// </summary>
        private static readonly Dictionary<string, string> EntryLocKeys = new Dictionary<string, string>
        {
            // Halibut
            { "outside/01-24-1998.res", "HAL_1" },
            { "puzzleT1/01-30-1998.res", "HAL_2" },
            { "puzzle5/02-26-1998.res", "HAL_3" },
            { "puzzle2/04-04-1998.res", "HAL_4" },
            { "userHalibut/05-11-1998.res", "HAL_4-5" },
            { "puzzle9/08-16-1998.res", "HAL_6" },
            { "puzzleA2/08-25-1998.res", "HAL_7" },
            { "podiumChamber/10-29-1998.res", "HAL_8" },
            { "puzzleR2/11-22-1998.res", "HAL_9" },
            { "desktop/08-20-2012.res", "HAL_10" },

            // Maximus
            { "inventory/01-04-1996.res", "MAX_1" },
            { "desktop/02-16-1996.res", "MAX_2" },
            { "inventory/05-22-1996.res", "MAX_3" },
            { "inventory/09-10-1996.res", "MAX_4" },
            { "inventory/12-17-1996.res", "MAX_5" },
            { "outside/02-22-1997.res", "MAX_6" },
            { "desktop/03-14-1997.res", "MAX_7" },

            // Admin
            { "memories_progress/12-09-1995.res", "ADMIN_1" },
            { "shame_progress/03-18-1997.res", "ADMIN_2" },
            { "tower_chrono/03-21-1997.res", "ADMIN_3" },
            { "tower_chrono/08-29-1997.res", "ADMIN_34" },
            { "userAdmin/09-18-1997.res", "ADMIN_35" },
        };

        private void OnEnable()
        {
            // Pizarro controls are initialised first; like the toggles below, each value is
            // assigned before its listener is attached, so the initial assignment does not call
            // back into the setters.
            SetupCustomPizarroControls();
            
            // Setting isOn here, before AddListener, means the stored value is shown without
            // firing ToggleStuckInMaze; the same order is kept for every toggle below.
            getStuckInMazeToggle.isOn = NextRoomsPersistenceRepository.Instance.IsPlayerLockedInScreenSaverMaze();
            getStuckInMazeToggle.onValueChanged.AddListener(ToggleStuckInMaze);

            isLoggedInIntoNextRoomsToggle.isOn = NextRoomsPersistenceRepository.Instance.IsLoggedInIntoNextRooms();
            isLoggedInIntoNextRoomsToggle.onValueChanged.AddListener(ToggleLoggedInIntoNextRooms);
            
            debugFloorMenuInNextRoomsToggle.isOn = NextRoomsPersistenceRepository.Instance.UseFloorsDebugMenu();
            debugFloorMenuInNextRoomsToggle.onValueChanged.AddListener(ToggleNextRoomsDebugMode);
            
            disableLoadingScreenInNextRoomsToggle.isOn = NextRoomsPersistenceRepository.Instance.OverrideLoadingScreen();
            disableLoadingScreenInNextRoomsToggle.onValueChanged.AddListener(ToggleOverrideLoadingScreen);
            
            guppyNextRoomsToggle.isOn = NextRoomsPersistenceRepository.Instance.IsGuppyNextRoomsModeOn();
            guppyNextRoomsToggle.onValueChanged.AddListener(ToggleGuppyNextRoomsMode);
            
            postCrashSequenceButton.onClick.AddListener(RunStartPostCrashSequenceCutscene);
            
            adminInterludeSequenceButton.onClick.AddListener(RunAdminInterludeSequenceCutscene);
            
            safeModeSequenceButton.onClick.AddListener(RunSafeModeSequenceCutscene);
            
            startPizarroAnimation.onClick.AddListener(StartPizarroAnimation);
            stopPizarroAnimation.onClick.AddListener(StopPizarroAnimation);
            
            // The lambda discards the returned UniTask with Forget because a Unity button listener
            // cannot await.
            unlockAllRoomiesButton.onClick.AddListener(() => UnlockAllRoomies().Forget());
            
            unlockAllRoomieConversationsButton.onClick.AddListener(UnlockAllRoomieConversations);

            unlockAllChronologEntries.onClick.AddListener(UnlockAllOriginalUserChronologEntries);

            unlockGuppyVariant1Button.onClick.AddListener(UnlockGuppyVariant1);
            unlockGuppyVariant2Button.onClick.AddListener(UnlockGuppyVariant2);
            unlockGuppyVariant3Button.onClick.AddListener(UnlockGuppyVariant3);

            // The label ends in one of three suffixes, and demo takes precedence over showcase:
            // IsDemo and IsShowcase both true gives "-demo", only IsShowcase gives "-shw", neither
            // gives "-std". With version 1.2 and only IsShowcase set, the label reads "v1.2-shw".
            var version = "v" + Application.version;
            version += BuildType.IsDemo ? "-demo" : (BuildType.IsShowcase ? "-shw" : "-std");
            gameVersionLabel.text = version;
        }

        /// <summary>
        /// Conversations are unlocked only after all four roomie unlock actions have finished,
        /// since the method awaits UnlockAllRoomies before the first UnlockConversationForRoomie
        /// call.
        /// </summary>
        private async void UnlockAllRoomieConversations()
        {
            await UnlockAllRoomies();
            
            // Kamarena
            NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(DERoomie.Kamarena, "VhsStoreConversation");
            // Each roomie gets a fixed list of conversation names passed as plain strings, so a
            // name must match the one the repository expects exactly.
            NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(DERoomie.Kamarena, "VhsStoreEndConversation");
            
            // CJ
            NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(DERoomie.CJ, "CJPetStoreDialogue");
            NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(DERoomie.CJ, "CJPetStoreEndDialogue");
            NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(DERoomie.CJ, "CJThirdDialogue");
            
            // Femur
            NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(DERoomie.Femur, "FemurFirstConversation");
            NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(DERoomie.Femur, "FemurSecondConversation");
            NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(DERoomie.Femur, "FemurThirdConversation");
            
            // Hazel
            NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(DERoomie.Hazel, "HazelInitialDialogue_Konami");
            NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(DERoomie.Hazel, "HazelSecondDialogue");
            NextRoomsPersistenceRepository.Instance.UnlockConversationForRoomie(DERoomie.Hazel, "HazelThirdDialogue");
        }

        /// <summary>
        /// A single DEUnlockRoomieAction instance is reused: deRoomie is changed between runs and
        /// each Execute is awaited to completion before the next starts, giving the order CJ,
        /// Femur, Kamarena, Hazel.
        /// </summary>
        private async UniTask UnlockAllRoomies()
        {
            var unlockRoomieAction = new DEUnlockRoomieAction
            {
                deRoomie = DERoomie.CJ
            };
            
            // ToUniTask runs the action's Execute coroutine on DECoroutineRunner, so it keeps
            // going on that runner's object rather than depending on this menu staying active.
            await unlockRoomieAction.Execute().ToUniTask(DECoroutineRunner.Instance);

            unlockRoomieAction.deRoomie = DERoomie.Femur;
            await unlockRoomieAction.Execute().ToUniTask(DECoroutineRunner.Instance);
            
            unlockRoomieAction.deRoomie = DERoomie.Kamarena;
            await unlockRoomieAction.Execute().ToUniTask(DECoroutineRunner.Instance);
            
            unlockRoomieAction.deRoomie = DERoomie.Hazel;
            await unlockRoomieAction.Execute().ToUniTask(DECoroutineRunner.Instance);
        }

        private async void UnlockAllOriginalUserChronologEntries()
        {
            // Users are processed one after another, each with its own registry read and write;
            // Guppy is not in this list and is handled only by the variant buttons.
            ChronologUser[] mainOwners =
            {
                ChronologUser.Halibut,
                ChronologUser.Maximus,
                ChronologUser.Admin
            };

            foreach (var user in mainOwners)
            {
                await UnlockMainUserEntries(user);
            }
        }

        /// <summary>
        /// Reads the user's registry, clears the trigger conditions on every entry, fills in dates
        /// and missing localized content, then writes the whole registry back in one call. An empty
        /// or missing registry logs a warning and returns without writing.
        /// </summary>
        private async UniTask UnlockMainUserEntries(ChronologUser user)
        {
            var registry = await FileIO.ReadChronologEntriesForUserAsync(user);
            if (registry?.fileList == null || registry.fileList.Count == 0)
            {
                Debug.LogWarning($"[DebugMenu] No chronolog entries found for {user}.");
                return;
            }

            // Both stamps come from the same DateTime, so entries updated in one pass share a date
            // and an obtained time; the first holds only the month, day and year, the second also
            // the time of day.
            var now = SaveDataManager.Instance.GetCurrentDateTime();
            var dateStamp = now.ToString("MM-dd-yyyy");
            var obtainedDateStamp = now.ToString("MM-dd-yyyy HH:mm:ss");

            foreach (var entry in registry.fileList)
            {
                // Conditions are cleared before the skip checks below, so writing entries and fake
                // entries also lose their trigger conditions even though they get no further
                // changes in the steps that follow their skip.
                if (entry.triggerConditions is { Count: > 0 })
                {
                    entry.triggerConditions.Clear();
                }

                // Writing entries skip date stamping and content filling entirely.
                if (entry.isWritingEntry)
                {
                    continue;
                }

                // Existing dates are kept; only null or empty date fields receive the current
                // stamp.
                if (string.IsNullOrEmpty(entry.date))
                {
                    entry.date = dateStamp;
                }

                if (string.IsNullOrEmpty(entry.obtainedDate))
                {
                    entry.obtainedDate = obtainedDateStamp;
                }

                // Fake entries are recognised by a substring of the filepath. They have already
                // been dated above but are skipped before any content lookup.
                var isFakeEntry = entry.filepath != null && entry.filepath.Contains("fake_entry");
                if (isFakeEntry)
                {
                    continue;
                }

                // Content that is already set is never replaced. The entry's own contentLocKey
                // takes priority over the EntryLocKeys fallback.
                if (entry.content == null)
                {
                    var locKey = !string.IsNullOrEmpty(entry.contentLocKey)
                        ? entry.contentLocKey
                        : EntryLocKeys.GetValueOrDefault(entry.filepath);

                    if (!string.IsNullOrEmpty(locKey))
                    {
                        var localized = await LocalizationUtils.GetSoftwareLocalizedString(ChronologLocalizationTable, locKey);
                        // A null or whitespace-only localization result leaves both content and
                        // contentLocKey untouched. A usable result is stored as literal content,
                        // and the key is cleared so the entry no longer refers to the table.
                        if (!localized.IsNullOrWhitespace())
                        {
                            entry.content = localized;
                            entry.contentLocKey = null;
                        }
                    }
                }
            }

            // Written once after the loop, so a failure partway through the loop leaves the stored
            // registry unchanged.
            await FileIO.WriteChronologEntriesForUser(user, registry);
            Debug.Log($"[DebugMenu] Unlocked all entries for {user}.");
        }

        private async void UnlockGuppyVariant1()
        {
            await UnlockGuppyVariant(1);
        }

        private async void UnlockGuppyVariant2()
        {
            await UnlockGuppyVariant(2);
        }

        private async void UnlockGuppyVariant3()
        {
            await UnlockGuppyVariant(3);
        }

        /// <summary>
        /// Unlocks the seven shared Guppy answer entries plus the two entries for the chosen
        /// variant; entries for other variants are left as they are. Unlike UnlockMainUserEntries,
        /// an empty fileList is still written back, and content, writing entries and fake entries
        /// are not treated specially.
        /// </summary>
        private async UniTask UnlockGuppyVariant(int variant)
        {
            var registry = await FileIO.ReadChronologEntriesForUserAsync(ChronologUser.Guppy);
            if (registry?.fileList == null)
            {
                Debug.LogWarning("[DebugMenu] No guppy chronolog entries found.");
                return;
            }

            var baseEntryKeys = new[]
            {
                "guppy1_ans",
                "guppy3_ans",
                "guppy4_ans",
                "guppy6_ans",
                "guppy7_ans",
                "guppy8_ans",
                "guppyEnd_ans"
            };

            // For variant 2 this yields "guppy2_ans_2" and "guppy5_ans_2", giving nine allowed
            // keys in total.
            var variantEntryKeys = new[]
            {
                $"guppy2_ans_{variant}",
                $"guppy5_ans_{variant}"
            };

            var allowedKeys = baseEntryKeys.Concat(variantEntryKeys).ToArray();

            var now = SaveDataManager.Instance.GetCurrentDateTime();
            var dateStamp = now.ToString("MM-dd-yyyy");
            var obtainedDateStamp = now.ToString("MM-dd-yyyy HH:mm:ss");

            foreach (var entry in registry.fileList)
            {
                if (entry.filepath == null)
                {
                    continue;
                }

                // Matching is a case-sensitive substring test against the filepath, so an entry is
                // selected when any allowed key appears anywhere in its path, not only when the
                // whole path equals the key.
                if (!allowedKeys.Any(key => entry.filepath.Contains(key)))
                {
                    continue;
                }

                if (entry.triggerConditions is { Count: > 0 })
                {
                    entry.triggerConditions.Clear();
                }

                // As for the main users, existing date and obtainedDate values are preserved and
                // only empty ones are stamped.
                if (string.IsNullOrEmpty(entry.date))
                {
                    entry.date = dateStamp;
                }

                if (string.IsNullOrEmpty(entry.obtainedDate))
                {
                    entry.obtainedDate = obtainedDateStamp;
                }
            }

            await FileIO.WriteChronologEntriesForUser(ChronologUser.Guppy, registry);
            Debug.Log($"[DebugMenu] Unlocked guppy entries with variant {variant}.");
        }

        private void StartPizarroAnimation()
        {
            // The dropdown options are built from Enum.GetNames in SetupCustomPizarroControls, so
            // the selected text parses back to a DEPizarroAnimation member.
            Event.DEPizarroEvent.Sender.SendDebugTriggerAnimation(
                System.Enum.Parse<DEPizarroAnimation>(pizarroAnimationDropdown.GetSelectedOption())
                );
        }

        private void StopPizarroAnimation()
        {
            // Sending None is how a running debug animation is stopped.
            Event.DEPizarroEvent.Sender.SendDebugTriggerAnimation(DEPizarroAnimation.None);
        }

        private void RunStartPostCrashSequenceCutscene()
        {
            // The guard checks only whether a coroutine has been assigned, not whether it is still
            // running.
            if (postCrashSequenceRef is not null)
            {
                return;
            }
            
            // The coroutine is hosted on DECoroutineRunner, so disabling this menu does not stop a
            // cutscene already in progress.
            postCrashSequenceRef = DECoroutineRunner.Instance.StartCoroutine(StartPostCrashSequenceCutscene());
        }
        
        private void RunAdminInterludeSequenceCutscene()
        {
            if (adminInterludeSequenceRef is not null)
            {
                return;
            }
            
            adminInterludeSequenceRef = DECoroutineRunner.Instance.StartCoroutine(StartAdminInterludeCutscene());
        }
        
        private void RunSafeModeSequenceCutscene()
        {
            if (safeModeSequenceRef is not null)
            {
                return;
            }
            
            safeModeSequenceRef = DECoroutineRunner.Instance.StartCoroutine(StartSafeModeFullScreenCutscene());
        }

        private IEnumerator StartPostCrashSequenceCutscene()
        {
            // The persisted flag is set before the screen saver is awaited, so it is already
            // stored while the switch is still in progress.
            NextRoomsPersistenceRepository.Instance.SetHasFullScreenSequenceStarted(true);
                
            // The screen saver must finish being set before StartScreenSaverTransition is called,
            // which is why the UniTask is yielded as a coroutine first.
            yield return ControlPanelController.Instance.SetScreenSaver(DEScreenSaver.MaxFullScreenSequence, true).ToCoroutine();
            ControlPanelController.Instance.StartScreenSaverTransition();
        }
        
        private IEnumerator StartAdminInterludeCutscene()
        {
            // Same sequence as the post-crash cutscene, but the flag is kept by
            // TowerPersistenceRepository.
            TowerPersistenceRepository.Instance.SetHasAdminInterludeCutsceneStarted(true);
                
            yield return ControlPanelController.Instance.SetScreenSaver(DEScreenSaver.AdminInterludeFullScreenSequence, true).ToCoroutine();
            ControlPanelController.Instance.StartScreenSaverTransition();
        }
        
        private IEnumerator StartSafeModeFullScreenCutscene()
        {
            // Same sequence again, with the flag kept by GuppyPersistenceRepository.
            GuppyPersistenceRepository.Instance.SetHasMaxRedactedCutsceneStarted(true);
                
            yield return ControlPanelController.Instance.SetScreenSaver(DEScreenSaver.SafeModeFullScreenSequence, true).ToCoroutine();
            ControlPanelController.Instance.StartScreenSaverTransition();
        }
        
        private void ToggleGuppyNextRoomsMode(bool newValue)
        {
            NextRoomsPersistenceRepository.Instance.SetIsGuppyNextRoomsModeOn(newValue);
        }
        
        private void ToggleOverrideLoadingScreen(bool newValue)
        {
            NextRoomsPersistenceRepository.Instance.SetOverrideLoadingScreen(newValue);
        }
        
        private void ToggleNextRoomsDebugMode(bool newValue)
        {
            // The setting is saved before the event is sent, so listeners that handle the event
            // can read the new value.
            NextRoomsPersistenceRepository.Instance.SetUseFloorsDebugMenu(newValue);
            Event.NextRooms.DEMallEvent.Sender.SendUnlockedFloorNavigationEvent();
        }
        
        private void ToggleStuckInMaze(bool newValue)
        {
            NextRoomsPersistenceRepository.Instance.SetPlayerLockedInScreenSaverMaze(newValue);
        }
        
        private void ToggleSketchyHasAllColors(bool newValue)
        {
            NextRoomsPersistenceRepository.Instance.SetSketchyHasAllColors(newValue);
        }
        
        private void ToggleLoggedInIntoNextRooms(bool newValue)
        {
            NextRoomsPersistenceRepository.Instance.SetIsLoggedInIntoNextRooms(newValue);
            // Persisted first and then announced, in the same order as ToggleNextRoomsDebugMode.
            Event.NextRooms.DEMallEvent.Sender.SendHasLoggedInEvent();
        }

        private void OnDisable()
        {
            // Removes every listener from each control bound in OnEnable and
            // SetupCustomPizarroControls, so enabling the menu again does not register a second
            // copy of each handler.
            overridePizarroToggle.onValueChanged.RemoveAllListeners();
            disablePizarroReplyBubbleToggle.onValueChanged.RemoveAllListeners();
            customPizarroInputField.onValueChanged.RemoveAllListeners();
            getStuckInMazeToggle.onValueChanged.RemoveAllListeners();
            isLoggedInIntoNextRoomsToggle.onValueChanged.RemoveAllListeners();
            debugFloorMenuInNextRoomsToggle.onValueChanged.RemoveAllListeners();
            disableLoadingScreenInNextRoomsToggle.onValueChanged.RemoveAllListeners();
            guppyNextRoomsToggle.onValueChanged.RemoveAllListeners();
            postCrashSequenceButton.onClick.RemoveAllListeners();
            adminInterludeSequenceButton.onClick.RemoveAllListeners();
            safeModeSequenceButton.onClick.RemoveAllListeners();
            startPizarroAnimation.onClick.RemoveAllListeners();
            stopPizarroAnimation.onClick.RemoveAllListeners();
            unlockAllRoomiesButton.onClick.RemoveAllListeners();
            unlockAllRoomieConversationsButton.onClick.RemoveAllListeners();
            unlockAllChronologEntries.onClick.RemoveAllListeners();
            unlockGuppyVariant1Button.onClick.RemoveAllListeners();
            unlockGuppyVariant2Button.onClick.RemoveAllListeners();
            unlockGuppyVariant3Button.onClick.RemoveAllListeners();
        }

        private void SetupCustomPizarroControls()
        {
            // Setup custom dialogue text 
            string currentCustomDialogue = ControlPanelController.Instance.GetCustomPizarroDialogue();
            // The current dialogue is shown before the listener is attached, so filling in the
            // field does not write the same value straight back.
            customPizarroInputField.text = currentCustomDialogue;
            customPizarroInputField.onValueChanged.AddListener(OnCustomPizarroInputFieldValueChanged);

            // Setup custom Pizarro animation 
            List<string> animationOptions = System.Enum.GetNames(typeof(DEPizarroAnimation)).ToList(); 
            DEPizarroAnimation currentCustomPizarroAnimation = ControlPanelController.Instance.GetCustomPizarroAnimation();
            // The dropdown is keyed by enum names, so the stored animation's ToString is looked up
            // among those names to find which option to show as selected.
            int currCustomPizarroAnimationIndex = animationOptions.IndexOf(currentCustomPizarroAnimation.ToString());
            
            pizarroAnimationDropdown.InitializeDropdown(animationOptions, currCustomPizarroAnimationIndex);
            pizarroAnimationDropdown.SetOnValueChangedListener(OnPizarroAnimationChanged);
            
            // Override Pizarro with custom dialogue and animation.
            bool currentOverridePizarroDialogue = ControlPanelController.Instance.GetOverridePizarroDialogue();
            overridePizarroToggle.isOn = currentOverridePizarroDialogue;
            overridePizarroToggle.onValueChanged.AddListener(OnOverridePizarroDialogueChanged);

            // Disable Pizarro replies.
            bool currDisablePizarroReplies = ControlPanelController.Instance.GetDisablePizarroReplyBubble();
            disablePizarroReplyBubbleToggle.isOn = currDisablePizarroReplies;
            disablePizarroReplyBubbleToggle.onValueChanged.AddListener(OnDisablePizarroReplyChanged);
        }

        private void OnCustomPizarroInputFieldValueChanged(string customPizarroDialogue)
        {
            ControlPanelController.Instance.SetCustomPizarroDialogue(customPizarroDialogue); 
        }

        private void OnOverridePizarroDialogueChanged(bool toggleValue)
        {
            ControlPanelController.Instance.SetOverridePizarroDialogue(toggleValue); 
        }

        private void OnDisablePizarroReplyChanged(bool toggleValue)
        {
            ControlPanelController.Instance.SetDisablePizarroReply(toggleValue); 
        }
        
        /// <summary>
        /// The option text, not the index, is parsed into the enum; the index argument is not used.
        /// </summary>
        private void OnPizarroAnimationChanged(int index, string pizarroAnimation)
        {
            var enumPizarroAnimation = System.Enum.Parse<DEPizarroAnimation>(pizarroAnimation);
            ControlPanelController.Instance.SetCustomPizarroAnimation(enumPizarroAnimation);
        }
    }
}
