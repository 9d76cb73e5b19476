// Stand-in for the FMOD for Unity integration (FMODUnity): event references and the RuntimeManager over the silent FMOD.Studio device.
using System;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public GUID Guid;
        public string Path;

        public bool IsNull => Guid.IsNull;

        /// <summary>A reference to the event at a path (its GUID derived from the path).</summary>
        public static EventReference Find(string path) => new EventReference { Path = path, Guid = GUID.FromPath(path) };

        public override string ToString() => $"{Guid} ({Path})";
    }

    public class EventNotFoundException : Exception
    {
        public GUID Guid;
        public string Path;

        public EventNotFoundException(string path) : base("[FMOD] Event not found: " + path) { Path = path; }
        public EventNotFoundException(GUID guid) : base("[FMOD] Event not found: " + guid) { Guid = guid; }
    }

    public class RuntimeManager : MonoBehaviour
    {
        public static FMOD.Studio.System StudioSystem => default;

        public static EventDescription GetEventDescription(EventReference eventReference)
        {
            if (eventReference.IsNull) throw new EventNotFoundException(eventReference.Guid);
            return new EventDescription { handle = StudioState.DescriptionFor(eventReference.Guid, eventReference.Path) };
        }

        public static EventInstance CreateInstance(EventReference eventReference) =>
            StudioState.CreateInstance(GetEventDescription(eventReference).handle);

        /// <summary>Starts and releases an instance at once; a silent device keeps nothing of it.</summary>
        public static void PlayOneShot(EventReference eventReference, Vector3 position = new Vector3())
        {
            GetEventDescription(eventReference);
        }

        public static Bus GetBus(string path) => new Bus { path = path };
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec) => new VECTOR { x = vec.x, y = vec.y, z = vec.z };

        public static ATTRIBUTES_3D To3DAttributes(Transform transform) => new ATTRIBUTES_3D
        {
            position = transform.position.ToFMODVector(),
            forward = transform.forward.ToFMODVector(),
            up = transform.up.ToFMODVector(),
            velocity = new VECTOR()
        };
    }
}
