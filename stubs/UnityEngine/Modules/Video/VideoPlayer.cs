// Stand-in for UnityEngine.Video.VideoPlayer: a 'video' of fixed length that plays over the stand-in player loop's time and raises loopPointReached at its end; no picture or sound.
using System.IO;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public string url { get; set; }
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }
        public double time { get; set; }
        /// <summary>Clips are not loaded: every video lasts three seconds.</summary>
        public double length => 3.0;

        public void Prepare() => isPrepared = true;

        public void Play()
        {
            isPrepared = true;
            isPlaying = true;
            LoopTicker.Ensure(this, Tick);
        }

        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        bool Tick()
        {
            if (this == null || !isPlaying) return false;
            if (!isActiveAndEnabled) return true;
            // A url naming a local file that is not there cannot be opened.
            if (!string.IsNullOrEmpty(url) && !url.Contains("://") && !File.Exists(url))
            {
                isPlaying = false;
                errorReceived?.Invoke(this, "Cannot read file: " + url);
                return false;
            }
            time += Time.deltaTime;
            if (time < length) return true;
            if (isLooping) time -= length;
            else { isPlaying = false; time = length; }
            loopPointReached?.Invoke(this);
            return isPlaying;
        }
    }
}
