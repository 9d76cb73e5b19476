/*
 * Replaces the startup command of a shell file: reads the file at filepathToUpdate, sets
 * StartupCommand if its data is a DENosShell, then writes the file back.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using Program.Terminal;
using UnityEngine;
using Windows;

namespace Progress
{
    [System.Serializable]
    public class DENosShellUpdateAction : DEAction
    {
        [SerializeField] private string newStartupCommand;
        [SerializeField] private string filepathToUpdate;
        
        public Actions.DEActionId ActionId => Actions.DEActionId.NosShellUpdate;
        public bool IsDebugIgnorable => false;

        public IEnumerator Execute()
        {
            DEFile shellToUpdate = new DEFile();
            yield return FileIO.ReadFileFromFilePath(filepathToUpdate).ContinueWith(result => shellToUpdate = result).ToCoroutine();

            if(shellToUpdate.data is DENosShell terminalShell)
            {
                terminalShell.StartupCommand = newStartupCommand;
            }

            // The write runs even when the data is not a shell, saving the file as it was read.
            yield return FileIO.UpdateFileData(shellToUpdate).ToCoroutine();
        }
    }
}
