/*
 * Debug panel that reads and writes single save-data values across four persistence repositories.
 * Choosing a repository fills the key dropdown with the member names of that repository's key
 * enum. Choosing a key parses the name back into the enum, reads the stored value from the
 * repository singleton and copies it into the type dropdown, text field and toggle. Pressing the
 * set button parses the key again and hands off to a per-repository setter. That setter writes the
 * toggle state or the parsed text only for the keys it handles and reports the result on the
 * output label, which any edit to the controls clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OS.UI;
using Progress;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SaveData = Progress.SaveData;

namespace DebugMenu
{
    /// <summary>
    /// Lets you manually set specific save data keys for testing purposes
    /// </summary>
    public class SaveDataDebugMenuController : MonoBehaviour
    {
        /// <summary>
        /// Selects a repository by position; its option order is what OnPersistenceRepoChanged and
        /// GetRepositoryFromIndex switch on.
        /// </summary>
        [SerializeField] private DEDropdownController persistenceRepositoryDropdown;
        /// <summary>
        /// Holds the member names of the chosen repository's key enum, so its selected text can be
        /// parsed straight back with Enum.TryParse.
        /// </summary>
        [SerializeField] private DEDropdownController persistenceKeyDropdown;
        /// <summary>
        /// Its selected index is compared with the VALUE_TYPE constants, both when showing a read
        /// value and when deciding whether a write is allowed.
        /// </summary>
        [SerializeField] private DEDropdownController valueTypeDropdown;
        /// <summary>
        /// Carries the value for INT and STRING types; integer keys are parsed from this text with
        /// int.TryParse at set time.
        /// </summary>
        [SerializeField] private TMP_InputField valueToSetInputField;
        /// <summary>
        /// Supplies the value for every bool key, read directly from isOn when the set button is
        /// pressed.
        /// </summary>
        [SerializeField] private Toggle boolValueToggle;
        [SerializeField] private Button setSaveDataButton;
        /// <summary>
        /// The panel's single feedback line: cleared on any control change, then filled with a
        /// success, type-mismatch, nonexistent-key or misconfiguration message.
        /// </summary>
        [SerializeField] private TMP_Text saveDataSetOutputLabel;

        #region ValueTypeConsts

        /// <summary>
        /// These must equal the positions of "BOOL", "INT" and "STRING" in SetUpValueTypeDropdown;
        /// if that list is reordered without updating these, the type checks compare against the
        /// wrong option.
        /// </summary>
        private const int VALUE_TYPE_BOOL = 0;
        private const int VALUE_TYPE_INT = 1;
        private const int VALUE_TYPE_STRING = 2;

        #endregion

        private void OnEnable()
        {
            // Dropdown contents are built before any handlers are attached below.
            SetUpValueTypeDropdown();
            SetUpPersistenceRepoDropdown();

            // Repository changes rebuild the key list; key changes trigger the read-back of the
            // current stored value.
            persistenceRepositoryDropdown.SetOnValueChangedListener(OnPersistenceRepoChanged);
            persistenceKeyDropdown.SetOnValueChangedListener(OnPersistenceKeyChanged);

            // Type, input and toggle changes all route to the same method, whose only effect is
            // blanking the output label.
            valueTypeDropdown.SetOnValueChangedListener(ResetOutputOnDropdownValueChange);
            // The lambdas discard the event argument and pass placeholder values because
            // ResetOutputOnDropdownValueChange ignores both of its parameters.
            valueToSetInputField.onSelect.AddListener(set =>
            {
                ResetOutputOnDropdownValueChange(0, "0");
            });
            valueToSetInputField.onValueChanged.AddListener(set =>
            {
                ResetOutputOnDropdownValueChange(0, "0");
            });
            boolValueToggle.onValueChanged.AddListener(set =>
            {
                ResetOutputOnDropdownValueChange(0, "0");
            });
            // Values are written only on this button press; selecting a key only reads.
            setSaveDataButton.onClick.AddListener(OnSetValuePressed);
        }

        /// <summary>
        /// The input-field and toggle handlers are anonymous lambdas, so they can only be dropped
        /// with RemoveAllListeners. Without this, each disable and enable cycle would register
        /// another copy. The button handler is a method group and is removed on its own.
        /// </summary>
        private void OnDisable()
        {
            valueToSetInputField.onSelect.RemoveAllListeners();
            valueToSetInputField.onValueChanged.RemoveAllListeners();
            boolValueToggle.onValueChanged.RemoveAllListeners();
            setSaveDataButton.onClick.RemoveListener(OnSetValuePressed);
        }

        private void SetUpValueTypeDropdown()
        {
            List<string> valueTypes = new()
            {
                "BOOL",
                "INT",
                "STRING",
            };

            // Starts on index 0, so the panel shows BOOL until a key read selects another type.
            valueTypeDropdown.InitializeDropdown(valueTypes, 0);
        }

        private void SetUpPersistenceRepoDropdown()
        {
            // Positions here (Cave 0, NextRooms 1, Tower 2, Guppy 3) are the indices switched on
            // in OnPersistenceRepoChanged and GetRepositoryFromIndex; entry 1 is served by the
            // Mall key enum and the Mall repository value.
            List<string> persistenceRepos = new()
            {
                "Cave",
                "NextRooms",
                "Tower",
                "Guppy",
            };

            persistenceRepositoryDropdown.InitializeDropdown(persistenceRepos, 0);
        }

        /// <summary>
        /// Rebuilds the key dropdown from the key enum of the repository at the given index.
        /// Enum.GetNames returns the member names, so each option round-trips through Enum.TryParse
        /// later. An index outside 0 to 3 matches no case and leaves the key list as it was.
        /// </summary>
        private void OnPersistenceRepoChanged(int index, string stringValue)
        {
            saveDataSetOutputLabel.text = "";
            
            switch (index)
            {
                // Cave
                case 0:
                    List<string> cavePersistenceKeys =
                        Enum.GetNames(typeof(SaveData.DECavePersistenceKeys)).ToList();
                    SetUpPersistenceKeyDropdown(cavePersistenceKeys);
                    break;
                // Mall
                case 1:
                    List<string> mallPersistenceKeys =
                        Enum.GetNames(typeof(SaveData.DEMallPersistenceKeys)).ToList();
                    SetUpPersistenceKeyDropdown(mallPersistenceKeys);
                    break;
                // Tower
                case 2:
                    List<string> towerPersistenceKeys =
                        Enum.GetNames(typeof(SaveData.Tower.DETowerPersistenceKeys)).ToList();
                    SetUpPersistenceKeyDropdown(towerPersistenceKeys);
                    break;
                // Guppy
                case 3:
                    List<string> guppyPersistenceKeys =
                        Enum.GetNames(typeof(SaveData.Tower.DEGuppyPersistenceKeys)).ToList();
                    SetUpPersistenceKeyDropdown(guppyPersistenceKeys);
                    break;
            }
        }

        /// <summary>
        /// Reads the stored value for the newly selected key and copies it into the editing
        /// controls. The repository index is converted to its enum, the key text is parsed into
        /// that repository's key enum, and the matching getter is called. For example, with Guppy
        /// (3) and MemoryLaneCrashImageIndex selected, an int result of 2 sets the type dropdown to
        /// INT (1) and puts "2" in the input field.
        /// </summary>
        private void OnPersistenceKeyChanged(int index, string stringValue)
        {
            saveDataSetOutputLabel.text = "";
            // Both selections are read from the dropdowns rather than from the callback arguments,
            // so the lookup uses the dropdowns' current state.
            int repositoryIndex = persistenceRepositoryDropdown.GetSelectedIndex();
            string keyString = persistenceKeyDropdown.GetSelectedOption();
            
            // An empty key list yields no selection text; returning here skips the lookup
            // entirely.
            if (string.IsNullOrEmpty(keyString))
            {
                return;
            }
            
            var repo = GetRepositoryFromIndex(repositoryIndex);
            var currentValue = GetCurrentValueFromRepository(repo, repositoryIndex, keyString);
            
            // Null comes back when the key fails to parse or has no getter arm; the controls then
            // keep their previous contents.
            if (currentValue != null)
            {
                PopulateUIWithValue(currentValue);
            }
        }
        
        /// <summary>
        /// Both parameters are unused, so the method can serve as a dropdown callback and, with
        /// placeholder arguments, as the input-field and toggle handler.
        /// </summary>
        private void ResetOutputOnDropdownValueChange(int index, string stringValue)
        {
            saveDataSetOutputLabel.text = "";
        }

        private void SetUpPersistenceKeyDropdown(List<string> persistenceKeyStrings)
        {
            // Selects the first key, so after a repository change the key dropdown points at index
            // 0 of the new list.
            persistenceKeyDropdown.InitializeDropdown(persistenceKeyStrings, 0);
        }

        /// <summary>
        /// Translates the repository dropdown position into the enum used by the read and write
        /// dispatchers. Any index outside 0 to 3 throws ArgumentOutOfRangeException, which neither
        /// caller catches.
        /// </summary>
        private DEPersistenceRepository GetRepositoryFromIndex(int index)
        {
            return index switch
            {
                0 => DEPersistenceRepository.Cave,
                1 => DEPersistenceRepository.Mall,
                2 => DEPersistenceRepository.Tower,
                3 => DEPersistenceRepository.Guppy,
                _ => throw new ArgumentOutOfRangeException(),
            };
        }

        /// <summary>
        /// Parses keyString case-insensitively into the key enum that belongs to the repository and
        /// returns the boxed value from that repository's getter. If parsing fails, the switch
        /// breaks out and null is returned, which OnPersistenceKeyChanged treats as nothing to
        /// display.
        /// </summary>
        private object GetCurrentValueFromRepository(DEPersistenceRepository repository, int repositoryIndex, string keyString)
        {
            switch (repository)
            {
                case DEPersistenceRepository.Cave:
                    // ignoreCase is true, so the name matches regardless of case; names produced
                    // by Enum.GetNames already match exactly.
                    if (Enum.TryParse(keyString, true, out SaveData.DECavePersistenceKeys caveKey))
                        return GetCaveValue(caveKey);
                    break;
                case DEPersistenceRepository.Mall:
                    if (Enum.TryParse(keyString, true, out SaveData.DEMallPersistenceKeys mallKey))
                        return GetMallValue(mallKey);
                    break;
                case DEPersistenceRepository.Tower:
                    if (Enum.TryParse(keyString, true, out SaveData.Tower.DETowerPersistenceKeys towerKey))
                        return GetTowerValue(towerKey);
                    break;
                case DEPersistenceRepository.Guppy:
                    if (Enum.TryParse(keyString, true, out SaveData.Tower.DEGuppyPersistenceKeys guppyKey))
                        return GetGuppyValue(guppyKey);
                    break;
            }
            
            return null;
        }

        #region ValueRetrieval

        /// <summary>
        /// Maps each cave key to its getter on the CavePersistenceRepository singleton and returns
        /// the result boxed as object, so bools, ints and strings share one return path. Keys
        /// without an arm fall to the discard and return null.
        /// </summary>
        private object GetCaveValue(SaveData.DECavePersistenceKeys key)
        {
            return key switch
            {
                SaveData.DECavePersistenceKeys.HasReadDEReadMe =>
                    SaveData.CavePersistenceRepository.Instance.GetHasReadDEReadMe(),
                SaveData.DECavePersistenceKeys.HasSeenGuppyInitialCutscene =>
                    SaveData.CavePersistenceRepository.Instance.GetHasSeenGuppyInitialCutscene(),
                SaveData.DECavePersistenceKeys.HasUnlockedGuppysJournal =>
                    SaveData.CavePersistenceRepository.Instance.GetHasUnlockedGuppysJournal(),
                SaveData.DECavePersistenceKeys.HasFinishedCave =>
                    SaveData.CavePersistenceRepository.Instance.GetHasFinishedCave(),
                SaveData.DECavePersistenceKeys.HasSeenMaxSecurityQuestions =>
                    SaveData.CavePersistenceRepository.Instance.GetHasSeenMaxSecurityQuestions(),
                SaveData.DECavePersistenceKeys.HasWrittenGuppysSecondEntry =>
                    SaveData.CavePersistenceRepository.Instance.GetHasWrittenGuppySecondEntry(),
                SaveData.DECavePersistenceKeys.HasChosenTemplePath =>
                    SaveData.CavePersistenceRepository.Instance.GetHasChosenTemplePath(),
                SaveData.DECavePersistenceKeys.HasOpenedLastHalibutChronologEntry =>
                    SaveData.CavePersistenceRepository.Instance.GetHasOpenedLastHalibutChronologEntry(),
                SaveData.DECavePersistenceKeys.HasWrittenGuppysThirdEntry =>
                    SaveData.CavePersistenceRepository.Instance.GetHasWrittenGuppysThirdEntry(),
                SaveData.DECavePersistenceKeys.R2AboutHasRenamedCorpse =>
                    SaveData.CavePersistenceRepository.Instance.GetR2AboutHasRenamedCorpse(),
                SaveData.DECavePersistenceKeys.R2AboutHasFocusedPassword =>
                    SaveData.CavePersistenceRepository.Instance.GetR2AboutStep4HasOpenedPassword(),
                SaveData.DECavePersistenceKeys.R2AboutHasFlattenedFile =>
                     SaveData.CavePersistenceRepository.Instance.GetR2AboutHasFlattenedFile(),
                _ => null,
            };
        }

        /// <summary>
        /// Follows the same pattern for the keys listed under NextRooms, reading from the
        /// NextRoomsPersistenceRepository singleton. The runtime type of the returned object
        /// decides how PopulateUIWithValue displays it. A getter returning any type other than
        /// bool, int or string leaves the controls unchanged.
        /// </summary>
        private object GetMallValue(SaveData.DEMallPersistenceKeys key)
        {
            return key switch
            {
                SaveData.DEMallPersistenceKeys.HasSeenMimi =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasSeenMimi(),
                SaveData.DEMallPersistenceKeys.HasUnlockedMaxsJournal =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasUnlockedMaxsJournal(),
                SaveData.DEMallPersistenceKeys.MovieQuizIndex =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetMovieQuizIndex(),
                SaveData.DEMallPersistenceKeys.BrokenCircuits =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetCurrentBrokenCircuitsIndex(),
                SaveData.DEMallPersistenceKeys.MaxSecurityQuestionsAnsweredIndex =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetUserRecoveryQuestionIndex(),
                SaveData.DEMallPersistenceKeys.HasAllColorsInSketchy =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetSketchyHasAllColors(),
                SaveData.DEMallPersistenceKeys.IsLoggedIn =>
                    SaveData.NextRoomsPersistenceRepository.Instance.IsLoggedInIntoNextRooms(),
                SaveData.DEMallPersistenceKeys.HasSeenMaxInitialCutscene =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasSeenMaxInitialCutscene(),
                SaveData.DEMallPersistenceKeys.HasReadMaxFirstChronolog =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasReadFirstMaxChronologEntry(),
                SaveData.DEMallPersistenceKeys.HasWrittenGuppysFourthEntry =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasWrittenGuppysFourthEntry(),
                SaveData.DEMallPersistenceKeys.HasSeenMaxDECutscene =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasSeenMaxDECutscene(),
                SaveData.DEMallPersistenceKeys.HasSeenNextRoomsTutorialDialog =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasSeenNextRoomsTutorialDialog(),
                SaveData.DEMallPersistenceKeys.IsTimeMazeUnlocked =>
                    SaveData.NextRoomsPersistenceRepository.Instance.IsTimeMazeUnlocked(),
                SaveData.DEMallPersistenceKeys.HasUnlockedArtStoreDoor =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasUnlockedArtStoreDoor(),
                SaveData.DEMallPersistenceKeys.UnderConstructionDoorIndex =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetUnderConstructionCurrentDoorIndex(),
                SaveData.DEMallPersistenceKeys.UnlockedArtStoreDoorNotification =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasUnlockedArtStoreDoorNotification(),
                SaveData.DEMallPersistenceKeys.ArcadeTickets =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetCurrentArcadeTickets(),
                SaveData.DEMallPersistenceKeys.IsFirstTimePlayingWormHole =>
                    SaveData.NextRoomsPersistenceRepository.Instance.HasPlayedWormHole(),
                SaveData.DEMallPersistenceKeys.HasSeenLightsOffCutscene =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasSeenLightsOffCutscene(),
                SaveData.DEMallPersistenceKeys.HasSeenCorpseCutscene =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasSeenCorpseCutscene(),
                SaveData.DEMallPersistenceKeys.HasSeenElevatorCutscene =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasSeenElevatorCutscene(),
                SaveData.DEMallPersistenceKeys.FloorMenuDebugMode =>
                    SaveData.NextRoomsPersistenceRepository.Instance.UseFloorsDebugMenu(),
                SaveData.DEMallPersistenceKeys.HasSeenUnderConstructionDoorFakeWall =>
                     SaveData.NextRoomsPersistenceRepository.Instance.GetHasSeenUnderConstructionFakeWall(),
                SaveData.DEMallPersistenceKeys.OverrideLoadingScreen =>
                    SaveData.NextRoomsPersistenceRepository.Instance.OverrideLoadingScreen(),
                SaveData.DEMallPersistenceKeys.HasUnlockedPhotoLabDoor =>
                    SaveData.NextRoomsPersistenceRepository.Instance.GetHasUnlockedPhotoLabDoor(),
                SaveData.DEMallPersistenceKeys.UnderConstructionHasDoorGlitched =>
                     SaveData.NextRoomsPersistenceRepository.Instance.GetUnderConstructionHasDoorGlitched(),
                SaveData.DEMallPersistenceKeys.IsLockedOnScreenSaverMaze =>
                     SaveData.NextRoomsPersistenceRepository.Instance.IsPlayerLockedInScreenSaverMaze(),
                _ => null,
            };
        }

        /// <summary>
        /// Only one tower key has a getter; every other member of DETowerPersistenceKeys returns
        /// null, so selecting it leaves the editing controls as they were.
        /// </summary>
        private object GetTowerValue(SaveData.Tower.DETowerPersistenceKeys key)
        {
            return key switch
            {
                SaveData.Tower.DETowerPersistenceKeys.HasWrittenGuppysSeventhEntry =>
                    SaveData.Tower.TowerPersistenceRepository.Instance.GetHasWrittenGuppySeventhEntry(),
                _ => null,
            };
        }

        /// <summary>
        /// Reads Guppy keys from the GuppyPersistenceRepository singleton. Enum members without an
        /// arm here return null. IsStuckInSafeMode, for instance, can be written through
        /// SetGuppyValue but is not read back.
        /// </summary>
        private object GetGuppyValue(SaveData.Tower.DEGuppyPersistenceKeys key)
        {
            return key switch
            {
                SaveData.Tower.DEGuppyPersistenceKeys.GuppyChapterEnabled =>
                    SaveData.Tower.GuppyPersistenceRepository.Instance.GetGuppyChapterEnabled(),
                SaveData.Tower.DEGuppyPersistenceKeys.HasSeenFirstTimeCorruptedDesktop =>
                    SaveData.Tower.GuppyPersistenceRepository.Instance.GetHasSeenFirstTimeCorruptedDesktop(),
                SaveData.Tower.DEGuppyPersistenceKeys.HasUnlockedDesktopTraversal =>
                    SaveData.Tower.GuppyPersistenceRepository.Instance.GetHasUnlockedDesktopTraversal(),
                SaveData.Tower.DEGuppyPersistenceKeys.HasPutShipWheel =>
                    SaveData.Tower.GuppyPersistenceRepository.Instance.GetHasPutWheelOnShipWheel(),
                SaveData.Tower.DEGuppyPersistenceKeys.HasSeenPizarroShortcutIntro =>
                    SaveData.Tower.GuppyPersistenceRepository.Instance.GetHasSeenPizarroShortcutIntro(),
                SaveData.Tower.DEGuppyPersistenceKeys.HasTakenPawnFromTower =>
                    SaveData.Tower.GuppyPersistenceRepository.Instance.GetHasTakenPawnFromTower(),
                SaveData.Tower.DEGuppyPersistenceKeys.IsGuppyTrashCanFull =>
                    SaveData.Tower.GuppyPersistenceRepository.Instance.IsGuppyTrashCanFull(),
                SaveData.Tower.DEGuppyPersistenceKeys.HasSetPaintingOnFire =>
                    SaveData.Tower.GuppyPersistenceRepository.Instance.HasSetPaintingOnFire(),
                SaveData.Tower.DEGuppyPersistenceKeys.IsStuckOnMemoryLaneFolder =>
                    SaveData.Tower.GuppyPersistenceRepository.Instance.IsStuckOnMemoryLaneFolder(),
                SaveData.Tower.DEGuppyPersistenceKeys.MemoryLaneCrashImageIndex =>
                    SaveData.Tower.GuppyPersistenceRepository.Instance.GetMemoryLaneCrashImageIndex(),
                SaveData.Tower.DEGuppyPersistenceKeys.HasUnlockedAnkhPawn =>
                     SaveData.Tower.GuppyPersistenceRepository.Instance.GetHasUnlockedAnkhPawn(),
                SaveData.Tower.DEGuppyPersistenceKeys.HasSeenMaxRedactedCutscene =>
                    SaveData.Tower.GuppyPersistenceRepository.Instance.GetHasSeenMaxRedactedCutscene(),
                _ => null,
            };
        }
        
        #endregion

        /// <summary>
        /// Picks the type dropdown entry from the runtime type of the boxed value and shows the
        /// value in the matching control, while resetting the other control: the toggle to false,
        /// the input to empty text. Values of any other type change nothing. Assigning text or isOn
        /// can raise those controls' onValueChanged events, which only clear the output label
        /// again.
        /// </summary>
        private void PopulateUIWithValue(object value)
        {
            if (value is bool boolVal)
            {
                // Bools are edited through the toggle, so the text field is emptied.
                valueTypeDropdown.SetSelectedIndex(VALUE_TYPE_BOOL);
                boolValueToggle.isOn = boolVal;
                valueToSetInputField.text = "";
            }
            else if (value is int intVal)
            {
                valueTypeDropdown.SetSelectedIndex(VALUE_TYPE_INT);
                valueToSetInputField.text = intVal.ToString();
                boolValueToggle.isOn = false;
            }
            else if (value is string stringVal)
            {
                valueTypeDropdown.SetSelectedIndex(VALUE_TYPE_STRING);
                valueToSetInputField.text = stringVal;
                boolValueToggle.isOn = false;
            }
        }

        /// <summary>
        /// Resolves the selected repository and key, then hands off to that repository's setter. If
        /// the key text does not parse into the repository's enum, including an empty or null
        /// selection, the nonexistent-key message is shown and the method stops. The setters write
        /// their own success or mismatch messages.
        /// </summary>
        private void OnSetValuePressed()
        {
            int repositoryIndex = persistenceRepositoryDropdown.GetSelectedIndex();
            string keyString = persistenceKeyDropdown.GetSelectedOption();
            var repo = GetRepositoryFromIndex(repositoryIndex);

            switch (repo)
            {
                case DEPersistenceRepository.Cave:
                    // The key is parsed again here instead of reusing the read-back result, so a
                    // write uses whatever key text is selected at press time.
                    if (Enum.TryParse(keyString, true, out SaveData.DECavePersistenceKeys caveKey))
                    {
                        SetCaveValue(caveKey);
                    }
                    else
                    {
                        saveDataSetOutputLabel.text = "Attempting to set nonexistent key in selected repo";
                        return;
                    }

                    break;
                case DEPersistenceRepository.Mall:
                    if (Enum.TryParse(keyString, true, out SaveData.DEMallPersistenceKeys mallKey))
                    {
                        SetMallValue(mallKey);
                    }
                    else
                    {
                        saveDataSetOutputLabel.text = "Attempting to set nonexistent key in selected repo";
                        return;
                    }

                    break;
                case DEPersistenceRepository.Tower:
                    if (Enum.TryParse(keyString, true, out SaveData.Tower.DETowerPersistenceKeys towerKey))
                    {
                        SetTowerValue(towerKey);
                    }
                    else
                    {
                        saveDataSetOutputLabel.text = "Attempting to set nonexistent key in selected repo";
                        return;
                    }

                    break;
                case DEPersistenceRepository.Guppy:
                    if (Enum.TryParse(keyString, true, out SaveData.Tower.DEGuppyPersistenceKeys guppyKey))
                    {
                        SetGuppyValue(guppyKey);
                    }
                    else
                    {
                        saveDataSetOutputLabel.text = "Attempting to set nonexistent key in selected repo";
                        return;
                    }

                    break;
            }
        }

        #region ValueSetting

        /// <summary>
        /// Writes a cave key only if the value type dropdown matches what that key's setter takes;
        /// otherwise the type-mismatch message is shown. Keys with no case here reach default and
        /// show the misconfiguration message, so making another key writable means adding a case.
        /// </summary>
        private void SetCaveValue(SaveData.DECavePersistenceKeys key)
        {
            // Read once, then compared against the VALUE_TYPE constants inside each case.
            int selectedType = valueTypeDropdown.GetSelectedIndex();

            switch (key)
            {
                case SaveData.DECavePersistenceKeys.HasReadDEReadMe:
                    if (selectedType == VALUE_TYPE_BOOL)
                    {
                        SaveData.CavePersistenceRepository.Instance.SetHasReadDEReadMe(boolValueToggle.isOn);
                        DidSetValue();
                        // Both return and break end the method here, since nothing follows the
                        // switch.
                        return;
                    }
                    else
                    {
                        ShowTypeMismatchError();
                    }

                    break;
                case SaveData.DECavePersistenceKeys.HasSeenGuppyInitialCutscene:
                    if (selectedType == VALUE_TYPE_BOOL)
                    {
                        SaveData.CavePersistenceRepository.Instance.SetHasSeenGuppyInitialCutscene(boolValueToggle.isOn);
                        DidSetValue();
                        return;
                    }
                    else
                    {
                        ShowTypeMismatchError();
                    }

                    break;
                case SaveData.DECavePersistenceKeys.HasWrittenGuppysSecondEntry:
                    // Both conditions must hold. With INT selected and "3" typed, 3 is written.
                    // With "abc" typed, or with BOOL selected, the same mismatch message is shown
                    // for either reason.
                    if (selectedType == VALUE_TYPE_INT && int.TryParse(valueToSetInputField.text, out int num))
                    {
                        SaveData.CavePersistenceRepository.Instance.SetHasWrittenGuppySecondEntry(num);
                        DidSetValue();
                        return;
                    }
                    else
                    {
                        ShowTypeMismatchError();
                    }

                    break;
                default:
                    // Explain that this case isn't being handled
                    saveDataSetOutputLabel.text = "Misconfigured persistence key! Go to SaveDataDebugMenuController.cs";
                    break;
            }
        }

        /// <summary>
        /// Has no handled keys: every Mall key reaches default and shows the misconfiguration
        /// message, so no NextRooms value can be written from this panel until cases are added.
        /// </summary>
        private void SetMallValue(SaveData.DEMallPersistenceKeys key)
        {
            switch (key)
            {
                default:
                    // Explain that this case isn't being handled
                    saveDataSetOutputLabel.text = "Misconfigured persistence key! Go to SaveDataDebugMenuController.cs";
                    break;
            }
        }

        /// <summary>
        /// The one handled tower key writes the toggle state without checking the value type
        /// dropdown and then reports success; any other key shows the misconfiguration message.
        /// </summary>
        private void SetTowerValue(SaveData.Tower.DETowerPersistenceKeys key)
        {
            switch (key)
            {
                case SaveData.Tower.DETowerPersistenceKeys.HasWrittenGuppysSeventhEntry:
                    SaveData.Tower.TowerPersistenceRepository.Instance.SetHasWrittenGuppySeventhEntry(boolValueToggle.isOn);
                    DidSetValue();
                    break;
                default:
                    // Explain that this case isn't being handled
                    saveDataSetOutputLabel.text = "Misconfigured persistence key! Go to SaveDataDebugMenuController.cs";
                    break;
            }
        }

        /// <summary>
        /// Each handled Guppy key takes a bool from the toggle and requires BOOL in the type
        /// dropdown; any other type shows the mismatch message. Keys readable through GetGuppyValue
        /// but absent here, such as MemoryLaneCrashImageIndex, reach default.
        /// </summary>
        private void SetGuppyValue(SaveData.Tower.DEGuppyPersistenceKeys key)
        {
            int selectedType = valueTypeDropdown.GetSelectedIndex();

            switch (key)
            {
                case SaveData.Tower.DEGuppyPersistenceKeys.GuppyChapterEnabled:
                    if (selectedType == VALUE_TYPE_BOOL)
                    {
                        SaveData.Tower.GuppyPersistenceRepository.Instance.SetGuppyChapterEnabled(boolValueToggle.isOn);
                        DidSetValue();
                        return;
                    }
                    else
                    {
                        ShowTypeMismatchError();
                    }

                    break;
                case SaveData.Tower.DEGuppyPersistenceKeys.HasSeenFirstTimeCorruptedDesktop:
                    if (selectedType == VALUE_TYPE_BOOL)
                    {
                        SaveData.Tower.GuppyPersistenceRepository.Instance.SetHasSeenFirstTimeCorruptedDesktop(boolValueToggle.isOn);
                        DidSetValue();
                        return;
                    }
                    else
                    {
                        ShowTypeMismatchError();
                    }

                    break;
                case SaveData.Tower.DEGuppyPersistenceKeys.HasUnlockedDesktopTraversal:
                    if (selectedType == VALUE_TYPE_BOOL)
                    {
                        SaveData.Tower.GuppyPersistenceRepository.Instance.SetHasUnlockedDesktopTraversal(boolValueToggle.isOn);
                        DidSetValue();
                        return;
                    }
                    else
                    {
                        ShowTypeMismatchError();
                    }

                    break;
                case SaveData.Tower.DEGuppyPersistenceKeys.HasTakenPawnFromTower:
                    if (selectedType == VALUE_TYPE_BOOL)
                    {
                        SaveData.Tower.GuppyPersistenceRepository.Instance.SetHasTakenPawnFromTower(boolValueToggle.isOn);
                        DidSetValue();
                        return;
                    }
                    else
                    {
                        ShowTypeMismatchError();
                    }

                    break;
                case SaveData.Tower.DEGuppyPersistenceKeys.HasUnlockedAnkhPawn:
                     if (selectedType == VALUE_TYPE_BOOL)
                     {
                        SaveData.Tower.GuppyPersistenceRepository.Instance.SetHasUnlockedAnkhPawn(boolValueToggle.isOn);
                        DidSetValue();
                        return;
                     }
                     else
                     {
                        ShowTypeMismatchError();
                     }
                     break;
                case SaveData.Tower.DEGuppyPersistenceKeys.HasPutShipWheel:
                    if (selectedType == VALUE_TYPE_BOOL)
                    {
                        SaveData.Tower.GuppyPersistenceRepository.Instance.SetHasPutShipWheel(boolValueToggle.isOn);
                        DidSetValue();
                        return;
                    }
                    else
                    {
                        ShowTypeMismatchError();
                    }

                    break;
                // This key is written here but has no arm in GetGuppyValue, so selecting it shows
                // no current value before writing.
                case SaveData.Tower.DEGuppyPersistenceKeys.IsStuckInSafeMode:
                    if (selectedType == VALUE_TYPE_BOOL)
                    {
                        SaveData.Tower.GuppyPersistenceRepository.Instance.SetIsStuckInSafeMode(boolValueToggle.isOn);
                        DidSetValue();
                        return;
                    }
                    else
                    {
                        ShowTypeMismatchError();
                    }

                    break;
                case SaveData.Tower.DEGuppyPersistenceKeys.HasSeenMaxRedactedCutscene:
                    if (selectedType == VALUE_TYPE_BOOL)
                    {
                        SaveData.Tower.GuppyPersistenceRepository.Instance.SetHasSeenMaxRedactedCutscene(boolValueToggle.isOn);
                        DidSetValue();
                        return;
                    }
                    else
                    {
                        ShowTypeMismatchError();
                    }
                    
                break;
                default:
                    // Explain that this case isn't being handled
                    saveDataSetOutputLabel.text = "Misconfigured persistence key! Go to SaveDataDebugMenuController.cs";
                    break;
            }
        }

        /// <summary>
        /// Called only right after a repository setter returns, so the label confirms that the
        /// write call was made.
        /// </summary>
        private void DidSetValue()
        {
            saveDataSetOutputLabel.text = "Value Set!";
        }

        /// <summary>
        /// Used by every typed branch that rejects input, including the int parse failure in
        /// SetCaveValue, so the message covers both a wrong type choice and text that does not
        /// parse.
        /// </summary>
        private void ShowTypeMismatchError()
        {
            saveDataSetOutputLabel.text = "Value type mismatch! Check the value type dropdown.";
        }

        #endregion
    }
}
