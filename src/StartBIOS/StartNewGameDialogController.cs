/*
 * Asks the player to confirm starting over. Start over calls the title screen's StartNewGame, and
 * Back reports dismissal through the same title screen method the save dialog's cancel uses;
 * either choice hides this dialog.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Audio;
using Utils;

namespace StartBIOS
{
    public class StartNewGameDialogController : MenuSelectionController
    {
        [SerializeField] Button startOverButton;
        [SerializeField] Button backButton;

        TitleScreenController titleScreenController;


        public void InitDialog(TitleScreenController titleScreen) {

            AudioController.PlayOneShot(FMODEvents.Instance.biosNavigationDown, 0.1f);

            titleScreenController = titleScreen;

            // Removing before adding keeps exactly one listener per button across repeated
            // InitDialog calls, since this class clears nothing on disable.
            startOverButton.onClick.RemoveListener(DidClickNewGame);
            backButton.onClick.RemoveListener(DidClickCancel);
            startOverButton.onClick.AddListener(DidClickNewGame);
            backButton.onClick.AddListener(DidClickCancel);

            IsInitialSelection = true;
            DesktopExplorerUtils.UISelection.DelayedChangeUISelectedObject(startOverButton.gameObject, this);
            StartCoroutine(ResetInitialSelectionFlag());
        }


        private void DidClickCancel() {
            // Backing out uses DidDismissSaveFileDialog, the same call the save dialog's cancel
            // makes.
            titleScreenController.DidDismissSaveFileDialog();
            AudioController.PlayOneShot(FMODEvents.Instance.biosSubmit, 0.1f);
            DismissDialog();
        }

        private void DidClickNewGame() {
            titleScreenController.StartNewGame();
            DismissDialog();
        }

        private void DismissDialog() {
            gameObject.SetActive(false);
        }
    }

}
