/*
 * Publishes image viewer notifications through the DEImageViewerObserver instance: either that a
 * shake image was revealed, or that the set of masked color lens labels changed.
 */
using System.Collections.Generic;
using Models;

namespace Event
{
    public class DEImageViewerEvent : Event.DEEvent
    {
        public DEImageViewerEventType ImageViewerEventType;
        public List<DEColorLensMaskedLabel> UpdatedMaskedLabels;

        public DEImageViewerEvent(DEImageViewerEventType imageViewerEventType, List<Models.DEColorLensMaskedLabel> updatedMaskedLabels)
        {
            ImageViewerEventType = imageViewerEventType;
            UpdatedMaskedLabels = updatedMaskedLabels;
        }

        //Sender object class - use this class to notify all subscribers about a new received signal.
        //To use, call DEImageViewerEvent.Sender.NotifyNameOfSignalReceived
        public static class Sender
        {
            public static void SendShakeImageRevealedEvent()
            {
                // The shake reveal carries no labels, so UpdatedMaskedLabels is null for this
                // event type and subscribers must check the type before reading the list.
                DEImageViewerObserver.Instance.SendMessage(new DEImageViewerEvent(DEImageViewerEventType.ShakeImageRevealed, null));
            }

            public static void SendMaskedLabelChangesEvent(List<DEColorLensMaskedLabel> maskedLabels)
            {
                // The caller's list instance is stored as is, so later changes to it by the caller
                // are visible through the event.
                DEImageViewerObserver.Instance.SendMessage(new DEImageViewerEvent(DEImageViewerEventType.MaskedLabelChanges, maskedLabels));
            }
        }
        
    }
}
