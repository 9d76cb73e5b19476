// Stand-in for UnityEngine.Playables' PlayableAsset, PlayableBehaviour and exposed references (resolved through the director's reference table).
namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration => double.PositiveInfinity;
    }

    /// <summary>
    /// Only five of Unity's callbacks are declared here. Unity's PlayableBehaviour also has
    /// OnPlayableCreate, OnPlayableDestroy and PrepareFrame, which nothing in this stub calls.
    /// </summary>
    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    public struct PropertyName
    {
        private readonly string id;
        public PropertyName(string name) { id = name ?? ""; }
        public static implicit operator PropertyName(string name) => new PropertyName(name);
        public override string ToString() => id ?? "";
    }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
    }

    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                var value = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid) return value as T;
            }
            return defaultValue as T;
        }
    }
}
