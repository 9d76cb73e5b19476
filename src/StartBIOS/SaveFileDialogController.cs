/*
 * Offers three buttons: continue, start a new game, and cancel. InitDialog takes the title screen
 * and the new-game confirmation dialog, wires the three buttons and focuses continue. Each button
 * either reports to the title screen or hands off to the confirmation dialog, then hides this
 * dialog. Hiding triggers OnDisable, which clears all the listeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Audio;

namespace StartBIOS
{
    public class SaveFileDialogController : MenuSelectionController
    {
        [SerializeField] Button continueGameButton;
        [SerializeField] Button newGamebutton;
        [SerializeField] Button cancelButton;

        TitleScreenController titleScreenController;
        StartNewGameDialogController startNewGameDialog;

        /// <summary>
        /// Listeners are added without removing old ones, relying on OnDisable having cleared them;
        /// two calls while the dialog stays active would attach each handler twice.
        /// </summary>
        public void InitDialog(TitleScreenController titleScreen, StartNewGameDialogController newGameDialog) {

            AudioController.PlayOneShot(FMODEvents.Instance.biosNavigationDown, 0.1f);

            titleScreenController = titleScreen;
            startNewGameDialog = newGameDialog;

            continueGameButton.onClick.AddListener(DidClickContinue);
            newGamebutton.onClick.AddListener(DidClickNewGame);
            cancelButton.onClick.AddListener(DidClickCancel);

            IsInitialSelection = true;
            Utils.DesktopExplorerUtils.UISelection.DelayedChangeUISelectedObject(continueGameButton.gameObject, this);
            StartCoroutine(ResetInitialSelectionFlag());
        }


        void OnDisable () {
            continueGameButton.onClick.RemoveAllListeners();
            newGamebutton.onClick.RemoveAllListeners();
            cancelButton.onClick.RemoveAllListeners();
        }
        void Update() {
            PreserveUISelection();
        }

        private void DidClickContinue() {
            titleScreenController.ContinueGame();
            DismissDialog();
        }
        
        private void DidClickNewGame() {
            // The new-game dialog is activated before its InitDialog, because Unity cannot start a
            // coroutine on an inactive object.
            startNewGameDialog.gameObject.SetActive(true);
            startNewGameDialog.InitDialog(titleScreenController);
            DismissDialog();
        }

        private void DidClickCancel() {
            // Cancel tells the title screen that the dialog closed, then plays the submit sound
            // and hides.
            titleScreenController.DidDismissSaveFileDialog();
            AudioController.PlayOneShot(FMODEvents.Instance.biosSubmit, 0.1f);
            DismissDialog();
        }

        private void DismissDialog() {
            gameObject.SetActive(false);
        }
    }

}
