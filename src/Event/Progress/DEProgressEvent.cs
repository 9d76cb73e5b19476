/*
 * A puzzle-progress message sent to DEProgressObserver.Instance through Sender. The constructor is
 * private, but both fields are public and writable after construction.
 */
using Progress.Puzzles;


namespace Event.Progress
{
    public class DEProgressEvent: DEEvent
    {

        public DEPuzzleId PuzzleId; 
        public DEProgressEventType Type;
        private DEProgressEvent(DEProgressEventType type, DEPuzzleId puzzleId)
        {
            Type = type;
            PuzzleId = puzzleId;
        }

        public static class Sender
        {
            public static void SendPuzzleStartedEvent(DEPuzzleId puzzleId)
            {
                DEProgressObserver.Instance.SendMessage(new DEProgressEvent(DEProgressEventType.PuzzleStarted, puzzleId));
                // Starting a puzzle also fires a track trigger event, after the progress message
                // has been sent. The completion and new-user senders do not.
                DETrackTriggerEvent.Sender.SendTrackTriggerEvent();
            }

            public static void SendPuzzleCompletedEvent(DEPuzzleId puzzleId)
            {
                DEProgressObserver.Instance.SendMessage(new DEProgressEvent(DEProgressEventType.PuzzleCompleted, puzzleId));
            }

            public static void SendNewUserEvent()
            {
                // New-user events take no puzzle argument and carry DEPuzzleId.PXUnknown.
                DEProgressObserver.Instance.SendMessage(new DEProgressEvent(DEProgressEventType.NewUser, DEPuzzleId.PXUnknown));
            }
        }
    }
}
