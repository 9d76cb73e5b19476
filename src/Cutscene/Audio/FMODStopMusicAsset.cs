/*
 * Timeline clip that silences audio when it starts playing. The asset copies its single flag into
 * the behaviour. On each play, the behaviour either stops all sound through the audio controller
 * or stops only the music manager's current track.
 */
using Audio;
using OS.MusicManagement;
using Progress;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.Audio
{
    public class FMODStopMusicAsset : PlayableAsset
    {
        /// <summary>
        /// When false, the clip stops only the current music track rather than all sound.
        /// </summary>
        [SerializeField]
        private bool stopAllSound;
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<FMODStopMusicBehaviour>.Create(graph);
            var behaviour = playable.GetBehaviour();

            behaviour.StopAllSound = stopAllSound;

            return playable;
        }
    }
    public class FMODStopMusicBehaviour : PlayableBehaviour
    {
        public bool StopAllSound;
        
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (StopAllSound)
            {
                AudioController.Instance.StopAllSound(DEUser.NotSet);
            }
            else
            {
                MusicManager.Instance.StopPlayingCurrentTrack();
            }
        }
    }
}
