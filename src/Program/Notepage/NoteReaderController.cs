/*
 * Runs a note-editing window built on a TextMeshPro input field that shows either notepage (npg)
 * text or storyteller (stp) source text. Content arrives through PopulateWithData,
 * PopulateWithText or window reload events. It is localized when it carries a loc key and is then
 * written into the field, and the loaded text is kept as the baseline for tracking unsaved
 * changes. Menu actions save in place, open file dialogs for save-as, or write storyteller source
 * back and refresh its storyteller window. Edit actions map selection positions from visible
 * characters to raw text, and zoom steps choose among five inspector font sizes. Keyboard focus is
 * kept on the field while the window is focused and input is interactive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using DEInput;
using Desktop;
using Event;
using Files;
using Models;
using OS.Daemon;
using Progress;
using Settings;
using Sirenix.Utilities;
using StringConstants;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Windows;
using TMPro;
using StringExtensions = Sirenix.Utilities.StringExtensions;

namespace Program.Notepage
{
    public class NoteReaderController : SoftwareController,
        IDESubscriber<DEWindowEvent>,
        ISaveableWindow
    {
        #region Notepage Inspector Variables

        /// <summary>
        /// Input field holding the editable text; its text component's font size and word wrapping
        /// are driven by the zoom state and the word-wrap setting.
        /// </summary>
        [Header("Note Reader components")]
        [SerializeField] private TMP_InputField textField;

        /// <summary>
        /// Font sizes for the five zoom states, chosen in SetFontSize; the state starts at Normal,
        /// so defaultZoomFontSize applies until a zoom action runs.
        /// </summary>
        [SerializeField] private int maxZoomOutFontSize;
        [SerializeField] private int mediumZoomOutFontSize;
        [SerializeField] private int defaultZoomFontSize;
        [SerializeField] private int mediumZoomInFontSize;
        [SerializeField] private int maxZoomInFontSize;
        private TextZoomState zoomState = TextZoomState.Normal;
        /// <summary>
        /// Loc keys from npg files resolve in the first table and loc keys from stp files in the
        /// second; LoadNotepageLocalizedText picks between them from its source argument.
        /// </summary>
        private const string NotepageLocalizationTable = "npg_contents";
        private const string StorytellerLocalizationTable = "stp_contents";

        #endregion

        #region Virtual Variables

        /// <summary>
        /// Current note content; save actions copy the field's text into it before writing, and
        /// ReceiveMessage replaces it with a notepage built from storyteller data.
        /// </summary>
        private DENotepage notepageData;
        /// <summary>
        /// Storyteller window that opened this editor as its source view; when set, saving the
        /// source refreshes that window and DidSaveFile then closes this one.
        /// </summary>
        private GameObject storySourceGameObject;
        private TMP_Text textInsideTextField;
        private BoolDESetting wordWrapSetting;

        // Unsaved changes
        private string initialText;
        /// <summary>
        /// True while the field text differs from initialText, the text last loaded or saved; it
        /// drives the trailing "*" in the title and the confirmation shown on close.
        /// </summary>
        private bool hasUnsavedChanges;
        /// <summary>
        /// Set by DidSetInFocus and cleared by DidRemoveFromFocus; PreserveUISelection only
        /// restores selection while this is true.
        /// </summary>
        private bool isFocused;

        #endregion

        #region notSave Files list

        /// <summary>
        /// Storyteller file paths for which Start disables the save-source and save-source-as menu
        /// actions; the same actions are disabled for every file when the current user is SafeMode.
        /// </summary>
        private HashSet<string> notSaveableFilePaths = new()
        {
            // First Cycle
            "petStore/brokenAquarium.stp",
            "caseFile/caseFile.stp",
            "janitorCloset/crime_scene.stp",
            "mallFirstFloor/bloodyCamera.stp",
            "photolab/investigatorFile.stp",
            "timeMaze/timeless_despair.stp",
            "underConstruction/facingEvidence.stp",

            // Second Cycle
            "vendingMachine/outOfOrder.stp",
            "vendingMachine/followingTrails.stp",
            "vhsStore/movieStand.stp",

            // Tower
            "tower_stp/towerOutside.stp",
            "tower_stp/towerF1_mainHall.stp",
            "tower_stp/towerF1_orb.stp",
            "tower_stp/towerF1_portrait.stp",
            "tower_stp/towerF7_window.stp",
            "tower_stp/towerGuppy.stp",
            "tower_stp/royalObjective.stp",
        };

        /// <summary>
        /// Applied to the input field in Awake, so typed input stops at 50,000 characters.
        /// </summary>
        private const int MaxNoteLength = 50_000;
        /// <summary>
        /// Matches any run from '&lt;' to the next '&gt;', so "&lt;b&gt;hi&lt;/b&gt;" becomes "hi";
        /// GetPlainText uses it to strip rich-text tags from copied and pasted text.
        /// </summary>
        private static readonly Regex RichTextTagPattern = new Regex(@"<[^>]*>", RegexOptions.Compiled);


        #endregion

        private void Awake()
        {
            // Fills the inherited WindowController from this GameObject when it has one; Start,
            // the menu actions and the save flow all call into it.
            TryGetComponent(out WindowController);

            textField.characterLimit = MaxNoteLength;
        }

        private async void Start()
        {
            // Registers for the window events handled in ReceiveMessage; OnDestroy removes the
            // subscription.
            DEWindowObserver.Instance.AddSubscriber(this);

            textInsideTextField = textField.GetComponentInChildren<TMP_Text>();
            // Wrapping starts off here and is only switched on further down, once the stored
            // per-user setting has been read.
            textInsideTextField.enableWordWrapping = false;

            // Every change to the text, including the assignments made by load, cut and paste,
            // goes through OnTextChanged to update the unsaved-changes state.
            textField.onValueChanged.AddListener(OnTextChanged);

            // Local Setting
            var setting = DESettingsProvider.GetSettingForCurrentUserFromKey<bool>(DESettingKey.NpgWordWrapEnabled);
            // The cast gives null if the stored setting is not a BoolDESetting, which leads to the
            // error branch below; ToggleWordWrap calls this field without a null check.
            wordWrapSetting = setting as BoolDESetting;

            // Send Data To Menus
            await WindowController.AreMenusReady;
            // Submenu toggles can only be set once the window's menus exist, which is why this
            // block comes after awaiting AreMenusReady.
            if (wordWrapSetting != null)
            {
                textField.textComponent.enableWordWrapping = wordWrapSetting.GetValue();
                WindowController.SetSubmenuActionToggle("NP_WordWrap",
                    wordWrapSetting.GetValue());
            }
            else
            {
                Debug.LogError("DESettingKey.NpgWordWrapEnabled setting was not found");
            }

            // Applies the font size for the current zoom state, which is Normal at startup.
            SetFontSize();

            // Disable save buttons if the file is not in this list.
            if ((SoftwareFile.HasValue && notSaveableFilePaths.Contains(SoftwareFile.Value.GetFilepath())) || SaveDataManager.Instance.GetCurrentUser() == DEUser.SafeMode)
            {
                WindowController.SetSubmenuActionState("NP_SaveSource", false);
                WindowController.SetSubmenuActionState("NP_SaveSourceAs", false);
            }
        }

        private void Update()
        {
            // While input is not interactive, the field is deactivated so typing cannot reach it,
            // and selection restoring is skipped for that frame.
            if (!InputController.Instance.GetInputInteractivity())
            {
                if (textField.isFocused)
                {
                    textField.DeactivateInputField();
                }

                return;
            }

            if (!EventSystem.current.currentSelectedGameObject == textField.gameObject)
                PreserveUISelection();
        }

        /// <summary>
        /// Re-selects the text field when the EventSystem has nothing selected, but only while this
        /// window is focused and input is interactive, so a click on empty space does not leave the
        /// note without keyboard focus.
        /// </summary>
        private void PreserveUISelection()
        {
            if (!isFocused) 
                return;

            if (!InputController.Instance.GetInputInteractivity())
                return;

            if (!EventSystem.current.currentSelectedGameObject)
                EventSystem.current.SetSelectedGameObject(textField.gameObject);
        }

        public async void ToggleWordWrap()
        {
            // Flips the stored per-user value and waits for it to be stored, then applies it to
            // the text component and to the menu checkmark.
            bool newValue = !wordWrapSetting.GetValue();
            await wordWrapSetting.SetNewValue(newValue);
            textField.textComponent.enableWordWrapping = newValue;
            WindowController.SetSubmenuActionToggle("NP_WordWrap", newValue);

            // Re-renders the label with the new wrapping, then returns caret, selection and scroll
            // to the start so the view is not left at an offset taken from the old layout.
            textField.ForceLabelUpdate();
            ResetInputField();
        }

        public override void DidRemoveFromFocus()
        {
            // The flag is cleared first so PreserveUISelection stops re-selecting the field once
            // another window has focus.
            isFocused = false;
            textField.DeactivateInputField();

            DesktopExplorerUtils.UISelection.DelayedChangeUISelectedObject(null, this);

            base.DidRemoveFromFocus();
        }

        public override void DidSetInFocus()
        {
            isFocused = true;
            // Focus is applied through a coroutine, so the field is activated on a later frame
            // rather than during this callback.
            RefocusDialogueInput();
        }

        private void RefocusDialogueInput()
        {
            StartCoroutine(FocusInputFieldRoutine());
        }

        private IEnumerator FocusInputFieldRoutine()
        {
            // Waits one frame before selecting and activating the field.
            yield return null;

            if (!InputController.Instance.GetInputInteractivity()) yield break; // just in case day changed during the routine

            EventSystem.current.SetSelectedGameObject(textField.gameObject);
            textField.ActivateInputField();
        }

        private void ResetInputField()
        {
            // Zeroing the anchored position scrolls the text back to its origin; the rebuild then
            // recomputes the layout at once instead of at the end of the frame.
            textField.textComponent.rectTransform.anchoredPosition = Vector2.zero;
            textField.caretPosition = 0;
            textField.selectionAnchorPosition = 0;

            LayoutRebuilder.ForceRebuildLayoutImmediate(textField.GetComponent<RectTransform>());
        }

        private void OnDestroy() => DEWindowObserver.Instance.DeleteSubscriber(this);

        #region Save Data

        /// <summary>
        /// Reacts only to WindowReload or StorytellerReloadWithReplacement events whose Filepath
        /// equals this window's file path. The file is then read again and shown according to its
        /// type, and file types other than npg and stp are ignored.
        /// </summary>
        public async void ReceiveMessage(DEWindowEvent windowEvent)
        {
            if (!(windowEvent.WindowEventType is DEWindowEventType.WindowReload
                    or DEWindowEventType.StorytellerReloadWithReplacement &&
                  windowEvent.Filepath == WindowController.Filepath))
                return;

            DEFile file = await FileIO.ReadFileFromFilePath(WindowController.Filepath, DEUser.NotSet);
            switch (file.type)
            {
                case DEFileType.npg:
                    await PopulateWithData((DENotepage)file.data);
                    break;
                case DEFileType.stp:
                    // handle stp
                    DEStoryteller storyteller = (DEStoryteller)file.data;
                    // Storyteller content is wrapped in a DENotepage so it can go through the same
                    // localization and display path, with its loc key resolved against the stp
                    // table.
                    notepageData = new DENotepage { text = storyteller.text, textLocKey = storyteller.textLocKey };
                    await LoadNotepageLocalizedText(DEFileType.stp);
                    
                    if (windowEvent.WindowEventType == DEWindowEventType.StorytellerReloadWithReplacement)
                    {
                        // Placeholders are replaced after localization, so they are substituted in
                        // the localized text as well.
                        notepageData.text = DesktopExplorerUtils.ReplacePlaceholderInText(notepageData.text, windowEvent.StorytellerReplacementString);
                    }

                    // PopulateWithText is async void, so ReceiveMessage does not wait for the
                    // field to finish reloading.
                    PopulateWithText(notepageData.text);
                    break;
            }
        }

        /// <summary>
        /// Stores the notepage, turns its loc key into text when one is present, then shows the
        /// text; callers can await the whole sequence.
        /// </summary>
        public async UniTask PopulateWithData(DENotepage npg)
        {
            notepageData = npg;
            await LoadNotepageLocalizedText();
            await ReloadTextField(notepageData.text);
        }

        public async void PopulateWithText(string text)
        {
            await ReloadTextField(text);
        }

        /// <summary>
        /// Shows a loading cursor and yields one frame before writing the text; the finally block
        /// restores the default cursor even if a step throws.
        /// </summary>
        private async UniTask ReloadTextField(string text)
        {
            try
            {
                // Load
                InputController.Instance.SetVirtualCursorImage(DECursor.Loading);
                await UniTask.Yield();

                textField.MoveTextStart(false);
                textField.text = text;
                
                // The loaded text becomes the baseline, so the note counts as unchanged right
                // after loading.
                initialText = text;
                hasUnsavedChanges = false;

                WindowController.FinalizeFirstTimeSpawning();
                // From now on every close request on this window first goes through
                // CheckForUnsavedChangesBeforeClose.
                WindowController.OnBeforeCloseCheck = CheckForUnsavedChangesBeforeClose;
            }
            finally
            {
                InputController.Instance.SetVirtualCursorImage(DECursor.Default);
            }
        }

        /// <summary>
        /// Returns true to let the window close. With unsaved changes it shows a confirmation and
        /// waits: confirm resolves true and decline resolves false, and TrySetResult ignores any
        /// answer after the first.
        /// </summary>
        private async UniTask<bool> CheckForUnsavedChangesBeforeClose()
        {
            if (!hasUnsavedChanges) 
                return true;

            var completionSource = new UniTaskCompletionSource<bool>();

            DENotificationEvent.Sender.SendConfirmAction(
                alertTitleId: "UnsavedChangesTitle",
                alertDescriptionId: "UnsavedChangesBody",
                alertSprite: AlertSprite.Warning,
                confirmCallback: new NotificationAction(() => completionSource.TrySetResult(true)),
                declineCallback: new NotificationAction(() => completionSource.TrySetResult(false)));

            return await completionSource.Task;
        }

        /// <summary>
        /// Looks up notepageData.textLocKey in the npg table, or in the stp table when source is
        /// stp. On success the key is cleared and the text replaced, so a later save stores the
        /// literal text. When the key or the lookup result is empty or whitespace, the text is left
        /// as it is.
        /// </summary>
        private async UniTask LoadNotepageLocalizedText(DEFileType source = DEFileType.npg, string optionalReplacement = "")
        {
            if (!StringExtensions.IsNullOrWhitespace(notepageData.textLocKey))
            {
                var localizedText =
                    await LocalizationUtils.GetSoftwareLocalizedString(
                        source == DEFileType.npg ? NotepageLocalizationTable : StorytellerLocalizationTable,
                        notepageData.textLocKey);

                if (!StringExtensions.IsNullOrWhitespace(localizedText))
                {
                    notepageData.textLocKey = null;
                    notepageData.text = localizedText;
                }
                else
                {
                    Debug.LogWarning("LocKey: " + notepageData.textLocKey + " not found in Table: npg_contents");
                }
            }
        }

        #endregion

        #region Unsaved Changes

        /// <summary>
        /// Recomputes the flag against the baseline, so typing a change and then undoing it by hand
        /// clears it again; the title is only touched when the flag flips.
        /// </summary>
        private void OnTextChanged(string currentText)
        {
            bool previousState = hasUnsavedChanges;
            hasUnsavedChanges = currentText != initialText;

            if (previousState != hasUnsavedChanges)
                UpdateUnsavedChangesUI();
        }

        /// <summary>
        /// Keeps one trailing "*" while there are unsaved changes: "Notes" becomes "Notes*" and
        /// returns to "Notes" once saved or reverted. The EndsWith checks stop repeated calls from
        /// adding or removing a second mark.
        /// </summary>
        private void UpdateUnsavedChangesUI()
        {
            var currentTitle = WindowController.windowTitle.text;
            if (hasUnsavedChanges)
            {
                if (!currentTitle.EndsWith("*"))
                    WindowController.UpdateWindowTitle(currentTitle + "*");
            }
            else
            {
                if (currentTitle.EndsWith("*"))
                    WindowController.UpdateWindowTitle(currentTitle.Substring(0, currentTitle.Length - 1));
            }
        }

        #endregion

        /// <summary>
        /// Keeps the storyteller window and takes its file as this editor's file only when that
        /// file has a filename; otherwise SoftwareFile is null and source saves go through the
        /// save-as dialog.
        /// </summary>
        public void ConfigureStorytellerSource(DEStoryteller storytellerData, GameObject storytellerObject)
        {
            storySourceGameObject = storytellerObject;
            SoftwareFile = storytellerData.file.filename != null ? storytellerData.file : null;
        }

        #region Menu Actions

        public async void FileNewMenuAction()
        {
            await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.NotePage));
        }

        /// <summary>
        /// Spawns a centered file dialog, gives it a localized title and configures it to open npg
        /// files on behalf of this window's controller.
        /// </summary>
        public async void FileOpenMenuAction()
        {
            const DESoftwareType fileDialogType = DESoftwareType.FileDialog;
            const TaskbarTabType fileDialogTaskbarType = TaskbarTabType.User;

            WindowController fileDialogWindowController =
                await WindowSpawnerController.SpawnWindow(new WindowRecipe(fileDialogType, "",
                    WindowSpawningType.Centered, default, default,
                    fileDialogTaskbarType, true, DESoftwareType.Unknown, null, false));

            var title = await LocalizationUtils.GetLocalizedOSString("OS_FileDialog_OpenFile");

            fileDialogWindowController.SetupAndFocusWindow(
                title,
                fileDialogType);

            fileDialogWindowController.GetComponent<FileDialogController>()
                .ConfigureOpenFileDialog(DEFileType.npg, WindowController);
        }

        public async void FileSaveMenuAction()
        {
            try
            {
                InputController.Instance.SetVirtualCursorImage(DECursor.Loading);
                // The field text is copied before the file check, so the save-as fallback also
                // receives the current text.
                notepageData.text = textField.text;

                // With no file, saving falls back to the save-as dialog; the finally block still
                // resets the cursor on this early return.
                if (!SoftwareFile.HasValue)
                {
                    FileSaveAsMenuAction();
                    return;
                }

                var file = SoftwareFile.Value;
                var displayName = await file.GetLocalizedDisplayName();
                // A file whose name has a loc key is saved under its localized display name; any
                // other file is saved under its raw filename.
                var saveFilename = !StringExtensions.IsNullOrWhitespace(file.fileNameLocKey)
                    ? displayName
                    : file.filename;
                var directory = await FileIO.ReadDirectoryFromIDAsync(file.parentDirectoryID, DEUser.NotSet);
                DEFile saveFile = await file.SaveChanges(notepageData, saveFilename, directory);
                var savedDisplayName = await saveFile.GetLocalizedDisplayName();

                WindowController.UpdateWindowTitle(savedDisplayName);
                // The title and software file are switched to the saved file before DidSaveFile
                // resets the baseline.
                WindowController.gameObject.GetComponent<SoftwareController>().ConfigureSoftwareFile(saveFile);

                DidSaveFile();
            }
            catch (Exception e)
            {
                // An exception from the lookup or the save is logged, and the note keeps its
                // unsaved state.
                Debug.LogError($"Cannot save file, Exception: {e}");
            }
            finally
            {
                InputController.Instance.SetVirtualCursorImage(DECursor.Default);
            }
        }

        public async void FileSaveAsMenuAction()
        {
            const DESoftwareType fileDialogType = DESoftwareType.FileDialog;
            const TaskbarTabType fileDialogTaskbarType = TaskbarTabType.User;

            WindowController fileDialogWindowController =
                await WindowSpawnerController.SpawnWindow(new WindowRecipe(fileDialogType, "",
                    WindowSpawningType.Centered, default, default,
                    fileDialogTaskbarType, true, DESoftwareType.Unknown, null, false));

            var title = await LocalizationUtils.GetLocalizedOSString("OS_Core_Save_As");

            fileDialogWindowController.SetupAndFocusWindow(
                title,
                fileDialogType);

            FileDialogController fileDialogController = fileDialogWindowController.GetComponent<FileDialogController>();
            notepageData.text = textField.text;
            // The dialog opens in the session's parent directory, or in the default directory when
            // that ID is null or empty.
            var parentDirectory = SoftwareSessionData.parentDirectoryID;
            if (string.IsNullOrEmpty(SoftwareSessionData.parentDirectoryID))
            {
                parentDirectory = FileSysConstants.DefaultDirectory;
            }
            // The dialog receives the notepage data holding the current text and this controller,
            // so it can report the save result back.
            fileDialogController.ConfigureSaveFileDialog(DEFileType.npg, parentDirectory, WindowController, notepageData, this);
        }

        public async void FileSaveSourceMenuAction()
        {
            var withNewFile = false;
            
            // Only storyteller data counts as a source file; with no file or with other data, the
            // save goes through the save-as dialog instead.
            DEStoryteller storySourceData = SoftwareFile?.data as DEStoryteller;
            if (storySourceData == null)
            {
                storySourceData = new DEStoryteller();
                withNewFile = true;
            }
            storySourceData.text = textField.text;
            // Clearing the loc key makes the saved storyteller hold the edited literal text
            // instead of resolving to localized text again.
            storySourceData.textLocKey = null;
            
            if (withNewFile)
            {
                FileSaveSourceAsMenuAction();
                return;
            }
            
            
            var file = SoftwareFile.Value;
            var displayName = await file.GetLocalizedDisplayName();
            var saveFilename = !StringExtensions.IsNullOrWhitespace(file.fileNameLocKey) ? displayName : file.filename;
            var directory = await FileIO.ReadDirectoryFromIDAsync(file.parentDirectoryID, DEUser.NotSet);
            
            // Writes the storyteller data back to its own file, naming it by the same rule as
            // FileSaveMenuAction.
            DEFile saveFile = await file.SaveChanges(storySourceData, saveFilename, directory);
            var savedDisplayName = await saveFile.GetLocalizedDisplayName();
            
            WindowController.gameObject.GetComponent<SoftwareController>().ConfigureSoftwareFile(saveFile);
            if (storySourceGameObject) // if there is a Storyteller window, renew it
            {
                // The open storyteller window is refreshed with the saved data and title before
                // DidSaveFile closes this editor.
                await storySourceGameObject.GetComponent<StoryTellerPlus.StoryReaderController>()
                    .PopulateWithData(storySourceData);
                storySourceGameObject.GetComponent<WindowController>().UpdateWindowTitle(savedDisplayName);
            }

            var windowSubTitle = await LocalizationUtils.GetLocalizedOSString("OS_StoryTeller_SourceCode");
            // The title becomes the saved name followed by the localized source-code label in
            // parentheses.
            WindowController.UpdateWindowTitle($"{savedDisplayName} ({windowSubTitle})");

            DidSaveFile();
        }

        public async void FileSaveSourceAsMenuAction()
        {
            // Reuses the current storyteller data, or a new instance when there is none, and
            // copies the edited text into it below.
            var storySourceData = SoftwareFile?.data as DEStoryteller ?? new DEStoryteller();
            
            const DESoftwareType fileDialogType = DESoftwareType.FileDialog;
            const TaskbarTabType fileDialogTaskbarType = TaskbarTabType.User;

            var fileDialogWindowController =
                await WindowSpawnerController.SpawnWindow(new WindowRecipe(fileDialogType, "",
                    WindowSpawningType.Centered, default, default,
                    fileDialogTaskbarType, true, DESoftwareType.Unknown, null, false));

            var title = await LocalizationUtils.GetLocalizedOSString("OS_StoryTeller_SaveAs");

            fileDialogWindowController.SetupAndFocusWindow(
                title,
                fileDialogType);

            var fileDialogController = fileDialogWindowController.GetComponent<FileDialogController>();

            storySourceData.text = textField.text;
            storySourceData.textLocKey = null;
            // The dialog opens in the storyteller file's parent directory, or in the default
            // directory when that ID is null or empty.
            var parentDirectory = string.IsNullOrEmpty(storySourceData.file.parentDirectoryID)
                ? FileSysConstants.DefaultDirectory
                : storySourceData.file.parentDirectoryID;
            // Null when this editor was not opened from a storyteller window.
            var storyteller = storySourceGameObject ? storySourceGameObject.GetComponent<WindowController>() : null;
            fileDialogController.ConfigureStorytellerSaveDialog(DEFileType.stp, parentDirectory, storyteller, storySourceData, WindowController, this);
        }

        public void EditSelectAllAction()
        {
            // This method is activated by Ctrl + A, but we want to select all text within the text field.
            textField.ActivateInputField();
            textField.Select();
            // Selects from raw index 0 to the length of the raw text.
            textField.selectionAnchorPosition = 0;
            textField.selectionFocusPosition = textField.text.Length;
            textField.ForceLabelUpdate();
        }

        public void EditCopyAction()
        {
            // Anchor and focus can come in either order, so min and max give the selection range;
            // with an empty selection the clipboard is left untouched.
            int start = Mathf.Min(textField.selectionAnchorPosition, textField.selectionFocusPosition);
            int end = Mathf.Max(textField.selectionAnchorPosition, textField.selectionFocusPosition);

            if (start == end) return;

            // Selection positions count visible characters, so they are converted to raw-text
            // indices before slicing; tags inside the range are then stripped before the text
            // reaches the clipboard.
            int rawStart = GetRawIndexFromVisibleIndex(start);
            int rawEnd = GetRawIndexFromVisibleIndex(end);

            string selectedText = textField.text.Substring(rawStart, rawEnd - rawStart);
            GUIUtility.systemCopyBuffer = GetPlainText(selectedText);
        }

        public void EditCutAction()
        {
            // Copies the selection first, then removes the same range from the raw text.
            EditCopyAction();

            int start = Mathf.Min(textField.selectionAnchorPosition, textField.selectionFocusPosition);
            int end = Mathf.Max(textField.selectionAnchorPosition, textField.selectionFocusPosition);

            if (start == end) return;

            int rawStart = GetRawIndexFromVisibleIndex(start);
            int rawEnd = GetRawIndexFromVisibleIndex(end);

            textField.text = textField.text.Remove(rawStart, rawEnd - rawStart);
            textField.ActivateInputField();
            // The caret collapses to the visible start of the removed range.
            textField.selectionAnchorPosition = textField.selectionFocusPosition = start;
        }

        public void EditPasteAction()
        {
            string pasteText = GUIUtility.systemCopyBuffer;
            if (string.IsNullOrEmpty(pasteText)) return;

            // Tags are stripped, so pasting cannot add rich-text formatting.
            string filteredText = GetPlainText(pasteText);

            int visibleStart = Mathf.Min(textField.selectionAnchorPosition, textField.selectionFocusPosition);
            int visibleEnd = Mathf.Max(textField.selectionAnchorPosition, textField.selectionFocusPosition);

            int rawStart = GetRawIndexFromVisibleIndex(visibleStart);
            int rawEnd = GetRawIndexFromVisibleIndex(visibleEnd);

            string currentText = textField.text;
            // A selection is replaced by removing its raw range first, then inserting at the start
            // of that range.
            if (rawStart != rawEnd)
            {
                currentText = currentText.Remove(rawStart, rawEnd - rawStart);
            }

            textField.text = currentText.Insert(rawStart, filteredText);
            textField.ActivateInputField();

            // The caret lands after the inserted text in visible positions; with a selection
            // starting at 3 and the pasted text "abc", it ends at 6.
            var newIndex = visibleStart + filteredText.Length;
            textField.selectionAnchorPosition = textField.selectionFocusPosition = newIndex;
        }

        public void EditZoomInAction()
        {
            // Zooming in always makes zooming out available again; zoom in is disabled once the
            // state reaches MaxZoomIn.
            WindowController.SetSubmenuActionState("NP_ZoomOut", true);

            DesktopExplorerUtils.SetZoomState(true, zoomState, out zoomState);
            if (zoomState == TextZoomState.MaxZoomIn)
            {
                WindowController.SetSubmenuActionState("NP_ZoomIn", false);
            }

            SetFontSize();
        }

        public void EditZoomOutAction()
        {
            // Zooming out always makes zooming in available again; zoom out is disabled once the
            // state reaches MaxZoomOut.
            WindowController.SetSubmenuActionState("NP_ZoomIn", true);

            DesktopExplorerUtils.SetZoomState(false, zoomState, out zoomState);
            if (zoomState == TextZoomState.MaxZoomOut)
            {
                WindowController.SetSubmenuActionState("NP_ZoomOut", false);
            }

            SetFontSize();
        }

        private void SetFontSize()
        {
            TMP_Text textComponent = textField.textComponent;
            // Any state not listed keeps the current font size.
            textComponent.fontSize = zoomState switch
            {
                TextZoomState.Normal        => defaultZoomFontSize,
                TextZoomState.MediumZoomIn  => mediumZoomInFontSize,
                TextZoomState.MediumZoomOut => mediumZoomOutFontSize,
                TextZoomState.MaxZoomOut    => maxZoomOutFontSize,
                TextZoomState.MaxZoomIn     => maxZoomInFontSize,
                _ => textField.textComponent.fontSize
            };
        }

        #endregion

        #region Window Controller

        /// <summary>
        /// Resets to an empty notepage and shows it, makes sure WindowController is assigned, then
        /// sets up and focuses the window under its localized title.
        /// </summary>
        public override async void ConfigureDefaultState()
        {
            notepageData = new DENotepage();
            await PopulateWithData(notepageData);

            if (!WindowController)
                WindowController = GetComponent<WindowController>();

            var title = await LocalizationUtils.GetLocalizedSoftwareString("NotePage_Title");
            WindowController.SetupAndFocusWindow(title, DESoftwareType.NotePage, "soft_Notepage", this);
        }

        public void DidSaveFile()
        {
            if (storySourceGameObject) // coming from storyteller Source ->
            {
                // When editing storyteller source, a save ends the session: the window closes with
                // the close-button animation.
                WindowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false);
            }
            else
            {
                // The saved text becomes the new baseline, and the title loses its "*".
                initialText = textField.text;
                hasUnsavedChanges = false;
                UpdateUnsavedChangesUI();

                // The create-notepage metric is only counted when SoftwareFile has no value at
                // this point; the Halibut user adds a second metric on top.
                if (!SoftwareFile.HasValue) // no previous Packet == new file
                {
                    DaemonSystemDataController.CaptureIncrementData(
                        DEDaemonMetric.CreateNotepage);
                    if (
                        SaveDataManager.Instance.GetCurrentUser() ==
                        DEUser.Halibut
                    )
                    {
                        DaemonSystemDataController.CaptureIncrementData(
                            DEDaemonMetric.HalibutCreateNotepage);
                    }
                }
            }
        }
        #endregion
        
        private string GetPlainText(string input)
        {
            return RichTextTagPattern.Replace(input, string.Empty);
        }
        
        /// <summary>
        /// Maps a visible character index to its index in the raw text through
        /// characterInfo[i].index. When tags are parsed, the raw text "a&lt;b&gt;c&lt;/b&gt;" shows
        /// 'a' and 'c' (characterCount 2): visible 1 maps to raw 4, and visible 2, the end, maps to
        /// the text length of 9. Out-of-range values are clamped first.
        /// </summary>
        private int GetRawIndexFromVisibleIndex(int visibleIndex)
        {
            var textComponent = textField.textComponent;
            var textInfo = textComponent.textInfo;

            int clampedIndex = Mathf.Clamp(visibleIndex, 0, textInfo.characterCount);

            return clampedIndex < textInfo.characterCount ? textInfo.characterInfo[clampedIndex].index : textField.text.Length;
        }

        public void DidCancelSave()
        {
            // do nothing
        }


    }
}
