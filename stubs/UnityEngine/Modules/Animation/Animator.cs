// Stand-in for UnityEngine.Animator and its state info, controller and state machine behaviours: parameters and a current state advanced on the stand-in player loop.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// No state graph is loaded, so the stand-in follows one rule: setting a trigger, or turning a bool on, enters the
    /// state of the same name; Play(name) enters that state. A state lasts its length (the controller's stateLengths,
    /// else 1 s). A state entered by a trigger is one-shot: it shows normalizedTime >= 1 for a frame, then exits
    /// (StateMachineBehaviour.OnStateExit) back to the empty default state. Turning its bool off also leaves a bool's state.
    /// </summary>
    public class Animator : Behaviour
    {
        Dictionary<int, float> parameters;
        int state;
        float stateTime;
        bool oneShot;
        Vector3 lookAtPosition;
        float lookAtWeight;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        Dictionary<int, float> Params => parameters ??= new Dictionary<int, float>();

        public static int StringToHash(string name) => NameIds.Get(name);

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value)
        {
            bool was = GetBool(id);
            Params[id] = value ? 1f : 0f;
            if (value && !was) Enter(id, false);
            else if (!value && was && state == id && !oneShot) Enter(0, false);
        }
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Params.TryGetValue(id, out float v) && v != 0f;

        public void SetFloat(string name, float value) => Params[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => Params[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Params.TryGetValue(id, out float v) ? v : 0f;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id)
        {
            // The trigger is consumed at once by entering the state of the same name.
            Params[id] = 0f;
            Enter(id, true);
        }
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => Params[id] = 0f;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int id = StringToHash(stateName);
            Enter(id, false);
            if (!float.IsNegativeInfinity(normalizedTime)) stateTime = normalizedTime * StateLength(id);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (state == 0) return default;
            LoopTicker.Ensure(this, Tick); // a copy made by Instantiate starts ticking here
            return new AnimatorStateInfo(state, stateTime, StateLength(state));
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;

        /// <summary>Advances the current state by deltaTime (scaled by speed), as the loop does each frame.</summary>
        public void Update(float deltaTime)
        {
            if (state == 0) return;
            if (oneShot && stateTime >= StateLength(state))
            {
                var ended = NameIds.Name(state);
                Enter(0, false);
                // The state's clip ends with its animation event: the message goes to the animator's object.
                if (ended != null && runtimeAnimatorController != null && runtimeAnimatorController.stateEndEvents.TryGetValue(ended, out var message))
                    foreach (var c in gameObject.GetComponents<MonoBehaviour>()) EngineLoop.Send(c, message);
                return;
            }
            stateTime += deltaTime * speed;
        }

        public void Rebind()
        {
            parameters?.Clear();
            state = 0;
            stateTime = 0f;
            oneShot = false;
        }

        public void SetLookAtPosition(Vector3 lookAtPosition) => this.lookAtPosition = lookAtPosition;
        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) => lookAtWeight = weight;

        float StateLength(int id)
        {
            string name = NameIds.Name(id);
            var lengths = runtimeAnimatorController != null ? runtimeAnimatorController.stateLengths : null;
            return name != null && lengths != null && lengths.TryGetValue(name, out float length) ? length : 1f;
        }

        void Enter(int id, bool isOneShot)
        {
            if (id != 0 && NameIds.Name(id) == null) return; // an id that no name gave: no state to enter
            int previous = state;
            float previousTime = stateTime;
            state = id;
            stateTime = 0f;
            oneShot = isOneShot;
            if (previous != 0 && runtimeAnimatorController != null)
            {
                var info = new AnimatorStateInfo(previous, previousTime, StateLength(previous));
                foreach (var behaviour in runtimeAnimatorController.behaviours.ToArray())
                    behaviour.OnStateExit(this, info, 0);
            }
            if (state != 0) LoopTicker.Ensure(this, Tick);
        }

        bool Tick()
        {
            if (this == null) return false;
            if (isActiveAndEnabled) Update(Time.deltaTime);
            return state != 0;
        }
    }

    public struct AnimatorStateInfo
    {
        readonly int hash;
        readonly float time;
        readonly float stateLength;

        internal AnimatorStateInfo(int hash, float time, float length) { this.hash = hash; this.time = time; stateLength = length; }

        public int shortNameHash => hash;
        public float normalizedTime => stateLength > 0f ? time / stateLength : 0f;
        public float length => stateLength;
        public bool IsName(string name) =>
            hash != 0 && (NameIds.Get(name) == hash || name == "Base Layer." + NameIds.Name(hash));
    }

    /// <summary>An animator controller asset. The host or a test fills in its state behaviours, state lengths and the animation
    /// events at the end of a state's clip (the method called on the animator's object).</summary>
    public class RuntimeAnimatorController : Object
    {
        public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        public readonly Dictionary<string, float> stateLengths = new Dictionary<string, float>();
        public readonly Dictionary<string, string> stateEndEvents = new Dictionary<string, string>();
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
