/*
 * Gathers the folder names, file ids and directory ids that the save system and the in-game file
 * system put together into paths. The nested classes hold the ids that belong to one user or mode.
 */
using System.Collections.Generic;

namespace StringConstants
{
    public static class FileSysConstants
    {
        // Folders under Application.persistentDataPath
        public const string GameDataFileSysPath = "FileSys";
        /// <summary>
        /// Same "FileSys" text as FileSysDirectory below, but one sits under persistentDataPath and
        /// the other under Resources.
        /// </summary>
        public const string SaveDataPath = "SaveData";
        public const string DaemonDataFilepath = "DaemonData";
        public const string DeviceSettingsDataFilepath = "DeviceSettings";

        // Folders under each user's FileSys folder
        public const string UserSessionPath = "UserSession";
        public const string FileFlattenerPath = "FileFlattener";
        public const string SketchyDataPath = "SketchyData";
        public const string UserSettingsFilePath = "UserSettings";

        // Folders under Resources
        public const string FileSysDirectory = "FileSys";
        public const string PizarroDialoguePath = "PizarroDialogue";
        public const string NextRoomsDialoguePath = "NextRoomsDialogue";
        public const string RoomiesDialoguePath = "Roomies";
        public const string InteractableDialoguePath = "Interactables";

        // File ids (file names without the .json extension)
        public const string SaveDataFileID = "saveData";
        public const string DaemonDataFileID = "daemonData";
        public const string GlobalConfigFilename = "global-config";
        public const string GeneralSettingsDataFileId = "generalSettings";
        public const string DeviceSettingsDataFileId = "deviceSettings";
        public const string MigrationDataFileID = "migrations";
        public const string UserSessionFileID = "session";
        public const string UserSettingsFileID = "userSettings";
        public const string ChronologEntriesFileID = "chronologEntries";
        public const string ChapterHintsId = "chapterHints";
        public const string GenericDialogueId = "genericDialogue";
        public const string CutsceneDialogueId = "cutsceneDialogue";
        public const string MiscDialogueId = "miscDialogue";

        // Directory ids
        public const string RootDirectory = "root";
        public const string DesktopDirectory = "desktop";
        public const string DefaultDirectory = "documents";
        public const string WasteBinDirectory = "wastebin";

        /// <summary>
        /// A plain integer cap on the number of files a directory may hold.
        /// </summary>
        public const int MaxFilesInDirectory = 100;
        public const string FileFlattenerDefaultName = "flattenedFiles";
        public const string PropertiesTitleLocKey = "Properties_Title";
        /// <summary>
        /// Kept as a formatted string rather than a DateTime, so whether it reads day-first or
        /// month-first depends on the code that parses it.
        /// </summary>
        public const string CanonicalComputerStartDate = "06/01/1998";

        public static class Halibut
        {
            public const string TempleOutsideDirectoryId = "outside";
            /// <summary>
            /// A HashSet gives constant-time membership checks on a filepath; readonly fixes only
            /// the field, not the contents of the set.
            /// </summary>
            public static readonly HashSet<string> CaveStuckRedirectFilepaths = new HashSet<string>
            {
                "desktopExplorer/prologue.folder"
            };
        }

        public static class Maximus
        {
            /// <summary>
            /// Same value as the outer DesktopDirectory; the nested name keeps a separate constant
            /// for this user.
            /// </summary>
            public const string DesktopDirectory = "desktop";
            public const string InventoryFolderId = "inventory";
            public const string InstantPhotosDirectoryId = "instantPhotos";
            public const string CardDeckDirectoryId = "cardDeck";
            public const string InventoryLooseChangeFilename = "looseChange";
        }

        public static class Admin
        {
            public const string TowerStpFilepath = "tower_stp";
            /// <summary>
            /// Unlike most ids here, this is a relative path with a folder and an extension.
            /// </summary>
            public const string desktopExplorerShellFilepath = "desktop_progress/desktopExplorer.nsh";
        }

        public static class GAdmin
        {
            public const string ChessboardFileDirectory = "chessboard";
        }

        public static class SafeMode
        {
            /// <summary>
            /// Safe mode user ids, each the "user" prefix followed by a user's name.
            /// </summary>
            public const string UserAdmin = "userAdmin";
            public const string UserHalibut = "userHalibut";
        }
    }
}
