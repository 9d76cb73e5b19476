/*
 * Rewrites the Maximus weirdCipher directory so that, when a notepage at weirdCipher/cipherKey.npg
 * is present, it becomes the only entry, authored by System, using a localization key and a fixed
 * size. The directory is written back whether or not a match was found.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using Progress.Actions;
using UnityEngine;

namespace Progress {
    public class WeirdCipherMigration : DEAction
    {
        private const string WEIRDCIPHER_FOLDERID = "weirdCipher";
        private const string CIPHERKEY_FILEPATH = "weirdCipher/cipherKey.npg";
        public DEActionId ActionId { get; }
        public bool IsDebugIgnorable => true;

        public IEnumerator Execute(){
            Models.DEDirectory directory = null;
            yield return FileIO.ReadDirectoryFromIDAsync(WEIRDCIPHER_FOLDERID, DEUser.Maximus).ContinueWith(result => directory = result).ToCoroutine();
            List<DEFile> filesToChange = new();
            // ToList builds a separate list, so the first match stays available after fileList is
            // cleared below.
            filesToChange = directory.fileList.Where(x => x.data is DENotepage && x.GetFilepath() == CIPHERKEY_FILEPATH).ToList();

            if (filesToChange.Any())
            {
                DEFile migratedCipherKeyNpgFile = filesToChange.First();
                migratedCipherKeyNpgFile.author = "System";
                // Clearing and re-adding drops every other file; for example, three entries that
                // include cipherKey.npg leave just that one.
                directory.fileList.Clear();
                directory.fileList.Add(migratedCipherKeyNpgFile);
            }

            foreach (DEFile file in directory.fileList)
            {
                if (file.type != DEFileType.npg) continue;

                if ((file.data is DENotepage notepage) && file.GetFilepath() == CIPHERKEY_FILEPATH)
                {
                    // Plain text is cleared in favor of the localization key, and the note's size
                    // is fixed at 400 by 450.
                    notepage.text = null;
                    notepage.textLocKey = "MAX_weirdCipher_cipherKey";
                    notepage.customWidth = 400;
                    notepage.customHeight = 450;
                }
            }

            // write files
            yield return FileIO.WriteOnProgressDirectoryAsync(directory, WEIRDCIPHER_FOLDERID, null, Event.DEOSFileOperationType.FileWritten, DEUser.Maximus);
        }

    }
}
