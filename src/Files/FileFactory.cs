/*
 * Turns JSON directory models into DEDirectory and DEFile objects with typed data, then prepares
 * them for display by loading icon sprites and attaching file actions. Awake fills idToActionMap
 * and hands this instance to FileIO. GeneratePopulatedDirectory filters entries by render flag and
 * deserializes each file's data and cross-type alternatives through ReadFileData.
 * PrepareDirectoryForRender then awaits PrepareFileForRender for every file to load Addressables
 * sprites, and parses "evt_name_id" action strings into entries looked up in idToActionMap. Action
 * lookup relies on that map, so it only resolves entries once Awake has run.
 */
using Cysharp.Threading.Tasks;
using Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OS;
using Program;
using Progress;
using Progress.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using SODefinitions;
using Files.Converter;
using SODefinitions.FileActions;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Files
{
    /// <summary>
    /// Singleton that handles creating populated file and directory instances, so that their filetypes can remain abstract
    /// </summary>
    public class FileFactory : SceneBootstrappable
    {
        /// <summary>
        /// Folder icon definitions; PrepareFileForRender picks its open, locked, security-question
        /// or unlocked sprite from the folder's state, plus one shared dialog sprite.
        /// </summary>
        [SerializeField] private FolderSO folderSO;
        [SerializeField] private IconSO notepageSO;
        [SerializeField] private IconSO storytellerSO;
        [SerializeField] private IconSO imageViewerSO;
        [SerializeField] private IconSO sketchySO;
        [SerializeField] private IconSO entryRestoreSO;
        [SerializeField] private IconSO webSurferSO;
        [SerializeField] private IconSO nextRoomsSO;
        [SerializeField] private IconSO towerSO;
        [SerializeField] private IconSO installerSO;
        /// <summary>
        /// Used for corrupted files and also as the fallback icon for shortcuts whose software type
        /// has no case of its own.
        /// </summary>
        [SerializeField] private IconSO corruptedSO;
        /// <summary>
        /// Supplies a full or an empty icon, chosen from the current contents of the waste bin
        /// directory.
        /// </summary>
        [SerializeField] private WasteBinSO wasteBinSO;
        [SerializeField] private IconSO fileFlattenerSO;
        /// <summary>
        /// Holds one explorer sprite per shortcut software type; its terminal sprite is also reused
        /// for nosShell files.
        /// </summary>
        [SerializeField] private SODefinitions.Icons.ShortcutSO shortcutSO;
        /// <summary>
        /// Pool that SetActionDictionaryEntry searches by FileActionID; an entry here is reachable
        /// from JSON only if its ID is also registered in GenerateActionDictionary.
        /// </summary>
        [SerializeField] private List<FileActionsSO> fileActionsList = default;

        /// <summary>
        /// Bootstrapped only for the Global scene type.
        /// </summary>
        public override DESceneType[] GetTargetScenes()
        {
            return new DESceneType[] { DESceneType.Global };
        }

        /// <summary>
        /// Nothing to await here: the action map and the FileIO hookup are set up in Awake instead.
        /// </summary>
        public override UniTask Initialize()
        {
            return UniTask.CompletedTask;
        }

        #region Actions SO Mapping

        /// <summary>
        /// Keys are the exact strings passed to SetActionDictionaryEntry, and the third segment of
        /// a JSON action ID is looked up against them case-sensitively.
        /// </summary>
        private readonly Dictionary<string, SODefinitions.FileActions.FileActionsSO> idToActionMap =
            new Dictionary<string, SODefinitions.FileActions.FileActionsSO>();

        /// <summary>
        /// The map is built first, so it is already filled by the time FileIO receives this
        /// instance.
        /// </summary>
        private void Awake()
        {
            GenerateActionDictionary();
            FileIO.Initialize(this);
        }

        /// <summary>
        /// Each key must parse case-insensitively to a DEFileActionID name and have a matching
        /// entry in fileActionsList; otherwise it gets no mapping and lookups for it return null.
        /// </summary>
        private void GenerateActionDictionary()
        {
            SetActionDictionaryEntry("fleetingfaceupdate");
            SetActionDictionaryEntry("paxfleetingfaceupdate");
            SetActionDictionaryEntry("paxfleetingfacegone");
            SetActionDictionaryEntry("p1blockedentrance");
            SetActionDictionaryEntry("setreaddereadme");
            SetActionDictionaryEntry("prologueopenwarning");
            SetActionDictionaryEntry("p9hanoifourthquestion");
            SetActionDictionaryEntry("templeendlookingback");
        }

        #endregion

        /// <summary>
        /// Creates a DE directory (and its containing files) using DE data types instead of json types
        /// </summary>
        public DEDirectory GeneratePopulatedDirectory(DEDirectoryJsonModel directory)
        {
            //convert the DE json object into a DE file, using the fileType to convert the generic object into the specific data type
            List<DEFile> directoryFiles = new List<DEFile>();
            // A file is kept when it has no render flag, when its flag is something other than
            // "dev", "qa" or a "PER_" name, when it is "dev" or "qa" and the build is dev or QA,
            // or when it is a "PER_" flag that persistence says to render. For example, "qa" in a
            // release build is skipped, while "PER_x" is kept only if
            // ShouldRenderBasedOnPersistence returns true for it.
            foreach (DEFileJsonModel file in directory.fileList)
            {
                //Skip files flagged for dev/qa outside of dev/qa builds, and files whose persistence flag isn't satisfied
                if (file.renderFlag is null || ((file.renderFlag is not ("dev" or "qa") || Utils.DEBuildConfig.IsBuildDevOrQa()) &&
                    (!file.renderFlag.StartsWith("PER_") || Utils.DesktopExplorerUtils.ShouldRenderBasedOnPersistence(file.renderFlag))))
                {
                    // Returns null for unknown types; such a file is still added, just without
                    // data.
                    DEFileData fileData = ReadFileData(file.type, file.data);
                    // The alternative-type entries and the base fallback are deserialized with the
                    // same per-type rules as the main data; DEFileConverter later searches them
                    // when a file changes type.
                    List<DECrossTypeData> crossTypeList = PrepareCrossFileData(file);
                    DECrossTypeData defaultCrossTypeData = PrepareDefaultCrossFileData(file);
                        
                    var fileToAdd = new DEFile(file, fileData, defaultCrossTypeData, crossTypeList);

                    // The data object needs a back-reference to its owning file, which can only be
                    // set once the DEFile has been built from that data.
                    if (fileData != null)
                    {
                        fileData.file = fileToAdd;
                    }
                    directoryFiles.Add(fileToAdd);
                }
            }

            return new DEDirectory(directory, directoryFiles);
        }

        /// <summary>
        /// Creates a DE directory (and its containing files) using DE data types instead of json types
        /// This one does not call DesktopExplorerUtils.ShouldRenderBasedOnPersistence for maximum performance
        /// </summary>
        public DEDirectory GeneratePopulatedDirectory(DEDirectoryJsonModel directory, bool isBuildDevOrQa, HashSet<string> satisfiedPersistenceFlags)
        {
            //convert the DE json object into a DE file, using the fileType to convert the generic object into the specific data type
            List<DEFile> directoryFiles = new List<DEFile>();
            // Applies the same filter as the overload above, but the caller supplies the build
            // check and the set of satisfied persistence flags, so each file costs a bool test and
            // a hash lookup. For example, with a set holding only "PER_a", a file flagged "PER_a"
            // is kept and one flagged "PER_b" is skipped.
            foreach (DEFileJsonModel file in directory.fileList)
            {
                //Skip files flagged for dev/qa outside of dev/qa builds, and files whose persistence flag isn't satisfied
                if (file.renderFlag is null || ((file.renderFlag is not ("dev" or "qa") || isBuildDevOrQa) &&
                    (!file.renderFlag.StartsWith("PER_") || satisfiedPersistenceFlags.Contains(file.renderFlag))))
                {
                    DEFileData fileData = ReadFileData(file.type, file.data);
                    List<DECrossTypeData> crossTypeList = PrepareCrossFileData(file);
                    DECrossTypeData defaultCrossTypeData = PrepareDefaultCrossFileData(file);
                        
                    DEFile fileToAdd = new DEFile(file, fileData, defaultCrossTypeData, crossTypeList);

                    if (fileData != null)
                    {
                        fileData.file = fileToAdd;
                    }
                    directoryFiles.Add(fileToAdd);
                }
            }

            return new DEDirectory(directory, directoryFiles);
        }

        /// <summary>
        /// Prepares a directory to have its data able to be rendered.
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public async Task<DEDirectory> PrepareDirectoryForRender(DEDirectory directory)
        {
            // Parse through the different files
            for (int i = 0; i < directory.fileList.Count; i++)
            {
                // DEFile is a value type here (it is unwrapped with .Value), so file is a local
                // copy; the list entry only changes through the assignment below or through its
                // shared data object.
                DEFile file = directory.fileList[i];
                DEFile? result = await PrepareFileForRender(file);
                // Files whose data is null stay in the list as they are and get no actions.
                if (result != null && result.Value.data != null)
                {
                    // Writes the configured copy back, then repoints data.file at it, since the
                    // back-reference still holds the copy from construction time.
                    directory.fileList[i] = result.Value;
                    directory.fileList[i].data.file = directory.fileList[i];

                    if (!string.IsNullOrEmpty(file.actionID))
                    {
                        // Actions are attached to file.data, which is a reference shared with the
                        // list entry, so they still reach it even though file itself is a copy. A
                        // malformed actionID throws from ExtractActionIDParts.
                        SetFileAction(ref file);
                    }
                }
            }

            // Directories only respond to the "onopen" action name; see SetDirectoryAction.
            if (!string.IsNullOrEmpty(directory.actionID))
            {
                SetDirectoryAction(ref directory);
            }

            return directory;
        }

        /// <summary>
        /// Turns the generic json into data able to be interpreted by the DE
        /// </summary>
        private DEFileData ReadFileData(DEFileType fileType, object fileData)
        {
            // Two styles are used: some types convert the JObject directly, while others
            // round-trip through a string so that a custom converter handles them. The direct
            // casts require fileData to be a JObject. Corrupted ignores fileData entirely, and
            // unknown or unlisted types log a warning and return null.
            switch (fileType)
            {
                case DEFileType.npg:
                    return ((JObject) fileData).ToObject<DENotepage>();
                case DEFileType.stp:
                    return JsonConvert.DeserializeObject<DEStoryteller>(fileData.ToString(), new DEStoryTellerConverter());
                case DEFileType.folder:
                    return JsonConvert.DeserializeObject<DEFolder>(fileData.ToString(), new DEFolderConverter());
                case DEFileType.img:
                    return JsonConvert.DeserializeObject<DEImage>(fileData.ToString(), new DEImageConverter());
                case DEFileType.res:
                    return ((JObject) fileData).ToObject<DEEntryRestore>();
                case DEFileType.browser:
                    return ((JObject) fileData).ToObject<DEBrowser>();
                case DEFileType.mall:
                    return JsonConvert.DeserializeObject<DEMall>(fileData.ToString(), new DENextRoomsConverter());
                case DEFileType.installer:
                    return JsonConvert.DeserializeObject<DEInstaller>(fileData.ToString(), new DEInstallerConverter());
                case DEFileType.corrupted:
                    return new DECorruptedFile();
                case DEFileType.wastebin:
                    return ((JObject) fileData).ToObject<DEWasteBin>();
                case DEFileType.cmp:
                    return ((JObject) fileData).ToObject<DEFileFlattener>();
                case DEFileType.skt:
                    return JsonConvert.DeserializeObject<DESketchy>(fileData.ToString(), new DESketchyConverter());
                case DEFileType.shortcut:
                    return JsonConvert.DeserializeObject<DEShortcut>(fileData.ToString(), new DEShortcutConverter());
                case DEFileType.nosShell:
                    return JsonConvert.DeserializeObject<DENosShell>(fileData.ToString(), new DENosShellConverter());
                case DEFileType.unknown:
                default:
                    Debug.LogWarning($"Unable to populate DEFileData with file {fileData} of type {fileType}");
                    return null;
            }
        }

        /// <summary>
        /// Chooses an explorer sprite and usually a dialog sprite for the file's type, awaiting
        /// each Addressables load one after another. Mall, wastebin, cmp, shortcut and nosShell
        /// load no dialog sprite, so null is passed for it. The same file value is always returned,
        /// never null, so callers have to check data themselves.
        /// </summary>
        public async UniTask<DEFile?> PrepareFileForRender(DEFile file)
        {
            Sprite explorerSprite = null;
            Sprite dialogSprite = null;

            switch (file.type)
            {
                case DEFileType.npg:
                    explorerSprite = await Addressables.LoadAssetAsync<Sprite>(notepageSO.ExplorerIconSpriteRef).Task;
                    dialogSprite = await Addressables.LoadAssetAsync<Sprite>(notepageSO.DialogIconSpriteRef).Task;
                    
                    break;
                case DEFileType.stp:
                    // Any icon state without a case throws ArgumentOutOfRangeException.
                    switch (file.iconState)
                    {
                        case DEIconState.Normal:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(storytellerSO.ExplorerIconSpriteRef).Task;
                            break;
                        case DEIconState.Glitched:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(storytellerSO.GlitchedSpriteRef).Task;
                            break;
                        case DEIconState.Corrupted:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(storytellerSO.CorruptedSpriteRef).Task;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    dialogSprite = await Addressables.LoadAssetAsync<Sprite>(storytellerSO.DialogIconSpriteRef).Task;

                    break;
                case DEFileType.folder:
                    // If data is not a DEFolder, the as-cast yields null and reading state throws.
                    DEFolder folder = file.data as DEFolder;
                    switch ((folder).state)
                    {
                        case FolderState.Open:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(folderSO.ExplorerIconSpriteRef).Task;
                            break;

                        case FolderState.Locked:
                            // Locked folders that ask a security question get their own icon
                            // instead of the plain lock.
                            explorerSprite = folder.isSecurityQuestion
                                ? await Addressables.LoadAssetAsync<Sprite>(folderSO.SecurityQuestionSpriteRef).Task
                                : await Addressables.LoadAssetAsync<Sprite>(folderSO.LockedSpriteRef).Task;
                            break;

                        case FolderState.Unlocked:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(folderSO.UnlockedSpriteRef).Task;
                            break;
                        // States not listed above fall back to the open-folder icon.
                        default:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(folderSO.ExplorerIconSpriteRef).Task;
                            break;
                    }
                    
                    dialogSprite = await Addressables.LoadAssetAsync<Sprite>(folderSO.DialogIconSpriteRef).Task;

                    break;
                case DEFileType.img:
                    switch (file.iconState)
                    {
                        case DEIconState.Normal:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(imageViewerSO.ExplorerIconSpriteRef).Task;
                            break;
                        case DEIconState.Glitched:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(imageViewerSO.GlitchedSpriteRef).Task;
                            break;
                        case DEIconState.Corrupted:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(imageViewerSO.CorruptedSpriteRef).Task;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    dialogSprite = await Addressables.LoadAssetAsync<Sprite>(imageViewerSO.DialogIconSpriteRef).Task;

                    break;
                case DEFileType.res:
                    // Entry restore files have no glitched sprite, so a file with
                    // DEIconState.Glitched throws here.
                    switch (file.iconState)
                    {
                        case DEIconState.Normal:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(entryRestoreSO.ExplorerIconSpriteRef).Task;
                            break;
                        case DEIconState.Corrupted:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(entryRestoreSO.CorruptedSpriteRef).Task;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    dialogSprite = await Addressables.LoadAssetAsync<Sprite>(entryRestoreSO.DialogIconSpriteRef).Task;

                    break;
                case DEFileType.browser:
                    explorerSprite = await Addressables.LoadAssetAsync<Sprite>(webSurferSO.ExplorerIconSpriteRef).Task;
                    dialogSprite = await Addressables.LoadAssetAsync<Sprite>(webSurferSO.DialogIconSpriteRef).Task;

                    break;
                case DEFileType.mall:
                    explorerSprite = await Addressables.LoadAssetAsync<Sprite>(nextRoomsSO.ExplorerIconSpriteRef).Task;

                    break;
                case DEFileType.installer:
                    explorerSprite = await Addressables.LoadAssetAsync<Sprite>(installerSO.ExplorerIconSpriteRef).Task;
                    dialogSprite = await Addressables.LoadAssetAsync<Sprite>(installerSO.DialogIconSpriteRef).Task;

                    break;
                case DEFileType.corrupted:
                    explorerSprite = await Addressables.LoadAssetAsync<Sprite>(corruptedSO.ExplorerIconSpriteRef).Task;
                    dialogSprite = await Addressables.LoadAssetAsync<Sprite>(corruptedSO.DialogIconSpriteRef).Task;
                    
                    break;
                case DEFileType.wastebin:
                    // The icon reflects the bin's live contents: one or more files in
                    // WasteBinDirectory gives the full icon, and zero gives the empty one. The
                    // directory is read as DEUser.NotSet.
                    if ((await FileIO.ReadDirectoryFromIDAsync(StringConstants.FileSysConstants.WasteBinDirectory, DEUser.NotSet)).fileList.Count > 0)
                    {
                        explorerSprite = await Addressables.LoadAssetAsync<Sprite>(wasteBinSO.FullIconSpriteRef).Task;
                    }
                    else
                    {
                        explorerSprite = await Addressables.LoadAssetAsync<Sprite>(wasteBinSO.EmptyIconSpriteRef).Task;
                    }
                    
                    break;
                case DEFileType.cmp:
                    explorerSprite = await Addressables.LoadAssetAsync<Sprite>(fileFlattenerSO.ExplorerIconSpriteRef).Task;
                    
                    break;
                case DEFileType.skt:
                    explorerSprite = await Addressables.LoadAssetAsync<Sprite>(sketchySO.ExplorerIconSpriteRef).Task;
                    dialogSprite = await Addressables.LoadAssetAsync<Sprite>(sketchySO.DialogIconSpriteRef).Task;
                    
                    break;
                case DEFileType.shortcut:
                    DEShortcut shortcutData = file.data as DEShortcut;

                    // Without shortcut data both sprites stay null; ConfigureFile below is skipped
                    // too if data itself is null.
                    if (shortcutData == null)
                    {
                        Debug.LogWarning("DEShortcut data not found for file " + file.filename);
                        break;
                    }

                    switch (shortcutData.shortcutSoftware)
                    {
                        case DESoftwareType.Terminal:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(shortcutSO.ExplorerTerminalSpriteRef).Task;
                            break;
                        case DESoftwareType.MineSniffer:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(shortcutSO.ExplorerMineSnifferSpriteRef).Task;
                            break;
                        case DESoftwareType.SlowSpace:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(shortcutSO.ExplorerSlowSpaceSpriteRef).Task;
                            break;
                        case DESoftwareType.PlaytestFeedbackForm:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(shortcutSO.ExplorerPlaytestFeedbackSpriteRef).Task;
                            break;
                        case DESoftwareType.WasteBin:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(shortcutSO.WastebinSpriteRef).Task;
                            break;
                        case DESoftwareType.MaxDesktop:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(shortcutSO.MaxDesktopSpriteRef).Task;
                            break;
                        case DESoftwareType.HalibutDesktop:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(shortcutSO.HalibutDesktopSpriteRef).Task;
                            break;
                        case DESoftwareType.AdminDesktop:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(shortcutSO.AdminDesktopSpriteRef).Task;
                            break;
                        case DESoftwareType.SafeModeFSS:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(shortcutSO.NextRoomsSpriteRef).Task;
                            break;
                        // Unrecognized software types show the corrupted icon.
                        default:
                            explorerSprite = await Addressables.LoadAssetAsync<Sprite>(corruptedSO.ExplorerIconSpriteRef).Task;
                            break;
                    }

                    break;
                case DEFileType.nosShell:
                    explorerSprite = await Addressables.LoadAssetAsync<Sprite>(shortcutSO.ExplorerTerminalSpriteRef).Task;

                    break;

                case DEFileType.unknown:
                default:
                    // Unknown types keep both sprites null but still reach ConfigureFile if they
                    // have data.
                    Debug.LogWarning($"Unable to populate DEFileData with file {file.filename} of type {file.type}");
                    break;
            }

            // Skipped when data is null, which happens for types that ReadFileData could not
            // deserialize.
            file.data?.ConfigureFile(explorerSprite, dialogSprite);

            // The caller has to store this returned copy, since changes to the struct do not reach
            // any list on their own.
            return file;
        }

        /// <summary>
        /// Prepares the crossTypeData List into DEFileData for later unpacking
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private List<DECrossTypeData> PrepareCrossFileData(DEFileJsonModel file)
        {
            // Null input yields an empty list rather than null, so later code can add and remove
            // entries without a null check. An entry of unknown type keeps its type and name but
            // has null data.
            if (file.crossTypeData != null)
            {
                var query = from crossTypeData in file.crossTypeData
                    select new DECrossTypeData
                    {
                        type = crossTypeData.type,
                        fileName = crossTypeData.fileName,
                        data = ReadFileData(crossTypeData.type, crossTypeData.data)
                    };
                // ToList runs the query now, so every ReadFileData call happens here instead of on
                // each later enumeration.
                return query.ToList();
            }

            return new List<DECrossTypeData>();
        }

        /// <summary>
        /// Prepares the baseCrossFileType data into DEFileData for later unpacking
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private DECrossTypeData PrepareDefaultCrossFileData(DEFileJsonModel file)
        {
            // Returns null when there is no base entry; DEFileConverter checks for null before
            // using it.
            if (file.baseCrossTypeData != null)
            {
                return new DECrossTypeData
                {
                    type = file.baseCrossTypeData.type,
                    fileName = file.baseCrossTypeData.fileName,
                    data = ReadFileData(file.baseCrossTypeData.type, file.baseCrossTypeData.data)
                };
            }

            return null;
        }

        /// <summary>
        /// Finds if the directory has an associated action ID, and finds it in the dictionary if it does
        /// </summary>
        /// <param name="directory"></param>
        private void SetDirectoryAction(ref DEDirectory directory)
        {
            (string actionName, string actionID) = ExtractActionIDParts(directory.actionID, directory.id);

            // Any other action name is silently ignored for directories.
            if (actionName == "onopen")
            {
                directory.openActions = GetFileActions(actionID);
            }
        }

        /// <summary>
        /// Finds if the file has an associated action ID, and finds it in the dictionary if it does
        /// </summary>
        /// <param name="file"></param>
        private void SetFileAction(ref DEFile file)
        {
            // Parse the action ID into its parts
            (string actionName, string actionID) = ExtractActionIDParts(file.actionID, file.filename);

            // Names are matched case-sensitively, and unrecognized ones are ignored.
            // GetFileActions can return null, which is passed straight on to the setter.
            switch (actionName)
            {
                case "onclose":
                    file.data.SetCloseActions(GetFileActions(actionID));
                    break;

                case "onopen":
                    file.data.SetOpenActions(GetFileActions(actionID));
                    break;

                case "onpwdialog":
                    file.data.SetPasswordDialogActions(GetFileActions(actionID));
                    break;
            }
        }

        /// <summary>
        /// Validates the action ID and parses it into its two parts
        /// </summary>
        /// <param name="actionID">The action ID string defined in the JSON</param>
        /// <param name="filename">The file name of the file containing the action ID string</param>
        /// <returns>The action ID parsed into (actionName, actionID)</returns>
        private (string, string) ExtractActionIDParts(string actionID, string filename)
        {
            // For example, "evt_onopen_fleetingfaceupdate" yields ("onopen",
            // "fleetingfaceupdate"). "evt_onopen" has two parts and throws, and so does
            // "evt_onopen_a_b" with four parts, so neither segment may contain an underscore. A
            // null actionID fails before any check, because Split is called on it.
            string[] actionIDParts = actionID.Split('_');
            if (actionIDParts.Length != 3 || actionIDParts[0] != "evt")
            {
                throw new Exception("actionID " + actionID + " for file " + filename + " does not follow the correct actionID formatting");
            }

            return (actionIDParts[1], actionIDParts[2]);
        }

        /// <summary>
        /// Determines the file actions to apply to a folders contents, or to a file when its opened/closed
        /// </summary>
        private SODefinitions.FileActions.FileActionsSO GetFileActions(string actionName)
        {
            // Looks up the third segment of the action ID; a miss logs a warning and returns null
            // instead of throwing.
            if (idToActionMap.TryGetValue(actionName, out SODefinitions.FileActions.FileActionsSO action))
            {
                return action;
            }
            
            Debug.LogWarning("Unable to find mapped ActionID " + actionName);
            return null;
        }

        /// <summary>
        /// Adds a mapping to the <see cref="idToActionMap"/>
        /// </summary>
        private void AddMapping(string actionName, SODefinitions.FileActions.FileActionsSO action)
        {
            // Uses the indexer, so registering a name twice replaces the earlier mapping instead
            // of throwing.
            idToActionMap[actionName] = action;
        }


        private void SetActionDictionaryEntry(string actionID)
        {
            // A failed parse only logs a warning; parsedActionID then holds the enum's default
            // value and the search below still runs.
            if (!Enum.TryParse(actionID, true, out DEFileActionID parsedActionID))
            {
                Debug.LogWarning("Couldn't find DEActionID " + actionID);
            }

            // Takes the first matching entry, so when several SOs share one FileActionID, the
            // earlier one in fileActionsList wins.
            var actionSO = fileActionsList.FirstOrDefault(action => action.FileActionID == parsedActionID);
            // Relies on the implicit bool conversion of the asset reference, which is false when
            // FirstOrDefault found no match.
            if (actionSO)
            {
                AddMapping(actionID, actionSO);
            }
        }
    }
}
