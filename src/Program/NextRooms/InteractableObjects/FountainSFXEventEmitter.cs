/*
 * Starts the looping fountain 3D sound at this transform when InitializeEmmiter runs and keeps its
 * instance, which DestroyEmmiter later hands to the audio controller to stop.
 */
using Audio;
using FMOD.Studio;
using Program.NextRooms.Player;
using UnityEngine;

namespace Program.NextRooms.InteractableObjects
{
    public class FountainSFXEventEmitter : MonoBehaviour, INextRoomsAudioEmmiter
    {
        private EventInstance currentFountainEventInstance;

        public void InitializeEmmiter()
        {
            currentFountainEventInstance =
                AudioController.PlayNextRooms3DAudioEvent(FMODEvents.Instance.nr_fountain, transform);
        }

        public void DestroyEmmiter()
        {
            AudioController.Instance.StopOneShotEvent(currentFountainEventInstance);
        }
    }
}
