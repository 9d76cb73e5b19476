/*
 * Runs a single text-input dialog: each Initialize method ends in Setup, which stores a validator,
 * an accept callback and a cancel callback, clears the field and finishes spawning the window.
 * Submit, from the confirm button or the field's submit event, checks the text: failing input goes
 * to ShowInvalidInput, while passing input sets wasAccepted, closes the window and then calls the
 * accept callback. Each close reaches OnWindowClosed, which calls the cancel callback only when
 * nothing was accepted and then raises OnDismiss with the single-instance key.
 */
using System;
using System.Collections.Generic;
using Audio;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using OS.Daemon;
using Program;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;

namespace Windows
{
    /// <summary>
    /// Controller of the InputDialog window: a text field that asks for a password, an answer, a username or a new file name.
    /// A wrong answer shakes the window, shows the error text and keeps the dialog open;
    /// closing it without a valid answer calls the cancel callback.
    /// </summary>
    public class InputDialogController : SoftwareController
    {
        /// <summary>
        /// Localization key for the password prompt, used when the folder gives no override key.
        /// </summary>
        private const string DefaultPasswordBodyLocKey = "OS_InputDialog_PasswordBody";

        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text description;
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private TMP_Text errorLabel;
        [SerializeField] private Image icon;
        [SerializeField] private Button confirmButton;
        [SerializeField] private Button cancelButton;

        // Notify subscribers about dismissal of windows
        public UnityEvent<string> OnDismiss = new UnityEvent<string>();

        /// <summary>
        /// Null until Setup runs, and Submit ignores everything while it is null.
        /// </summary>
        private Func<string, bool> isValidInput;
        private Action<string> onValidInput;
        private Action<string> onCancel;
        private bool isPasswordDialog;
        /// <summary>
        /// Set on an accepted submit; it blocks further submits and stops OnWindowClosed from
        /// calling the cancel callback.
        /// </summary>
        private bool wasAccepted;
        /// <summary>
        /// Sent to OnDismiss listeners; it stays null unless SetSingleInstanceKey is called.
        /// </summary>
        private string singleInstanceKey;

        private void Awake()
        {
            WindowController = GetComponent<WindowController>();
            WindowController.AddCloseWindowCallback(OnWindowClosed);
            if (confirmButton) confirmButton.onClick.AddListener(Submit);
            if (cancelButton) cancelButton.onClick.AddListener(Dismiss);
            // Enter in the field submits just like the confirm button.
            inputField.onSubmit.AddListener(_ => Submit());
            if (errorLabel) errorLabel.gameObject.SetActive(false);
        }

        public override void ConfigureDefaultState()
        {
            inputField.text = "";
            if (errorLabel) errorLabel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Asks for the password of a locked folder and opens the folder when it is right.
        /// </summary>
        public async UniTask InitializeAsPasswordDialog(DEFolder folder, SelectableFile selectableFile)
        {
            // A blank or whitespace-only override counts as none; the default key is looked up in
            // the OS strings, an override in the notification strings.
            var body = string.IsNullOrWhiteSpace(folder.overridePwdDialogTextLocKey)
                ? await LocalizationUtils.GetLocalizedOSString(DefaultPasswordBodyLocKey)
                : await LocalizationUtils.GetLocalizedNotificationString(folder.overridePwdDialogTextLocKey);

            var passwords = new List<string>();
            // A null password list leaves no accepted answers, so every attempt fails. Localized
            // passwords are fetched one by one, in list order.
            foreach (var password in folder.password ?? new List<string>())
            {
                passwords.Add(folder.isPasswordLocKey
                    ? await LocalizationUtils.GetLocalizedNotificationString(password)
                    : password);
            }

            InitializeAsPasswordDialog(body, passwords, _ => folder.OpenPasswordValidatedFile(selectableFile),
                isAlphanumeric: folder.passwordType == FolderPasswordType.Alphanumeric);
        }

        /// <summary>
        /// Asks for one of the accepted answers (exact match). A numeric dialog (isAlphanumeric false) only takes digits.
        /// </summary>
        public void InitializeAsPasswordDialog(string body, List<string> acceptedAnswers, Action<string> onAcceptedAction,
            Action<string> onCancel = null, string header = "", string errorText = "", bool isAlphanumeric = true,
            Sprite iconSprite = null)
        {
            isPasswordDialog = true;
            // Matching uses List.Contains, so case and spaces must match exactly; with accepted
            // answers {"1234"}, the input "1234 " is rejected.
            Setup(body, header, errorText, iconSprite, isAlphanumeric,
                input => acceptedAnswers != null && acceptedAnswers.Contains(input), onAcceptedAction, onCancel);
        }

        public void InitializeAsUsernameDialog(IDialogListener listener, string body)
        {
            // Any non-blank text passes, and the listener gets it trimmed, so "  abc " arrives as
            // "abc".
            Setup(body, "", "", null, true, input => !string.IsNullOrWhiteSpace(input),
                input => listener?.DidSubmitValidInput(input.Trim()), null);
        }

        public void InitializeAsRenameDialog(DEFileData fileData)
        {
            // A null body leaves the description text as it was; the file is renamed only when the
            // text differs, and it keeps its type as the extension.
            Setup(null, "", "", null, true, input => !string.IsNullOrWhiteSpace(input), input =>
            {
                if (input != fileData.file.filename)
                {
                    fileData.UpdateFilenameAndExtension(input, fileData.file.type.ToString());
                }
            }, null);
            // The current filename is filled in after Setup, because Setup clears the field.
            inputField.text = fileData.file.filename;
        }

        public void SetSingleInstanceKey(string key)
        {
            singleInstanceKey = key;
        }

        public void Submit()
        {
            if (isValidInput == null || wasAccepted) return;

            var input = inputField.text;
            if (!isValidInput(input))
            {
                ShowInvalidInput();
                return;
            }

            // Marked as accepted before the close so that OnWindowClosed skips the cancel
            // callback; the accept callback runs only after the close has begun.
            wasAccepted = true;
            AudioController.PlayOneShot(FMODEvents.Instance.dialogConfirm, 0.1f);
            WindowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            onValidInput?.Invoke(input);
        }

        public void Dismiss()
        {
            // Leaves wasAccepted false, so closing calls the cancel callback with whatever text is
            // in the field.
            AudioController.PlayOneShot(FMODEvents.Instance.dialogCancel, 0.1f);
            WindowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
        }

        private void Setup(string body, string header, string errorText, Sprite iconSprite, bool isAlphanumeric,
            Func<string, bool> validator, Action<string> onValid, Action<string> onCancelAction)
        {
            if (body != null) description.text = body;
            if (title)
            {
                title.text = header ?? "";
                title.gameObject.SetActive(!string.IsNullOrEmpty(header));
            }
            if (errorLabel)
            {
                if (!string.IsNullOrEmpty(errorText)) errorLabel.text = errorText;
                errorLabel.gameObject.SetActive(false);
            }
            if (icon && iconSprite) icon.sprite = iconSprite;

            // In a numeric dialog each typed non-digit becomes '\0', which TMP_InputField does not
            // insert.
            inputField.onValidateInput = isAlphanumeric ? null : (_, _, addedChar) => char.IsDigit(addedChar) ? addedChar : '\0';
            inputField.text = "";
            isValidInput = validator;
            onValidInput = onValid;
            onCancel = onCancelAction;

            WindowController.FinalizeFirstTimeSpawning();
            inputField.ActivateInputField();
        }

        private void ShowInvalidInput()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.wrongPasswordSubmitted, 0.1f);
            // Only password dialogs add to the incorrect-password metric.
            if (isPasswordDialog) DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric.IncorrectPassword);
            if (errorLabel) errorLabel.gameObject.SetActive(true);
            inputField.text = "";
            WindowController.ShakeWindow();
            inputField.ActivateInputField();
        }

        private void OnWindowClosed()
        {
            // The cancel callback gets the text still in the field, which is empty right after a
            // rejected attempt.
            if (!wasAccepted) onCancel?.Invoke(inputField.text);
            OnDismiss?.Invoke(singleInstanceKey);
        }
    }
}
