// Stand-in for URP's post-processing volumes (UnityEngine.Rendering: Volume, VolumeProfile, VolumeComponent, parameters): plain state that is set and read back.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// The overrides argument is ignored, and a second component of the same type is added
        /// beside the first. URP sets every parameter's override state to overrides and throws when
        /// the profile already holds that type.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var component = new T { name = typeof(T).Name };
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T found) { component = found; return true; }
            component = null;
            return false;
        }
    }

    public class Volume : MonoBehaviour
    {
        private VolumeProfile instanceProfile;

        /// <summary>This volume's own profile (made empty on first read when none was set).</summary>
        public VolumeProfile profile
        {
            get => instanceProfile ??= new VolumeProfile { name = "Profile" };
            set => instanceProfile = value;
        }
    }

    public class VolumeParameter<T>
    {
        protected T m_Value;
        public bool overrideState { get; set; }

        public VolumeParameter(T value = default, bool overrideState = false)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public virtual T value { get => m_Value; set => m_Value = value; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }
        public override float value { get => m_Value; set => m_Value = Math.Clamp(value, min, max); }
    }

    public class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class Vector2Parameter : VolumeParameter<Vector2>
    {
        public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
    }
}
