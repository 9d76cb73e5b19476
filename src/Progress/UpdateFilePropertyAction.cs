/*
 * Reads the file at the serialized path as the serialized user and stores the result in a local
 * once the read completes. The coroutine ends after that read.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using Progress.Actions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Progress {
    public class UpdateFilePropertyAction : DEAction
    {
        [SerializeField] private string filePath;
        [SerializeField] private string propertyName;
        [SerializeField] private string propertyValue;
        [SerializeField] private DEUser user;
        public DEActionId ActionId => DEActionId.UpdateFileProperty;
        public bool IsDebugIgnorable => true;

        public IEnumerator Execute(){
            DEFile fileToUpdate = default;
            // Yielding the converted task keeps the coroutine alive until the read finishes.
            yield return FileIO.ReadFileFromFilePath(filePath, user).ContinueWith(result => fileToUpdate = result).ToCoroutine();
        }
    }
}
