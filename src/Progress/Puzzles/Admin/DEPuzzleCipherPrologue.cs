/*
 * On initialization, puts the encryption instructions image back at
 * downloads/encryptInstructions.img unless it already exists there or FileExistsInWastebin reports
 * it in the wastebin. The method is async void, so the caller does not wait for the checks or the
 * refresh.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using UnityEngine;

namespace Progress.Puzzles.Admin
{
    [CreateAssetMenu(fileName = "A-CipherPrologue", menuName = "DEPuzzle/Admin/CipherPrologue", order = 1)]
    public class DEPuzzleCipherPrologue : DEPuzzle
    {
        public override List<DEUser> User => new() { DEUser.Admin };

        private const string encryptInstructionsFilepath = "downloads/encryptInstructions.img";

        public override async void InitializePuzzle()
        {
            base.InitializePuzzle();
            
            bool isInstructionsInWastebin = await FileIO.FileExistsInWastebin("wastebin/encryptInstructions.img", "downloads");
            bool isInstructionsOnDesktop = await FileIO.FileExists(encryptInstructionsFilepath);

            // If the file is found in either place it is left untouched, which keeps a copy the
            // player moved or deleted from being duplicated.
            if (isInstructionsInWastebin || isInstructionsOnDesktop)
                return;
            
            await FileIO.RefreshFileFromFileSystem("wastebin/encryptInstructions.img", DEUser.Admin, encryptInstructionsFilepath);
        }
    }
}
