/*
 * Timeline clip asset that stores the sound-effect or music settings for one clip. It copies them
 * into a new FMODEventBehaviour whenever the graph builds a playable.
 */
using Audio;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Cutscene.Audio
{
    public class FMODEventClipAsset : PlayableAsset
    {
        /// <summary>
        /// True makes the behaviour use actionSfx and isInterruptable; false makes it use
        /// musicFilename.
        /// </summary>
        [SerializeField]
        private bool isSFX;
        
        [SerializeField]
        private DEActionSFX actionSfx;
        
        [SerializeField]
        private string musicFilename;
        
        [SerializeField]
        private bool isInterruptable;
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<FMODEventBehaviour>.Create(graph);
            var fmodEventBehaviour = playable.GetBehaviour();
            fmodEventBehaviour.isSFX = isSFX;
            fmodEventBehaviour.actionSfx = actionSfx;
            fmodEventBehaviour.musicFilename = musicFilename;
            fmodEventBehaviour.isInterruptable = isInterruptable;

            return playable;
        }
    }
}
