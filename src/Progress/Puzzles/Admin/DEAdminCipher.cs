/*
 * On puzzle setup, restores the Maximus cipher key file if it is missing. Unless the
 * A_CipherPrologue puzzle is already cleared, it also sends a nudge message after a one-second
 * delay. Both tasks run without being awaited, so InitializePuzzle returns before either finishes.
 * The nudge shows the first message only on the first visit, tracked by a flag in the tower
 * persistence repository, and the second message after that.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using Program;
using Progress.SaveData.Tower;
using UnityEngine;

namespace Progress.Puzzles.Admin
{
    [CreateAssetMenu(fileName = "M-AdminCipher", menuName = "DEPuzzle/Max/M-AdminCipher", order = 1)]
    public class DEAdminCipher : DEPuzzle
    {
        public override List<DEUser> User => new() { DEUser.Maximus };

        private readonly string hiddeFileNudge1Id = "MAX_AdminCipher_HiddenFileNudge1";
        private readonly string hiddeFileNudge2Id = "MAX_AdminCipher_HiddenFileNudge2";

        private readonly string cipherKeyFilepath = "weirdCipher/cipherKey.npg";
        
        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            // The restore runs before the cleared check, so it happens even when the early return
            // below skips the nudge.
            RestoreCipherKey().Forget();

            if (SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.A_CipherPrologue))
                return;

            SendPizarroNudge().Forget();
        }

        private async UniTask RestoreCipherKey()
        {
            bool isCipherKeyAvailable = await FileIO.FileExists(cipherKeyFilepath, DEUser.Maximus);
            if (isCipherKeyAvailable is true)
                return;
            
            // Only a missing key is refreshed; the FileSystemReload event lets listeners pick up
            // the restored file.
            await FileIO.RefreshFileFromFileSystem(cipherKeyFilepath, DEUser.Maximus);
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileSystemReload));
        }

        private async UniTask SendPizarroNudge()
        {
            await UniTask.Delay(TimeSpan.FromSeconds(1));
            if (TowerPersistenceRepository.Instance.GetHasSeenPizarroNudgeAdminCipher() is false)
            {
                DEPizarroEvent.Sender.SendSimpleMessageEvent(hiddeFileNudge1Id, DEPizarroAnimation.Surprised);
                // The flag is set right after the first message, so every later initialization
                // takes the else branch.
                TowerPersistenceRepository.Instance.SetHasSeenPizarroNudgeAdminCipher(true);
            }
            else
            {
                DEPizarroEvent.Sender.SendSimpleMessageEvent(hiddeFileNudge2Id, DEPizarroAnimation.Suspicious);
            }
        }
    }
}
