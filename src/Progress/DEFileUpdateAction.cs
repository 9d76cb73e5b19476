/*
 * Renames a file and sets its icon state, converting it to another file type when
 * optionalExtension names one. It reads the file, changes its name and icon, may rebuild it
 * through DEFileConverter, and writes it back with FileIO.UpdateFileWithRename at the same path.
 * All of this uses the default user filesystem.
 */
using Cysharp.Threading.Tasks;
using Files;
using Models;
using System;
using System.Collections;
using UnityEngine;

namespace Progress
{
    [System.Serializable]
    public class DEFileUpdateAction : DEAction
    {
        [SerializeField]
        public string newFileName;

        [SerializeField]
        public string renameFilepath;

        [SerializeField]
        public string optionalExtension;

        [SerializeField]
        public DEIconState updatedIconState;

        public Actions.DEActionId ActionId => Actions.DEActionId.FileUpdate;

        public bool IsDebugIgnorable => false;

        public IEnumerator Execute()
        {
            DEFile fileToRename = default;
            yield return FileIO.ReadFileFromFilePath(this.renameFilepath, DEUser.NotSet)
                .ContinueWith((result) =>
                {
                    return fileToRename = result;
                })
                .ToCoroutine();

            // Set the values to the updated file
            fileToRename.filename = this.newFileName;
            fileToRename.iconState = this.updatedIconState;

            // Convert file and its inner data
            if (Enum.TryParse(optionalExtension, out DEFileType parsedType) && parsedType != fileToRename.type)
            {
                // The converter receives the already renamed file together with newFileName and
                // returns a new object, which replaces the local one.
                fileToRename = DEFileConverter.ConvertFile(parsedType, this.newFileName, fileToRename);
            }

            yield return FileIO.UpdateFileWithRename(fileToRename, this.renameFilepath, false, false, false)
                .ToCoroutine();
        }
    }
}
