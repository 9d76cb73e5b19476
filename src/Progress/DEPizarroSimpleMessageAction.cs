/*
 * Sends one or more Pizarro message events of a chosen kind. Unless skipWaitToFinish is set, it
 * then holds the calling coroutine until a dialogue-finished OS event arrives. Execute subscribes
 * to DEOSObserver before sending anything, so a finish event raised while the messages are going
 * out is not missed. ReceiveMessage sets the shared hasFinishedDialogue flag, and Execute polls it
 * once per frame. Once the flag is set, Execute unsubscribes and waits for the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using Event;
using Program;
using Progress.Actions;
using UnityEngine;
using Windows;

namespace Progress
{
    [System.Serializable]
    public class DEPizarroSimpleMessageAction : DEAction, IDESubscriber<DEOSEvent>
    {
        [SerializeField] public string dialogueID;
        [SerializeField] private int spawnCount = 1;
        [SerializeField] private DEPizarroAnimation animation;
        [SerializeField] private bool isBlocking;
        [SerializeField] private PizarroMessageType messageType;
        private bool hasFinishedDialogue;
        
        [SerializeField] private WindowSpawningType windowSpawningType;
        [SerializeField] private Vector2 screenPosition;
        [SerializeField] private DEPizarroMode mode;
        [SerializeField] private bool unskippable;
        [SerializeField] private bool disableReplyButton;
        [SerializeField] private bool shouldSpawnCopy; 
        [SerializeField] private bool skipWaitToFinish;
        [SerializeField] private bool isSpawnMultiple;
        
        public DEActionId ActionId => Actions.DEActionId.PizarroPopup;
        public bool IsDebugIgnorable => true;
        public System.Collections.IEnumerator Execute()
        {
            hasFinishedDialogue = false;

            if (!skipWaitToFinish)
            {
                DEOSObserver.Instance.AddSubscriber(this);
            }

            if (isBlocking)
            {
                // isBlocking overrides the serialized messageType and writes the override back to
                // the field, so it stays in effect for later runs of the same instance.
                messageType = PizarroMessageType.Blocking;
            }
            
            // A spawnCount of 0 or less sends nothing. With waiting enabled, Execute then still
            // waits until some PizarroDialogueFinished event arrives.
            for (int i = 0; i < spawnCount; i++)
            {
                switch (messageType)
                {
                    case PizarroMessageType.Simple:
                        DEPizarroEvent.Sender.SendSimpleMessageEvent(dialogueID, this.animation);
                        break;
                    case PizarroMessageType.Blocking:
                        DEPizarroEvent.Sender.SendBlockingMessageEvent(dialogueID, this.animation,shouldSpawnCopy);
                        break;
                    case PizarroMessageType.Cutscene:
                        DEPizarroEvent.Sender.SendCutsceneMessageEvent(dialogueID, windowSpawningType, screenPosition, animation, mode, unskippable, disableReplyButton, shouldSpawnCopy);
                        break;
                }
            }
            
            if (!skipWaitToFinish)
            {
                while (!hasFinishedDialogue)
                {
                    yield return null;
                }

                DEOSObserver.Instance.DeleteSubscriber(this);
                yield return new WaitForEndOfFrame();
            }
        }
        public void ReceiveMessage(DEOSEvent deEvent)
        {
            // Any PizarroDialogueFinished event counts, whatever dialogue produced it, because the
            // dialogueID is not checked.
            if(deEvent.OSEventType == DEOSEventType.PizarroDialogueFinished)
            {
                hasFinishedDialogue = true;
            }
        }
        private void NamedButton()
        {
             // Starts Execute through DECoroutineRunner instead of returning the enumerator, so
             // the caller does not wait for the dialogue.
             DECoroutineRunner.Run(Execute());
        }
    }
}
