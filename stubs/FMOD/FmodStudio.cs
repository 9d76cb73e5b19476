// Stand-in for FMOD Studio's API (FMOD.Studio): a silent device that keeps each event instance's, bus's and global parameter's state.
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING
    }

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        STARTED = 0x00000008,
        STOPPED = 0x00000020,
        ALL = 0xFFFFFFFF
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

    /// <summary>The device's memory: live instances by handle, event descriptions by GUID, buses by path.</summary>
    internal static class StudioState
    {
        internal sealed class Instance
        {
            public IntPtr Description;
            public bool Playing;
            public bool Paused;
            public bool Released;
            public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
            public ATTRIBUTES_3D Attributes;
            public uint ListenerMask = 0xFFFFFFFF;
            public EVENT_CALLBACK Callback;
            public EVENT_CALLBACK_TYPE CallbackMask;
        }

        internal sealed class Description
        {
            public GUID Id;
            public string Path;
            public int LengthMs;
        }

        internal sealed class BusState
        {
            public float Volume = 1f;
        }

        static StudioState()
        {
            UnityEngine.EngineLoop.Resetting += () =>
            {
                Instances.Clear();
                Buses.Clear();
                GlobalParameters.Clear();
            };
        }

        public static readonly Dictionary<IntPtr, Instance> Instances = new Dictionary<IntPtr, Instance>();
        public static readonly List<Description> Descriptions = new List<Description>();
        public static readonly Dictionary<string, BusState> Buses = new Dictionary<string, BusState>();
        public static readonly Dictionary<string, float> GlobalParameters = new Dictionary<string, float>();
        private static long nextHandle;

        public static IntPtr DescriptionFor(GUID id, string path)
        {
            int index = Descriptions.FindIndex(d => d.Id == id);
            if (index < 0)
            {
                Descriptions.Add(new Description { Id = id, Path = path });
                index = Descriptions.Count - 1;
            }
            else if (path != null && Descriptions[index].Path == null)
            {
                Descriptions[index].Path = path;
            }
            return new IntPtr(index + 1);
        }

        public static Description GetDescription(IntPtr handle)
        {
            long i = handle.ToInt64() - 1;
            return i >= 0 && i < Descriptions.Count ? Descriptions[(int)i] : null;
        }

        public static EventInstance CreateInstance(IntPtr description)
        {
            var handle = new IntPtr(++nextHandle);
            Instances[handle] = new Instance { Description = description };
            return new EventInstance { handle = handle };
        }

        public static Instance Get(IntPtr handle) => Instances.TryGetValue(handle, out var i) ? i : null;
    }

    public struct EventInstance
    {
        public IntPtr handle;

        private StudioState.Instance State => StudioState.Get(handle);

        public bool isValid() => State != null;

        public RESULT start()
        {
            var s = State;
            // A missing or released handle answers OK here, whereas FMOD reports an invalid-handle
            // error, and the other instance methods below answer OK the same way.
            if (s == null) return RESULT.OK;
            s.Playing = true;
            // The STARTED callback runs inside start here, whereas FMOD raises event callbacks
            // later, during its update.
            Raise(s, EVENT_CALLBACK_TYPE.STARTED);
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            var s = State;
            if (s == null || !s.Playing) return RESULT.OK;
            // The mode is ignored, so the instance stops at once with no fade-out and no STOPPING
            // state, unlike FMOD with ALLOWFADEOUT.
            s.Playing = false;
            if (s.Released) StudioState.Instances.Remove(handle);
            Raise(s, EVENT_CALLBACK_TYPE.STOPPED);
            return RESULT.OK;
        }

        /// <summary>Marks the instance for destruction: at once if it is stopped, otherwise when it stops.</summary>
        public RESULT release()
        {
            var s = State;
            if (s == null) return RESULT.OK;
            s.Released = true;
            if (!s.Playing) StudioState.Instances.Remove(handle);
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            var s = State;
            if (s != null) s.Paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = State?.Paused ?? false;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            // Only PLAYING and STOPPED are reported, whereas FMOD also passes through STARTING
            // after start and STOPPING during a fade-out.
            state = State?.Playing == true ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            var s = State;
            if (s != null) s.Parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            // A name never set reads 0 with OK here, whereas FMOD gives the parameter's default
            // value, or an error for a name the event lacks.
            value = 0f;
            State?.Parameters.TryGetValue(name, out value);
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            var s = State;
            if (s != null) s.Attributes = attributes;
            return RESULT.OK;
        }

        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
        {
            attributes = State?.Attributes ?? default;
            return RESULT.OK;
        }

        public RESULT setListenerMask(uint mask)
        {
            var s = State;
            if (s != null) s.ListenerMask = mask;
            return RESULT.OK;
        }

        public RESULT getListenerMask(out uint mask)
        {
            mask = State?.ListenerMask ?? 0;
            return RESULT.OK;
        }

        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL)
        {
            var s = State;
            if (s != null)
            {
                s.Callback = callback;
                s.CallbackMask = callbackmask;
            }
            return RESULT.OK;
        }

        public RESULT getDescription(out EventDescription description)
        {
            description = new EventDescription { handle = State?.Description ?? IntPtr.Zero };
            return RESULT.OK;
        }

        private void Raise(StudioState.Instance s, EVENT_CALLBACK_TYPE type)
        {
            if (s.Callback != null && (s.CallbackMask & type) != 0) s.Callback(type, handle, IntPtr.Zero);
        }
    }

    public struct EventDescription
    {
        public IntPtr handle;

        public bool isValid() => StudioState.GetDescription(handle) != null;

        public RESULT getID(out GUID id)
        {
            id = StudioState.GetDescription(handle)?.Id ?? default;
            return RESULT.OK;
        }

        public RESULT getPath(out string path)
        {
            path = StudioState.GetDescription(handle)?.Path;
            return RESULT.OK;
        }

        public RESULT getLength(out int length)
        {
            length = StudioState.GetDescription(handle)?.LengthMs ?? 0;
            return RESULT.OK;
        }
    }

    public struct Bus
    {
        internal string path;

        private StudioState.BusState State
        {
            get
            {
                if (path == null) return null;
                if (!StudioState.Buses.TryGetValue(path, out var s)) StudioState.Buses[path] = s = new StudioState.BusState();
                return s;
            }
        }

        public bool isValid() => path != null;

        public RESULT setVolume(float volume)
        {
            var s = State;
            if (s != null) s.Volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = State?.Volume ?? 0f;
            return RESULT.OK;
        }
    }

    public struct System
    {
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            StudioState.GlobalParameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            StudioState.GlobalParameters.TryGetValue(name, out value);
            return RESULT.OK;
        }
    }
}
