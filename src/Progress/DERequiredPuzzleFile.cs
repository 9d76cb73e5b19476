/*
 * Puzzle file requirement given by file and folder ids; FormerlySerializedAs lets data saved as
 * folderId load into regenerationFolderId.
 */
using System;
using UnityEngine.Serialization;

namespace Progress
{
    [Serializable]
    public struct DERequiredPuzzleFile
    {
        public string requiredFileId;         
        [FormerlySerializedAs("folderId")] public string regenerationFolderId;        
        public bool sourceFolderIsDifferentFromRegenerationFolder;
        public bool verifyFileHasBeenUnlocked;
        public string sourceFolderId;
    }
}
