/*
 * Runs a save or open dialog window over the game's virtual file system. A caller uses one of the
 * Configure methods, which records the dialog mode, loads the requested directory, has the shared
 * FileRenderer fill the icon layout, and wires the save or open button. The renderer then reports
 * clicks back through the IFileContainer callbacks, which update selectedFile and the name field.
 * Saving checks that no ancestor directory is blocked and validates the name. It then overwrites a
 * matching file or writes a new one, points the originating window at the saved file, and closes
 * the dialog. Opening spawns the matching software, and choosing a folder navigates into it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using DEInput;
using DG.Tweening;
using Event;
using Files;
using JetBrains.Annotations;
using Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TaskbarTabType = Windows.TaskbarTabType;
using Utils;
using Program;
using Program.FileExplorer;
using Program.StoryTellerPlus;
using Progress;
using SODefinitions.Themes;
using StringConstants;
using Windows;

public class FileDialogController : MonoBehaviour, IFileContainer, IThemeable, IDESubscriber<DEThemeEvent>
{
    /// <summary>
    /// The pattern is anchored at both ends, so every character must come from this set. For
    /// example, "notes_(2)" passes, while "my notes" or "a.b" fail because spaces and dots are not
    /// listed.
    /// </summary>
    private const string AlphaNumericAndBasicCharactersPattern = "^[a-zA-Z0-9()_\\[\\]!@#$%\\^&*\\-=+]*$";

    [SerializeField] private TMP_InputField directoryInputField;
    [SerializeField] private TMP_InputField fileNameInputField;
    [SerializeField] private TMP_Text fileExtensionText;
    [SerializeField] private GameObject filenameValidationText;
    [SerializeField] private GameObject iconLayout;
    [SerializeField] private Button upNavigationButton;
    [SerializeField] private Button saveButton;
    [SerializeField] private Button openButton;
    [SerializeField] private TMP_InputField inputField;
    private DEDirectory currentDirectory;
    private DEFileData dataToSave;
    private FileDialogType dialogType;
    private FileRenderer fileRenderer;
    private DEFileType fileType;

    [CanBeNull] private WindowController originWindowControllerInstance;
    private DEFile? selectedFile;

    private WindowController sourceCodeWindowInstance;

    private WindowController windowController;
    private ISaveableWindow saveableWindow;

    private ThemeHandler themeHandler;

    // Directories (and their subdirectories) the player may not save into, compared by directory id
    private const string CaveStuckBlockedDirectoryId = "prologue";
    /// <summary>
    /// IsInBlockedSaveDirectory checks these ids against the current directory and each ancestor,
    /// so subfolders of these directories are blocked as well.
    /// </summary>
    private static readonly HashSet<string> SaveBlockedDirectoryIds = new HashSet<string>
        { "desktopExplorer", "nextRooms" };

    public void Awake()
    {
        // This needs a scene object named "FileRenderer" to exist when Awake runs. The renderer
        // builds the icons and reports selections back to this container.
        fileRenderer = GameObject.Find("FileRenderer").GetComponent<FileRenderer>();
        fileNameInputField.onSubmit.AddListener(OnInputFieldSubmit);
        TryGetComponent(out windowController);

        // The handler is created and initialized here and cleaned up in OnDestroy, so its setup
        // and teardown follow the dialog's lifetime.
        themeHandler = new ThemeHandler(this);
        themeHandler.Initialize();
    }

    private void OnDestroy()
    {
        themeHandler.Cleanup();
    }

    private void Start()
    {
        fileNameInputField.onValueChanged.AddListener(OnFileNameInputValueChanged);
    }

    /// <summary>
    /// Applies the current theme colors
    /// </summary>
    /// <param name="deTheme"></param>
    public void ApplyTheme(DETheme deTheme)
    {
        // Highlighted, pressed and selected states share PrimaryActive, so only the idle and
        // disabled states look different.
        var inputArea = new ColorBlock
        {
            normalColor = deTheme.DefaultBg,
            highlightedColor = deTheme.PrimaryActive,
            pressedColor = deTheme.PrimaryActive,
            selectedColor = deTheme.PrimaryActive,
            disabledColor = deTheme.DisabledColor,
            colorMultiplier = 1f
        };
        inputField.colors = inputArea;
    }

    /// <summary>
    /// Used only for navigating DOWN the direct ID. This DOES NOT NAVIGATE UP, but only in regards to the current directory
    /// </summary>
    /// <param name="directoryID"></param>
    private void NavigateInCurrentDialog(string directoryID)
    {
        PopulateFileDialog(dialogType, fileType, directoryID);
    }

    /// <summary>
    /// Because this is async void, callers cannot await it. The button setup below runs at once,
    /// but the directory loading finishes later. The Configure methods therefore set their own
    /// fields before the icons exist.
    /// </summary>
    private async void PopulateFileDialog(FileDialogType type, DEFileType fileType, string directoryToLoad)
    {
        this.fileType = fileType;
        dialogType = type;

        switch (type)
        {
            case FileDialogType.Save:
                fileNameInputField.interactable = true;
                saveButton.gameObject.SetActive(true);
                openButton.gameObject.SetActive(false);

                break;
            // A None dialog gets the same read-only name field and Open button layout as an Open
            // dialog.
            case FileDialogType.None:
            case FileDialogType.Open:
                fileNameInputField.interactable = false;
                saveButton.gameObject.SetActive(false);
                openButton.gameObject.SetActive(true);
                break;
        }

        // Navigation replaces currentDirectory here, and later calls such as Up, save-path
        // building and the blocked-directory check all read it.
        currentDirectory = await FileIO.PrepareDirectoryForRender(directoryToLoad);

        directoryInputField.text = await LocalizationUtils.GetLocalizedFileNamesString(currentDirectory.folderLocKey);
        fileExtensionText.text = DEFileTypeExtensions.GetExtension(fileType);

        LoadFileDialogDirectory(currentDirectory);

        // This runs after every population, including each navigation step, and not only when the
        // window first appears.
        windowController.FinalizeFirstTimeSpawning();
    }

    private void LoadFileDialogDirectory(DEDirectory directory)
    {
        // The renderer gets this container so that icon clicks come back through
        // FileSelectCallback, FileDeselectCallback and FileOpenCallback.
        SelectableFiles = fileRenderer.PopulateDialogWithIcons(directory, iconLayout, fileType, this);
        SetUpNavigationButtonEnable();
    }

    private void SetUpNavigationButtonEnable()
    {
        // Up is disabled when the parent is the root, so the dialog can never navigate to the root
        // itself.
        var canNavigateUp = currentDirectory.parentDirectoryID != FileSysConstants.RootDirectory;
        upNavigationButton.interactable = canNavigateUp;

        upNavigationButton.GetComponent<ToolbarButtonController>().OnButtonInteractable(canNavigateUp);
    }

    public void ConfigureSaveFileDialog(DEFileType fileType, string directoryToLoad,
        WindowController fileWindowController, DEFileData saveData, ISaveableWindow saveableWindow)
    {
        // The save window is stored before configuring so that Cancel and a successful save can
        // notify it. Open dialogs leave it null.
        this.saveableWindow = saveableWindow;
        ConfigureSaveDialog(fileType, directoryToLoad, fileWindowController, saveData, null);
    }

    public void ConfigureStorytellerSaveDialog(DEFileType fileType, string directoryToLoad,
        WindowController fileWindowController, DEFileData saveData, WindowController sourceCodeInstance, ISaveableWindow saveableWindow)
    {
        // Unlike ConfigureSaveFileDialog, this passes the source code window, which the stp branch
        // of DidPressSaveButton updates after saving.
        this.saveableWindow = saveableWindow;
        ConfigureSaveDialog(fileType, directoryToLoad, fileWindowController, saveData, sourceCodeInstance);
    }

    /// <summary>
    ///     Configures window for user to both save file type and data
    ///     The origin window controller is the Desktop/HardDrive
    ///     The calling WindowController is itself
    /// </summary>
    /// <param name="fileType">The file extension</param>
    /// <param name="directoryToLoad">The directory later saved to</param>
    /// <param name="fileWindowController">The window controller calling it</param>
    /// <param name="saveData">The data about to be saved, empty, so container can track data to save</param>
    /// <param name="sourceCodeInstance"></param>
    private void ConfigureSaveDialog(DEFileType fileType, string directoryToLoad,
        WindowController fileWindowController, DEFileData saveData, WindowController sourceCodeInstance = null)
    {
        // PopulateFileDialog returns at its first await, so the fields below are set while the
        // directory is still loading.
        PopulateFileDialog(FileDialogType.Save, fileType, directoryToLoad);

        dataToSave = saveData;

        originWindowControllerInstance = fileWindowController;

        sourceCodeWindowInstance = sourceCodeInstance;

        // Each call adds another listener, so a dialog instance is configured only once.
        saveButton.onClick.AddListener(DidPressSaveButton);
    }

    /// <summary>
    ///     Configures window for user to open file
    /// </summary>
    /// <param name="fileType"></param>
    /// <param name="fileWindowController"></param>
    public void ConfigureOpenFileDialog(DEFileType fileType, WindowController fileWindowController)
    {
        // Open dialogs always start in DefaultDirectory, whatever directory the caller is in.
        PopulateFileDialog(FileDialogType.Open, fileType, FileSysConstants.DefaultDirectory);

        originWindowControllerInstance = fileWindowController;

        openButton.onClick.AddListener(DidPressOpenButton);
    }

    #region - IFileContainer interface requirements - 

    /// <summary>
    ///     The parent window of the container for sorting order
    /// </summary>
    public WindowController Window => windowController;

    /// <summary>
    ///     The type of container for correct styling and input handling
    /// </summary>
    public DEFileContainerType ContainerType => DEFileContainerType.Dialog;

    /// <summary>
    ///     The list of generated selectable files
    /// </summary>
    public List<SelectableFile> SelectableFiles { get; set; }


    /// <summary>
    ///     The list of currently selected DEFiles
    /// </summary>
    public List<DEFile> CurrentSelectedFiles { get; set; }

    /// <summary>
    ///     A file was selected by the user
    /// </summary>
    /// <param name="file">The file</param>
    public void FileSelectCallback(DEFile file)
    {
        // cannot save a file not of the proper type
        if (file.type != fileType) return;

        // overwrite file
        fileNameInputField.text = file.filename;

        // is safe to press save or open
        saveButton.interactable = true;
        openButton.interactable = true;

        // let system know user may save or no
        selectedFile = file;
    }

    /// <summary>
    ///     A file was deselected by the user
    /// </summary>
    public void FileDeselectCallback()
    {
        StartCoroutine(DeferredDeselect());
    }

    private IEnumerator DeferredDeselect()
    {
        // Only None dialogs clear the name and disable Open. Save and Open dialogs keep the typed
        // name and button state, and only selectedFile is cleared.
        switch (dialogType)
        {
            case FileDialogType.None:

                // do not overwrite file
                fileNameInputField.text = "";

                openButton.interactable = false;
                break;
        }

        // let system know user cannot save or open
        selectedFile = null;
        yield return null;
    }

    /// <summary>
    /// A file was double clicked by the user
    /// </summary>
    /// <param name="file"></param>
    /// <param name="selectableFile"></param>
    public void FileOpenCallback(DEFile file, SelectableFile selectableFile)
    {
        // A double click sets the selection without the type check in FileSelectCallback. This is
        // how a folder reaches the folder branch of DidPressOpenButton, and it opens the file
        // whatever the dialog mode is.
        selectedFile = file;
        DidPressOpenButton();
    }

    #endregion

    public int GetSortingOrder()
    {
        return windowController.GetWindowOrderInLayer();
    }

    /// <summary>
    /// On input field submit, will try to save the file with the name entered
    /// </summary>
    /// <param name="input"></param>
    public void OnInputFieldSubmit(string input)
    {
        // Pressing Enter with any non-empty name saves. Empty text does nothing.
        if (input != "")
        {
            DidPressSaveButton();
        }
    }

    public void DidPressUpNavigationButton()
    {
        // The parent id is reloaded like any other directory, and the button stays disabled once
        // the parent would be the root.
        NavigateInCurrentDialog(currentDirectory.parentDirectoryID);
    }

    public void DidPressCancelButton()
    {
        // Cancel tells the save window the save was abandoned before the dialog closes.
        saveableWindow?.DidCancelSave();
        windowController.CloseWindow();
    }


    public async void DidPressOpenButton()
    {
        if (!selectedFile.HasValue) return;

        var file = selectedFile.Value;

        // For folders the filename is passed on as the directory id to load.
        if (file.type == DEFileType.folder)
        {
            NavigateInCurrentDialog(file.filename);
            return;
        }

        switch (dialogType)
        {
            case FileDialogType.None:
                break;
            case FileDialogType.Open:
                // The origin window is closed first, then the dialog itself. After that, the
                // dependency state of the dialog's window is queried and passed into the new
                // window's recipe.
                if (originWindowControllerInstance) originWindowControllerInstance.CloseWindow();

                windowController.CloseWindow();

                var originSoftwareType =
                    DEWindowManager.Instance.IsCurrentWindowDependant(windowController);

                var softwareType = file.type.GetSoftwareType();

                var filePath = file.GetFilepath();

                var recipe = new WindowRecipe(softwareType, filePath, WindowSpawningType.HasOriginWindow,
                    Vector2.zero, Vector2.zero, TaskbarTabType.User, false, originSoftwareType);
                //spawns and populates our window with the data it needs to open the software as specified
                await file.data.OpenFileAction(recipe);

                break;
            case FileDialogType.Save:
                break;
        }
    }

    /// <summary>
    /// Returns true if the directory or any of its ancestors is one saving is blocked in
    /// </summary>
    private async UniTask<bool> IsInBlockedSaveDirectory(DEDirectory directory)
    {
        // Walks up the ancestor chain. For example, a directory whose parent is "desktopExplorer"
        // is not blocked itself, but its parent is read next and matches, so the method returns
        // true. The walk stops at an empty parent or the root without checking the root, and a
        // null read also ends it with false.
        var current = directory;

        while (current != null)
        {
            if (SaveBlockedDirectoryIds.Contains(current.id)) return true;

            if (string.IsNullOrEmpty(current.parentDirectoryID)
                || current.parentDirectoryID == FileSysConstants.RootDirectory) break;

            current = await FileIO.ReadDirectoryFromIDAsync(current.parentDirectoryID, DEUser.NotSet);
        }

        return false;
    }

    public async void DidPressSaveButton()
    {
        try
        {
            // The loading cursor is set first, and the finally block restores the default on every
            // exit, including early returns and exceptions.
            InputController.Instance.SetVirtualCursorImage(Desktop.DECursor.Loading);

            // A blocked location shows a warning and leaves the dialog open before the name is
            // even checked.
            if (await IsInBlockedSaveDirectory(currentDirectory))
            {
                DENotificationEvent.Sender.SendWarning("InvalidOperationAlertTitle",
                    "InvalidSaveLocationAlertBody", WindowSpawningType.Centered,
                    Vector2.zero, false);
                return;
            }

            var inputFileName = fileNameInputField.text;
            if (!Regex.IsMatch(inputFileName, AlphaNumericAndBasicCharactersPattern))
            {
                // The validation message is only shown here, and nothing in this class hides it
                // again.
                filenameValidationText.SetActive(true);
                return;
            }

            // For example, directory id "docs" and name "story" give "docs/story" followed by the
            // extension for the dialog's file type. This lookup decides whether to overwrite or
            // create.
            var filePath = $"{currentDirectory.id}/{inputFileName}" +
                           $"{DEFileTypeExtensions.GetExtension(fileType)}";

            var nullableFile = currentDirectory.GetFile(filePath);

            DEFile savedFile;
            if (nullableFile.HasValue)
            {
                var existingFile = nullableFile.Value;
                // On overwrite, the filename returned by SaveChanges is used for the window titles
                // below instead of the typed text.
                savedFile = await existingFile.SaveChanges(dataToSave, inputFileName, currentDirectory);
                inputFileName = savedFile.filename;
                saveableWindow?.DidSaveFile();
            }
            else
            {
                var dateString = SaveDataManager.Instance.GetCurrentDateTime().GetAsFormattedString();
                savedFile = new DEFile
                {
                    filename = inputFileName, type = fileType, data = dataToSave,
                    parentDirectoryID = currentDirectory.id,
                    author = SaveDataManager.Instance.GetCurrentUserString(),
                    playerCreated = true, createdDate = dateString,
                    playerCreatedAndSaved = true
                };
                // The directory is read again from storage to count its files. Only new files are
                // limited, so overwriting still works in a full directory.
                var directory = await FileIO.ReadDirectoryFromIDAsync(currentDirectory.id, DEUser.NotSet);

                // When the directory is full, the new file is refused with a warning and the
                // dialog stays open.
                if (directory.fileList.Count >= FileSysConstants.MaxFilesInDirectory)
                {
                    DENotificationEvent.Sender.SendWarning("MaxNumberOfFilesInDirectoryTitle",
                        "MaxNumberOfFilesInDirectoryBody", WindowSpawningType.Centered, Vector2.zero, false);
                    return;
                }
                
                await FileIO.WriteFileOnDirectoryByIDAsync(directory, savedFile, DEOSFileOperationType.FileWritten,
                    -1, DEUser.NotSet, false);
                saveableWindow?.DidSaveFile();
            }

            // This Unity object test is false both when no origin was given and when that window
            // has been destroyed.
            if (originWindowControllerInstance)
            {
                originWindowControllerInstance.gameObject.GetComponent<SoftwareController>()
                    .ConfigureSoftwareFile(savedFile);

                // Storyteller saves cast the pending data to DEStoryteller and update the source
                // code window, which only ConfigureStorytellerSaveDialog sets.
                if (fileType == DEFileType.stp)
                {
                    await originWindowControllerInstance.gameObject.GetComponent<StoryReaderController>()
                        .PopulateWithData((DEStoryteller)dataToSave);

                    var sourceText = await LocalizationUtils.GetLocalizedOSString("OS_StoryTeller_SourceCode");
                    sourceCodeWindowInstance.UpdateWindowTitle(inputFileName + " (" + sourceText + ")");
                    sourceCodeWindowInstance.gameObject.GetComponent<SoftwareController>()
                        .ConfigureSoftwareFile(savedFile);
                }

                originWindowControllerInstance.SetupAndFocusWindow(inputFileName, savedFile.type.GetSoftwareType(),
                    savedFile.GetFilepath());
            }

            // The dialog closes only after a completed save, so every early return above keeps it
            // open.
            windowController.CloseWindow();
        }
        catch (Exception e)
        {
            // Because the method is async void, exceptions are logged here rather than passed to
            // the caller.
            Debug.LogException(e);
        }
        finally
        {
            InputController.Instance.SetVirtualCursorImage(Desktop.DECursor.Default);
        }
    }

    public void OnFileNameInputValueChanged(string value)
    {
        // This keeps Save disabled while the name is empty. It works together with the empty check
        // in OnInputFieldSubmit.
        saveButton.interactable = value != "";
    }

    public void ReceiveMessage(DEThemeEvent deEvent)
    {
        // Each theme event recolors the input field through ApplyTheme.
        ApplyTheme(deEvent.DETheme);
    }
}
