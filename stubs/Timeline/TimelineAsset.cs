// Stand-in for UnityEngine.Timeline: a TimelineAsset of tracks holding clips, which builds the graph the PlayableDirector stand-in plays.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// Only None is defined, unlike Unity's ClipCaps, which also has flags such as Looping,
    /// Extrapolation, ClipIn, SpeedMultiplier and Blending.
    /// </summary>
    [Flags]
    public enum ClipCaps { None = 0 }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;
        public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;
        public TrackBindingTypeAttribute(Type type) { this.type = type; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
        public Color color { get; }
    }

    public class TimelineClip
    {
        public TrackAsset parentTrack { get; internal set; }
        public Object asset { get; set; }
        public string displayName { get; set; }
        public double start { get; set; }
        public double duration { get; set; } = 5;
        public double end => start + duration;
    }

    /// <summary>A track: its clips play in time order; what it is bound to (the director's generic binding) reaches ProcessFrame as playerData.</summary>
    public class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> clips = new List<TimelineClip>();

        public bool muted { get; set; }
        public override double duration => clips.Count == 0 ? 0 : clips.Max(c => c.end);

        public IEnumerable<TimelineClip> GetClips() => clips;

        public TimelineClip CreateClip<T>() where T : PlayableAsset, new()
        {
            var asset = new T { name = typeof(T).Name };
            var clip = new TimelineClip { parentTrack = this, asset = asset, displayName = typeof(T).Name, start = duration };
            if (!double.IsInfinity(asset.duration) && asset.duration > 0) clip.duration = asset.duration;
            clips.Add(clip);
            return clip;
        }

        // The track's mixer: one input per clip, each clip's playable made by its asset.
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var data = graph.data;
            var mixer = data.AddNode(null, null);
            mixer.duration = duration;
            data.outputs.Add(this);
            data.outputMixers.Add(mixer);
            foreach (var clip in clips.OrderBy(c => c.start))
            {
                if (!(clip.asset is IPlayableAsset asset)) continue;
                var node = asset.CreatePlayable(graph, owner).node ?? data.AddNode(null, null);
                node.start = clip.start;
                node.duration = clip.duration;
                node.track = this;
                node.output = mixer;
                mixer.inputs.Add(node);
                data.clips.Add(node);
            }
            return mixer.AsPlayable;
        }
    }

    public class PlayableTrack : TrackAsset { }

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public override double duration => tracks.Count == 0 ? 0 : tracks.Max(t => t.duration);

        public T CreateTrack<T>(string name = null) where T : TrackAsset, new()
        {
            var track = new T { name = name ?? typeof(T).Name };
            tracks.Add(track);
            return track;
        }

        public IEnumerable<TrackAsset> GetRootTracks() => tracks;
        public IEnumerable<TrackAsset> GetOutputTracks() => tracks;

        // The timeline's root playable: one input per unmuted track.
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var root = graph.data.AddNode(null, null);
            root.duration = duration;
            foreach (var track in tracks.Where(t => !t.muted))
            {
                var mixer = track.CreatePlayable(graph, owner).node;
                mixer.output = root;
                root.inputs.Add(mixer);
            }
            return root.AsPlayable;
        }
    }
}
