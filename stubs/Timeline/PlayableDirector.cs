// Stand-in for UnityEngine.Playables.PlayableDirector: plays a timeline's clips in time order on the stand-in player loop, then stops and raises `stopped`.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode { Hold, Loop, None }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        private readonly Dictionary<string, Object> references = new Dictionary<string, Object>();
        private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        private PlayableAsset graphAsset;
        private bool subscribed, firstFrame;

        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;
        public PlayableGraph playableGraph { get; private set; }
        public PlayState state { get; private set; } = PlayState.Paused;
        public double time { get; set; }
        public double duration => playableAsset ? playableAsset.duration : 0;

        /// <summary>
        /// Unity's PlayableDirector also raises a paused event. This stub has none, so Pause raises
        /// no event.
        /// </summary>
        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> stopped;

        public void SetGenericBinding(Object key, Object value) => bindings[key] = value;
        public Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out var value) ? value : null;

        public void SetReferenceValue(PropertyName id, Object value) => references[id.ToString()] = value;
        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            idValid = references.TryGetValue(id.ToString(), out var value);
            return value;
        }

        public void Play()
        {
            var asset = playableAsset;
            if (playableGraph.IsValid())
            {
                if (graphAsset == asset) { Resume(); return; }
                TearDown();
            }
            if (!asset)
            {
                state = PlayState.Paused;
                stopped?.Invoke(this);
                return;
            }

            var data = new GraphData { resolver = this };
            playableGraph = new PlayableGraph(data);
            graphAsset = asset;
            var root = asset.CreatePlayable(playableGraph, gameObject).node ?? data.AddNode(null, null);
            data.root = root;
            if (data.clips.Count == 0 && root.behaviour != null)
            {
                root.duration = asset.duration;
                data.clips.Add(root);
            }
            var inTimeOrder = data.clips.OrderBy(c => c.start).ToList();
            data.clips.Clear();
            data.clips.AddRange(inTimeOrder);
            time = 0;
            firstFrame = true;
            state = PlayState.Playing;
            foreach (var node in data.nodes.ToList()) node.behaviour?.OnGraphStart(node.AsPlayable);
            if (!subscribed) { EngineLoop.PostLateUpdate += Tick; subscribed = true; }
            played?.Invoke(this);
        }

        public void Pause()
        {
            if (!playableGraph.IsValid() || state == PlayState.Paused) return;
            state = PlayState.Paused;
            foreach (var clip in Clips().Where(c => c.phase == 1 && c.notified))
            {
                clip.notified = false;
                clip.behaviour?.OnBehaviourPause(clip.AsPlayable, Frame());
            }
        }

        public void Resume()
        {
            if (!playableGraph.IsValid() || state == PlayState.Playing) return;
            state = PlayState.Playing;
            foreach (var clip in Clips().Where(c => c.phase == 1 && !c.notified))
            {
                clip.notified = true;
                clip.behaviour?.OnBehaviourPlay(clip.AsPlayable, Frame());
            }
        }

        public void Stop()
        {
            if (!playableGraph.IsValid()) return;
            TearDown();
            stopped?.Invoke(this);
        }

        /// <summary>Applies the current time at once: clips entered or left since the last evaluation get their callbacks.</summary>
        public void Evaluate()
        {
            if (!playableGraph.IsValid()) return;
            var info = Frame();
            var data = playableGraph.data;
            foreach (var clip in data.clips)
            {
                if (!data.valid) return;
                double end = clip.start + clip.duration;
                if (clip.phase == 1 && time < clip.start) Leave(clip, info, 0);
                else if (clip.phase == 2 && time < end) clip.phase = 0;
                if (clip.phase == 0 && time >= clip.start)
                {
                    clip.phase = 1;
                    clip.time = Math.Min(time - clip.start, clip.duration);
                    if (state == PlayState.Playing)
                    {
                        clip.notified = true;
                        clip.behaviour?.OnBehaviourPlay(clip.AsPlayable, info);
                    }
                }
                if (clip.phase != 1) continue;
                clip.time = Math.Min(time - clip.start, clip.duration);
                if (time >= end) Leave(clip, info, 2);
                else clip.behaviour?.ProcessFrame(clip.AsPlayable, info, GetGenericBinding(clip.track));
            }
        }

        private void Tick()
        {
            if (this == null) { if (playableGraph.IsValid()) TearDown(); return; }
            if (state != PlayState.Playing) return;
            if (firstFrame) firstFrame = false;
            else time += Time.deltaTime * playableGraph.data.root.speed;

            double end = TimelineEnd();
            if (time >= end && extrapolationMode == DirectorWrapMode.Loop && end > 0)
            {
                time = end;
                Evaluate();
                time %= end;
            }
            else if (time >= end && extrapolationMode == DirectorWrapMode.Hold) time = end;
            var data = playableGraph.data;
            Evaluate();
            if (playableGraph.data == data && time >= end && extrapolationMode == DirectorWrapMode.None) Stop();
        }

        private double TimelineEnd()
        {
            var clips = Clips();
            return clips.Count == 0 ? 0 : clips.Max(c => c.start + c.duration);
        }

        private List<PlayableNode> Clips() => playableGraph.data.clips;

        private FrameData Frame() => new FrameData { effectiveSpeed = playableGraph.data.root.speed };

        private static void Leave(PlayableNode clip, FrameData info, int phase)
        {
            clip.phase = phase;
            clip.notified = false;
            clip.behaviour?.OnBehaviourPause(clip.AsPlayable, info);
        }

        // Ends the graph: playing clips are paused, every behaviour gets OnGraphStop, the graph becomes invalid.
        private void TearDown()
        {
            var data = playableGraph.data;
            var info = Frame();
            foreach (var clip in data.clips.Where(c => c.phase == 1))
            {
                if (clip.notified) Leave(clip, info, 2);
                clip.phase = 2;
            }
            foreach (var node in data.nodes.ToList()) node.behaviour?.OnGraphStop(node.AsPlayable);
            data.valid = false;
            graphAsset = null;
            EngineLoop.PostLateUpdate -= Tick;
            subscribed = false;
            state = PlayState.Paused;
            time = 0;
        }
    }
}
