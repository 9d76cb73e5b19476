/*
 * Runs a confirmation dialog with continue and cancel buttons, calls the callbacks supplied by the
 * caller, and then hides itself. InitDialog stores the callbacks, wires both buttons, and gives
 * continue the first focus while the base-class flag suppresses the first selection sound.
 * OnDisable unhooks the listeners, so each showing must go through InitDialog again.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Audio;
using Utils;

namespace StartBIOS
{

    public class LanguageAlertDialogController : MenuSelectionController
    {
        [SerializeField] Button continueGameButton;
        [SerializeField] Button cancelButton;

        private Action continueCallback;
        private Action cancelCallback;
        /// <summary>
        /// Call this each time the dialog is shown, because disabling the object clears the button
        /// listeners.
        /// </summary>
        public void InitDialog(TitleScreenController titleScreen, Action continueCb, Action cancellCb) {

            AudioController.PlayOneShot(FMODEvents.Instance.biosNavigationDown, 0.1f);

            continueCallback = continueCb;
            cancelCallback = cancellCb;

            continueGameButton.onClick.AddListener(DidClickContinue);
            cancelButton.onClick.AddListener(DidClickCancel);

            IsInitialSelection = true;
            DesktopExplorerUtils.UISelection.DelayedChangeUISelectedObject(continueGameButton.gameObject, this);
            StartCoroutine(ResetInitialSelectionFlag());
        }


        void OnDisable () {
            continueGameButton.onClick.RemoveAllListeners();
            cancelButton.onClick.RemoveAllListeners();
        }
        /// <summary>
        /// Re-selects the last focused button when something, such as a mouse click, clears the
        /// EventSystem selection.
        /// </summary>
        void Update() {
            PreserveUISelection();
        }

        /// <summary>
        /// The callback runs before the dialog hides itself.
        /// </summary>
        private void DidClickContinue() {
            continueCallback();
            DismissDialog();
        }

        private void DidClickCancel() {
            cancelCallback();
            AudioController.PlayOneShot(FMODEvents.Instance.biosSubmit, 0.1f);
            DismissDialog();
        }

        private void DismissDialog() {
            gameObject.SetActive(false);
        }
    }

}
