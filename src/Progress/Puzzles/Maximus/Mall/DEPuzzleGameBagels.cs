/*
 * Sends a Pizarro message with the Mischevious animation whenever a Mall window opens, listening
 * to window events between InitializePuzzle and OnDestroy. It defines no dialogues or completion
 * steps of its own.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using OS.Daemon;
using Program;
using Windows;
using Program.Pizarro;
using UnityEngine;
using Utils;
using UnityEngine.Rendering;
using System;

namespace Progress.Puzzles.Maximus.Mall
{
    [CreateAssetMenu(fileName = "M-XNextRoomsGameBagels", menuName = "DEPuzzle/Max/M-XNextRoomsGameBagels", order = 1)]
    public class DEPuzzleGameBagels : DEPuzzle, IDESubscriber<DEWindowEvent>
    {
        private readonly string gameBagelsDialogueId = "Max_GameBagels_Start";


        public override List<DEUser> User => new() { DEUser.Maximus };

        public override void InitializePuzzle()
        {
            base.InitializePuzzle();
            DEWindowObserver.Instance.AddSubscriber(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            DEWindowObserver.Instance.DeleteSubscriber(this);
        }

        public void ReceiveMessage(DEWindowEvent windowEvent)
        {
            // The message fires on each Mall open event, not just the first, because no field
            // records that it was already sent.
            if (windowEvent.SoftwareType == DESoftwareType.Mall && windowEvent.WindowEventType == DEWindowEventType.WindowOpen)
            {
                DEPizarroEvent.Sender.SendSimpleMessageEvent(gameBagelsDialogueId, DEPizarroAnimation.Mischevious);
            }
        }

    }
}
