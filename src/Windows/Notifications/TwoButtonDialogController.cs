/*
 * Drives a confirm/decline dialog window. SetupTwoButtonDialog fills in the texts, icon and
 * callbacks, opens and focuses the window, and selects Confirm. Accept, Decline or Dismiss then
 * plays a sound where one is set, runs the matching callback, closes the window and raises
 * OnDismiss with the key given to SetSingleInstanceKey. Awake must run before setup, because it
 * creates OnDismiss and caches the window controller found on the same GameObject.
 */
using System;
using Audio;
using DG.Tweening;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Program;
using Cutscene;

namespace Windows.Notifications
{
    /// <summary>
    /// Reusable confirm/decline modal dialog.
    /// </summary>
    public class TwoButtonDialogController : MonoBehaviour
    {
        [SerializeField] private TMP_Text description;
        [SerializeField] private Image icon;
        [SerializeField] private DEButtonController dismissButton;
        [SerializeField] private DEButtonController confirmButton;
        [SerializeField] private TMP_Text declineButtonLabel;
        [SerializeField] private TMP_Text confirmButtonLabel;

        private Action acceptAction;
        private Action declineAction;
        private WindowController windowController;
        private string singleInstanceKey;

        public UnityEvent<string> OnDismiss { get; private set; }

        /// <summary>
        /// Cached reference to the Confirm button's Unity Button component — used by <see cref="SelectConfirmButton"/>.
        /// </summary>
        private Button confirmButtonComponent;

        private void Awake()
        {
            OnDismiss = new UnityEvent<string>();
            TryGetComponent(out windowController);
            confirmButton.TryGetComponent(out confirmButtonComponent);
        }

        private void OnEnable()
        {
            // Plays the warning sound each time the dialog is enabled, including when a pooled or
            // hidden dialog is shown again.
            AudioController.PlayOneShot(FMODEvents.Instance.alertWarning, 0.1f);
        }

        /// <summary>
        /// Highlights the Confirm button for keyboard/gamepad usage via the EventSystem.
        /// </summary>
        private void SelectConfirmButton()
        {
            if (confirmButtonComponent == null || EventSystem.current == null)
                return;

            var cutsceneController = CutsceneController.Instance;
            // While a cutscene is playing, the confirm button is left unselected.
            if (cutsceneController != null && cutsceneController.IsCutscenePlaying())
                return;

            EventSystem.current.SetSelectedGameObject(confirmButtonComponent.gameObject);
        }

        public void SetupTwoButtonDialog(string title, string description, string confirmText,
            string declineText, Sprite iconSprite, Action acceptDelegate, Action declineDelegate)
        {
            icon.sprite = iconSprite;
            windowController.UpdateAlertTitle(title);
            this.description.text = description;
            acceptAction = acceptDelegate;
            declineAction = declineDelegate;

            // A blank or whitespace-only text leaves the label's existing text in place.
            if (!confirmText.IsNullOrWhitespace())
                confirmButtonLabel.text = confirmText;

            if (!declineText.IsNullOrWhitespace())
                declineButtonLabel.text = declineText;

            windowController.SetupAndFocusWindow(
                windowController.windowTitle.text,
                DESoftwareType.TwoButtonDialog);
            windowController.FinalizeFirstTimeSpawning();

            // Runs last so that the button is selected only after the window has been set up and
            // focused.
            SelectConfirmButton();
        }

        public void SetSingleInstanceKey(string key)
        {
            // The key is passed unchanged to OnDismiss listeners; if it was never set, they
            // receive null.
            singleInstanceKey = key;
        }

        public void Dismiss()
        {
            windowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            OnDismiss?.Invoke(singleInstanceKey);
        }

        /// <summary>
        /// The decline callback runs before Dismiss closes the window and raises OnDismiss.
        /// </summary>
        public void Decline()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.dialogCancel, 0.1f);

            declineAction?.Invoke();
            Dismiss();
        }

        public void Accept()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.dialogConfirm, 0.1f);

            // Unlike Decline, this raises OnDismiss before the accept callback and closes the
            // window last. Dismiss is not called, so listeners still get exactly one notification.
            OnDismiss?.Invoke(singleInstanceKey);
            acceptAction?.Invoke();
            windowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
        }
    }
}
