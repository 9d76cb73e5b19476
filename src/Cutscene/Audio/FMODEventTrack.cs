/*
 * Timeline track type whose clips are FMODEventClipAsset audio clips.
 */
using UnityEngine.Timeline;

namespace Cutscene.Audio
{
    [TrackClipType(typeof(FMODEventClipAsset))]
    public class FMODEventTrack : TrackAsset
    {
    }
}
