// Stand-in for UnityEngine.Playables' graph types (Playable, ScriptPlayable<T>, PlayableGraph, FrameData): plain nodes that the PlayableDirector stand-in drives.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public interface IPlayable { }

    public interface IPlayableAsset
    {
        double duration { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    /// <summary>
    /// Only effectiveSpeed exists here, unlike Unity's FrameData, which also carries deltaTime,
    /// weight, frameId and other per-frame values.
    /// </summary>
    public struct FrameData
    {
        public double effectiveSpeed { get; internal set; }
    }

    // One node of a graph: the timeline root, a track's mixer, or a clip (with its place on the timeline).
    internal sealed class PlayableNode
    {
        public GraphData graph;
        public IPlayableBehaviour behaviour;
        public Type type;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
        public PlayableNode output; // the node this one feeds (a clip's track mixer, a mixer's timeline root)
        public double time, duration = double.PositiveInfinity, speed = 1, start;
        public Object track;
        public int phase; // clips: 0 before, 1 inside, 2 after
        public bool notified; // OnBehaviourPlay sent and not yet paused
        public Playable AsPlayable => new Playable(this);
    }

    internal sealed class GraphData
    {
        public IExposedPropertyTable resolver;
        public bool valid = true;
        public PlayableNode root;
        public readonly List<PlayableNode> nodes = new List<PlayableNode>();
        public readonly List<PlayableNode> clips = new List<PlayableNode>();
        public readonly List<Object> outputs = new List<Object>();
        public readonly List<PlayableNode> outputMixers = new List<PlayableNode>(); // beside outputs: each track's mixer

        public PlayableNode AddNode(IPlayableBehaviour behaviour, Type type)
        {
            var node = new PlayableNode { graph = this, behaviour = behaviour, type = type };
            nodes.Add(node);
            return node;
        }
    }

    public struct PlayableGraph
    {
        internal GraphData data;
        internal PlayableGraph(GraphData data) { this.data = data; }

        public bool IsValid() => data != null && data.valid;
        public IExposedPropertyTable GetResolver() => data?.resolver;
        public Playable GetRootPlayable(int index) => IsValid() && index == 0 && data.root != null ? data.root.AsPlayable : Playable.Null;
        public int GetOutputCount() => IsValid() ? data.outputs.Count : 0;
        public PlayableOutput GetOutput(int index) => new PlayableOutput { reference = data.outputs[index], mixer = data.outputMixers[index] };
    }

    public struct PlayableOutput
    {
        internal Object reference;
        internal PlayableNode mixer;
        public Object GetReferenceObject() => reference;
        // As Timeline wires a track's output: its source is the timeline root, at the port where the track's mixer comes in.
        public Playable GetSourcePlayable() => mixer?.output != null ? mixer.output.AsPlayable : Playable.Null;
        public int GetSourceOutputPort() => mixer?.output != null ? mixer.output.inputs.IndexOf(mixer) : -1;
    }

    public struct Playable : IPlayable
    {
        internal PlayableNode node;
        internal Playable(PlayableNode node) { this.node = node; }

        public static Playable Null => default;
        public Type GetPlayableType() => node?.type;
    }

    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        internal PlayableNode node;

        /// <summary>
        /// inputCount is ignored here: the node starts with no inputs. Unity creates the playable
        /// with that many input ports.
        /// </summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            return new ScriptPlayable<T> { node = graph.data?.AddNode(new T(), typeof(T)) };
        }

        public T GetBehaviour() => node?.behaviour as T;

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.node);
    }

    public static class PlayableExtensions
    {
        public static bool IsValid(this Playable playable) => playable.node != null && playable.node.graph.valid;
        public static PlayableGraph GetGraph(this Playable playable) => new PlayableGraph(playable.node?.graph);
        /// <summary>
        /// Only clip nodes get their time set, by the director's Evaluate. So for the root and the
        /// track mixers this gives 0, whereas in Unity they follow the director's time.
        /// </summary>
        public static double GetTime(this Playable playable) => playable.node?.time ?? 0;
        public static double GetDuration(this Playable playable) => playable.node?.duration ?? 0;
        public static void SetSpeed(this Playable playable, double speed) { if (playable.node != null) playable.node.speed = speed; }
        public static int GetInputCount(this Playable playable) => playable.node?.inputs.Count ?? 0;
        public static Playable GetInput(this Playable playable, int index) => playable.node.inputs[index].AsPlayable;
        public static Playable GetOutput(this Playable playable, int index) => index == 0 && playable.node?.output != null ? playable.node.output.AsPlayable : Playable.Null;
        /// <summary>
        /// Only a clip whose phase is 1 (inside its range) reports Playing here, so the root and
        /// the track mixers always give Paused. In Unity a playable is Playing unless it has been
        /// paused.
        /// </summary>
        public static PlayState GetPlayState(this Playable playable) => playable.node != null && playable.node.phase == 1 ? PlayState.Playing : PlayState.Paused;
    }
}
