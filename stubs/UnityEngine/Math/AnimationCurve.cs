// Stand-in for UnityEngine.AnimationCurve: flat-tangent keyframes (as EaseInOut makes) evaluated by cubic Hermite, clamped at the ends.
using System;

namespace UnityEngine
{
    public class AnimationCurve
    {
        float[] times = Array.Empty<float>(), values = Array.Empty<float>();

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => timeStart == timeEnd
                ? new AnimationCurve { times = new[] { timeStart }, values = new[] { valueStart } }
                : new AnimationCurve { times = new[] { timeStart, timeEnd }, values = new[] { valueStart, valueEnd } };

        /// <summary>
        /// Every segment is eased by smoothstep, which is Hermite with flat tangents; Unity would
        /// use each key's own tangents, which this stub does not store.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = times.Length;
            if (n == 0) return 0f;
            if (time <= times[0]) return values[0];
            if (time >= times[n - 1]) return values[n - 1];
            int i = 1;
            while (times[i] < time) i++;
            float t = (time - times[i - 1]) / (times[i] - times[i - 1]);
            return Mathf.LerpUnclamped(values[i - 1], values[i], t * t * (3f - 2f * t));
        }
    }
}
