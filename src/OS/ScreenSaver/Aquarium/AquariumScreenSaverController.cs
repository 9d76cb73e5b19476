/*
 * Adds aquarium sound to the base screen-saver activation: it starts the bubbles sound event and
 * keeps its instance, and asks the MusicManager to play the aquarium background track under the
 * AquariumScreenSaver software type. Deactivation stops that same instance and that software
 * type's track.
 */
using Audio;
using OS.MusicManagement;
using Program;
using StringConstants;
using UnityEngine;
using Random = UnityEngine.Random;

namespace OS.ScreenSaver.Aquarium {

    public class AquariumScreenSaverController : ScreenSaverController {
        
        /// <summary>
        /// Kept from activation so deactivation can stop exactly the bubbles event it started.
        /// </summary>
        private FMOD.Studio.EventInstance currentBubblesEventInstance;
        
        public override void ActivateScreenSaver(){
	        base.ActivateScreenSaver();
	        currentBubblesEventInstance = AudioController.Instance.PlayOneShotEvent(FMODEvents.Instance.nr_aquariumBubbles);
	        
	        DETrackId trackId = FMODEvents.Instance.GetTrackIdByMusicFilename(BGMTrackConstants.nr_aquariumBgm);
    
	        MusicManager.Instance.PlaySoftwareMusicTrack(DESoftwareType.AquariumScreenSaver, trackId, BGMTrackConstants.nr_aquariumBgm);
        }

        public override void DeactivateScreenSaver() {
	        base.DeactivateScreenSaver();
	        AudioController.Instance.StopOneShotEvent(currentBubblesEventInstance);
	        MusicManager.Instance.StopSoftwareTrack(DESoftwareType.AquariumScreenSaver);
        }
    }
}
