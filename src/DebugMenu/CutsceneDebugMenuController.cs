/*
 * Drives a debug panel that lists every cutscene enum value in dropdowns and plays the chosen one
 * on a button press. Each time the panel is enabled, it rebuilds the general cutscene dropdown and
 * shows the NextRooms controls only when the Mall window is open. It also fills two labels with
 * the ids of the Pizarro dialogues that the save data reports as available. Listeners added in
 * OnEnable are removed in OnDisable, so repeated enable cycles do not stack handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cutscene;
using OS.UI;
using Progress;
using Program;
using Program.Mall;
using Program.NextRooms.Cutscene;
using Program.Pizarro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Windows;

namespace DebugMenu
{
    public class CutsceneDebugMenuController : MonoBehaviour
    {
        // Cutscenes
        [SerializeField] private DEDropdownController cutsceneDropdown;
        [SerializeField] private Button startCutsceneButton;
        
        // NextRooms Cutscenes
        [SerializeField] private GameObject nextRoomsCutsceneLabel;
        [SerializeField] private DEDropdownController nextRoomsCutsceneDropdown;
        [SerializeField] private Button nextRoomsCutsceneButton;
        
        // Pizzaro
        [SerializeField] private TMP_Text pizarroTalkToMeLabel;
        [SerializeField] private TMP_Text pizarroSysDialoguesLabel;
        
        // NextRooms Window Cutscene Dependency
        private NextRoomWindowController nextRoomWindowController; 
        
        private void OnEnable()
        {
            SetupCutsceneDropdown();
            
            startCutsceneButton.onClick.AddListener(OnStartCutsceneButtonPressed);
            
            DEWindowManager windowManager = DEWindowManager.Instance;
            
            // The Unity bool conversion makes this false when the window manager is missing or
            // destroyed, so the Mall check is skipped instead of dereferencing it.
            bool shouldShowMallDebugButtons = windowManager && windowManager.IsWindowOpen(DESoftwareType.Mall);
            nextRoomsCutsceneDropdown.gameObject.SetActive(shouldShowMallDebugButtons);
            nextRoomsCutsceneButton.gameObject.SetActive(shouldShowMallDebugButtons);
            nextRoomsCutsceneLabel.SetActive(shouldShowMallDebugButtons);
            
            if(shouldShowMallDebugButtons)
            {
                // The NextRooms cutscene controller is reached through the Mall window's
                // NextRoomWindowController, which is cached for the press handler. It is only
                // assigned on enables where the Mall window is open.
                var mallWindowController = windowManager.GetWindow(DESoftwareType.Mall);
                nextRoomWindowController = mallWindowController.GetComponent<NextRoomWindowController>();
                
                SetupNextRoomCutsceneDropdown();
                
                nextRoomsCutsceneButton.onClick.AddListener(OnStartNextRoomCutsceneButtonPressed);
            }
            
            var talkToMeList = SaveDataManager.Instance.GetAvailableTalkToMeDialogues()
                .Select((DEPizarroTalkToMeDialogue dialogue) => dialogue.dialogueId);
            
            var systemTipsList = SaveDataManager.Instance.GetAvailableSystemTipDialogues()
                .Select((DEPizarroSystemTipDialogue dialogue) => dialogue.dialogueId);

            // Ids are joined with a comma and a space, so ids A and B give "A, B", and an empty
            // list gives an empty label. The text shows the save data as it was at enable time
            // only.
            pizarroTalkToMeLabel.text = string.Join(", ", talkToMeList) ?? "";
            pizarroSysDialoguesLabel.text = string.Join(", ", systemTipsList) ?? "";
        }

        private void OnDisable()
        {
            startCutsceneButton.onClick.RemoveListener(OnStartCutsceneButtonPressed);
            // Removing a listener that was never added, as happens when the Mall controls were
            // hidden, leaves the event unchanged.
            nextRoomsCutsceneButton.onClick.RemoveListener(OnStartNextRoomCutsceneButtonPressed);
        }

        private void SetupCutsceneDropdown()
        {
            // Names come in the enum's declaration order and include None, which both press
            // handlers refuse. Index 0 is preselected.
            List<string> cutscenes = Enum.GetNames(typeof(DECutscene)).ToList();
            cutsceneDropdown.InitializeDropdown(cutscenes, 0);
        }
        
        private void SetupNextRoomCutsceneDropdown()
        {
            List<string> cutscenes = Enum.GetNames(typeof(DENextRoomCutscene)).ToList();
            nextRoomsCutsceneDropdown.InitializeDropdown(cutscenes, 0);
        }
        
        private void OnStartNextRoomCutsceneButtonPressed()
        {
            // The selected name is parsed back to the enum. If parsing fails, the variable holds
            // the enum's default value.
            Enum.TryParse(nextRoomsCutsceneDropdown.GetSelectedOption(), out DENextRoomCutscene cutsceneToPlay);
            if (cutsceneToPlay == DENextRoomCutscene.None)
            {
                Debug.LogWarning("CutsceneDebugMenuController - Failed to parse cutscene string or triggering None");
                return;
            }
            
            var cutsceneController = nextRoomWindowController.NextRoomsCutsceneController;
            cutsceneController.PlayCutscene(cutsceneToPlay, false);
        }

        private void OnStartCutsceneButtonPressed()
        {
            Enum.TryParse(cutsceneDropdown.GetSelectedOption(), out DECutscene cutsceneToPlay);
            if (cutsceneToPlay == DECutscene.None)
            {
                Debug.LogWarning("CutsceneDebugMenuController - Failed to parse cutscene string or triggering None");
                return;
            }
            
            CutsceneController.Instance.PlayCutscene(cutsceneToPlay);
        }
    }
}
