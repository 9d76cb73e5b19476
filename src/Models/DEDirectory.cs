/*
 * Models one directory with its metadata and files. It is built either from an id and file list,
 * or by copying a DEDirectoryJsonModel's fields beside an already converted file list. Its path
 * comes from the parent id, and GetDirectoryFile reads the parent to find this folder's own file
 * entry.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Files;
using Newtonsoft.Json;
using Progress;
using SODefinitions.FileActions;

namespace Models
{
    public class DEDirectory
    {
        public string id;
        public string parentDirectoryID;
        public string title;
        public string folderLocKey;
        public string actionID;
        public FileSortType fileSortType;
        public bool showingHiddenFiles;
        public bool disableNavigation;
        public List<DEFile> fileList;
        /// <summary>
        /// Excluded from JSON, so it is never saved and stays null after deserialization unless
        /// code sets it.
        /// </summary>
        [JsonIgnore] public FileActionsSO openActions;

        public DEDirectory(string id, List<DEFile> fileList)
        {
            this.id = id;
            this.fileList = fileList;
        }

        /// <summary>
        /// Copies every metadata field but fileList, which the caller passes already converted;
        /// openActions is left unset.
        /// </summary>
        public DEDirectory(DEDirectoryJsonModel directory, List<DEFile> fileList)
        {
            id = directory.id;
            parentDirectoryID = directory.parentDirectoryID;
            title = directory.title;
            folderLocKey = directory.folderLocKey;
            actionID = directory.actionID;
            fileSortType = directory.fileSortType;
            showingHiddenFiles = directory.showingHiddenFiles;
            disableNavigation = directory.disableNavigation;
            this.fileList = fileList;
        }

        public string GetFilepath()
        {
            // Example: parent "root" and id "docs" give "root/docs" plus the folder extension; a
            // null parent yields a leading slash.
            return parentDirectoryID + "/" + id + DEFileType.folder.GetExtension();
        }

        public DEFile? GetFile(string path)
        {
            // Returns null when no file's path equals path; among duplicates, the first in list
            // order wins.
            return fileList.Where(file => file.GetFilepath() == path).Cast<DEFile?>().FirstOrDefault();
        }

        /// <summary>
        /// Reads the folder file of this directory from its parent directory
        /// </summary>
        public async UniTask<DEFile?> GetDirectoryFile(DEUser customUser = DEUser.NotSet)
        {
            var parentDirectory = await FileIO.ReadDirectoryFromIDAsync(parentDirectoryID, customUser);
            // Null when the parent directory cannot be read or holds no entry at this folder's
            // path.
            return parentDirectory?.GetFile(GetFilepath());
        }

        /// <summary>
        /// Adds a numbered suffix to the filename until no file of the same type shows the same localized name
        /// </summary>
        public async UniTask<string> ValidateUniqueLocalizedFilename(string filename, DEFileType type)
        {
            var localizedFilenames = new HashSet<string>();
            foreach (var file in fileList.Where(file => file.type == type))
            {
                localizedFilenames.Add(await file.GetLocalizedFileName());
            }

            var newFilename = filename;
            var suffix = 1;
            // Example: with "Note" and "Note(1)" taken, it tries "Note(1)" and then settles on
            // "Note(2)"; suffixes always apply to the original name and never stack.
            while (localizedFilenames.Contains(newFilename))
            {
                newFilename = $"{filename}({suffix})";
                suffix += 1;
            }

            return newFilename;
        }
    }
}
