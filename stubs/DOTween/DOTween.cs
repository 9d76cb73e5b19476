// Stand-in for DOTween's static entry points (DOTween, DOVirtual) and its fluent settings/control extension methods.
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        /// <summary>Kills the playing top-level tweens whose target or id is <paramref name="targetOrId"/>; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in TweenManager.Active.Where(t => Equals(t.target, targetOrId) || Equals(t.id, targetOrId)).ToArray())
            {
                t.DoKill(complete);
                n++;
            }
            return n;
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls back after <paramref name="delay"/> seconds (unscaled time by default, as DOTween does).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var s = DOTween.Sequence();
            s.AddInterval(delay);
            s.onComplete = callback;
            s.unscaled = ignoreTimeScale;
            return s;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.ease = ease; t.overshoot = overshoot; return t; }

        public static T SetLoops<T>(this T t, int loops) where T : Tween => SetLoops(t, loops, t.loopType);
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.relative = isRelative; return t; }
        /// <summary>true: the tween runs on unscaled time (ignores Time.timeScale).</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        /// <summary>The tween is killed when <paramref name="gameObject"/> is destroyed.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { t.link = gameObject; return t; }
        /// <summary>An id that DOTween.Kill(id) finds the tween by.</summary>
        public static T SetId<T>(this T t, object objectId) where T : Tween { t.id = objectId; return t; }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { s.Add(s.End, t); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.Add(s.LastInsert, t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.AddInterval(interval); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.Add(s.End, new CallbackTween(callback)); return s; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t.DoKill(complete);
        public static bool IsActive(this Tween t) => t.active;
        public static bool IsPlaying(this Tween t) => t.active && t.playing && !t.complete;
        public static T Play<T>(this T t) where T : Tween { if (t.active) t.playing = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }

        /// <summary>For coroutines: waits while the tween is alive and not complete.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitWhile(() => t.active && !t.complete);
    }
}
