using System;
using Program.Tower.Navigation;
using TMPro;
using UnityEngine;
using Windows;

namespace Program.Terminal
{
    /// <summary>
    /// This represents the script that hijacks the terminal input, such as Not Enough Memory
    /// </summary>
    public class TerminalInputHijacker : MonoBehaviour
    {
        [SerializeField] private TMP_InputField inputField;

        // Represents the text that this component inserts into the input field
        // in place of the characters typed by the player
        private string hijackText;
        
        // Is the hijacking active?
        private bool isHijacking;
        
        // The room that is controlling the hijacking
        private DETowerRoomName hijackingRoom;
        
        // Whether the hijack phrase is complete
        private bool hijackComplete;
        
        // Current character index depending on hijacking
        private int currentCharIndex;

        public static TerminalInputHijacker GetForTowerWindow()
        {
            var towerWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Tower);
            // Unity's bool conversion also treats a destroyed window as absent.
            if (!towerWindow)
            {
                // this expected case should happen only when trashing the terminal window before inputting the phrase after retrieving the shell
                return null;
            }

            return towerWindow.GetComponent<TerminalInputHijacker>();
        }
        
        public static bool TryEnableTowerHijacking(string phrase, DETowerRoomName hijackRoom)
        {
            var hijacker = GetForTowerWindow();
            if (!hijacker)
            {
                Debug.LogWarning("TerminalInputHijacker - no open tower terminal to hijack.");
                return false;
            }
            
            hijacker.EnableHijacking(phrase, hijackRoom);
            return true;
        }

        public static bool IsF7Hijacked()
        {
            var hijacker = GetForTowerWindow();
            return hijacker && hijacker.IsHijackingF7();
        }

        public bool IsHijackingF7()
        {
            return isHijacking && hijackingRoom == DETowerRoomName.TowerF7WindowRoom;
        }
        
        public static void TryDisableTowerHijacking(DETowerRoomName hijackingRoom)
        {
            var hijacker = GetForTowerWindow();
            if (hijacker)
            {
                hijacker.DisableHijacking(hijackingRoom);
            }
        }
        
        public void EnableHijacking(string phrase, DETowerRoomName room)
        {
            hijackingRoom = room;
            isHijacking = true;
            hijackText = phrase;
            inputField.onValidateInput += HijackValidateInput;
        }

        public void DisableHijacking(DETowerRoomName room)
        {
            // Checked before the active flag so a room that did not start the hijack cannot cancel
            // another room's.
            if (hijackingRoom != room)
            {
                // this is common when, e.g., exiting the terminal with the Not Enough Memory prompt; hijacking stays enabled
                return;
            }

            if (!isHijacking)
            {
                // silently fail if requested to disable hijacking but hijacking not already enabled 
                return;
            }
            // Clearing the phrase also stops Update from syncing the index while disabled.
            hijackingRoom = DETowerRoomName.Outside;
            hijackText = null;
            inputField.onValidateInput -= HijackValidateInput;
            isHijacking = false;
        }

        private char HijackValidateInput(string text, int charIndex, char addedChar)
        {
            // Returning '\0' makes the input field drop the typed character, so nothing is added
            // after the phrase is complete.
            if (hijackComplete)
            {
                return '\0';
            }
            // Enter is checked before the length guards so submitting works at any point in the
            // phrase.
            if (addedChar == '\n' || addedChar == '\r')
            {
                return addedChar; // allow the player to press Enter and submit the text instead of the hijacked text
            }
            if (currentCharIndex >= hijackText.Length)
            {
                return '\0';
            }

            var assignedText = hijackText[currentCharIndex]; // replace with our own text 
            
            currentCharIndex++;
            
            // Set on the last character, so the next keystroke is rejected by the first check.
            if (currentCharIndex >= hijackText.Length)
            {
                hijackComplete = true;
            }
            return assignedText;
        }

        /// <summary>
        /// This function makes sure that userEditText stays up-to-date with the
        /// user-submitted text even when the player accidentally submits by pressing enter
        /// when the field is empty, which then triggers the hijacking behavior.
        /// </summary>
        private void Update()
        {
            if (!inputField.isFocused || hijackText == null)
            {
                return;
            }

            // Resynced every frame from the field's length, so deleting characters rewinds the
            // phrase and typing resumes from there; e.g. a 5-character phrase with 8 characters in
            // the field clamps to 5.
            currentCharIndex = Mathf.Clamp(inputField.text.Length, 0, hijackText.Length); // the current char index is actually the number of characters that the player has typed
            // Only a shorter text reopens the phrase; once the field holds the whole phrase, extra
            // keys stay blocked.
            if (currentCharIndex < hijackText.Length)
            {
                hijackComplete = false;
            }
        }
    }
}
