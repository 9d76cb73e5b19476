/*
 * Editor-created asset pairing an action container with a file action ID, a one-time flag and a
 * save-data condition type. Two helpers clear the action ID on a stored file or directory and
 * write the record back.
 */
using Cysharp.Threading.Tasks;
using Files;
using Models;
using Progress;
using Progress.Actions;
using UnityEngine;
namespace SODefinitions.FileActions
{
    [CreateAssetMenu(fileName = "FileActionsSO", menuName = "Actions/FileActionsSO", order = 1)]
    public class FileActionsSO : ScriptableObject
    {
        [SerializeField] private SODefinitions.Puzzle.ActionContainer actionContainer;
        [SerializeField] private DEFileActionID fileActionID;
        [SerializeField] private bool isOneTimeExecutable;
        [SerializeField] private SaveDataConditionalType saveDataConditionalType;

        #region Properties
            public SODefinitions.Puzzle.ActionContainer ActionContainer { get => actionContainer; set => actionContainer = value; }
            public DEFileActionID FileActionID { get => fileActionID; set => fileActionID = value; }
            public bool IsOneTimeExecutable { get => isOneTimeExecutable; set => isOneTimeExecutable = value; }
            public SaveDataConditionalType SaveDataConditionalType { get => saveDataConditionalType; set => saveDataConditionalType = value; }
        #endregion

        /// <summary>
        /// This method is async void, so callers cannot await the write or catch its exceptions.
        /// The file is looked up by path with DEUser.NotSet.
        /// </summary>
        public async void DeleteActionIdFromFile(string filepath)
        {
            DEFile file = await FileIO.ReadFileFromFilePath(filepath, DEUser.NotSet);
            file.actionID = null;
            await FileIO.UpdateFileData(file);
        }

        /// <summary>
        /// Unlike the file variant, this returns a UniTask, so callers can await the write, which
        /// is recorded as a FileUpdated operation.
        /// </summary>
        public async UniTask DeleteActionIdFromDirectory(string directoryId)
        {
            DEDirectory directory = await FileIO.ReadDirectoryFromIDAsync(directoryId, DEUser.NotSet);
            directory.actionID = null;
            await FileIO.WriteOnDirectoryAsync(directory, null, Event.DEOSFileOperationType.FileUpdated, DEUser.NotSet);
        }
    }
}
