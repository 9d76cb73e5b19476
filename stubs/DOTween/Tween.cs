// Stand-in for DOTween's tweens and sequences, driven by the stand-in player loop (EngineLoop.EarlyUpdate).
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public enum ShakeRandomnessMode { Full, Harmonic }

    /// <summary>
    /// Only the sine, quad through quint and back families are listed here, whereas DOTween's Ease
    /// also has expo, circ, elastic, bounce and flash eases.
    /// </summary>
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InBack, OutBack, InOutBack,
    }

    /// <summary>A tween or sequence: plays over the loop's time, loops, fires callbacks, can be killed.</summary>
    public abstract class Tween
    {
        public bool active { get; internal set; } = true;
        internal bool playing = true, started, complete;
        internal float elapsed;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal bool autoKill = true, relative, unscaled;
        /// <summary>
        /// Target, id and the callbacks are internal here, and there is no timeScale, onPlay,
        /// onUpdate or onStepComplete, whereas DOTween's Tween exposes these as public fields.
        /// </summary>
        internal object target;
        internal object id;
        internal GameObject link;
        internal Sequence owner;
        internal TweenCallback onComplete, onKill;

        internal Tween() { TweenManager.Add(this); }

        /// <summary>Length of one loop.</summary>
        internal abstract float Duration { get; }
        internal float FullDuration => loops < 0 ? (owner != null ? Duration : float.PositiveInfinity) : Duration * loops;
        protected virtual void OnStartup() { }
        /// <summary>Shows the state at <paramref name="time"/> inside one loop, already mapped for yoyo.</summary>
        internal abstract void Render(float time, int loop, bool fireCallbacks);

        internal float Eased(float time)
        {
            float d = Duration;
            return d > 0 ? EaseManager.Evaluate(ease, time / d, overshoot) : 1f;
        }

        /// <summary>Moves to a total elapsed time (all loops); fires OnComplete when the end is reached.</summary>
        internal void Goto(float time, bool fireCallbacks)
        {
            if (!started) { started = true; OnStartup(); }
            float full = FullDuration, d = Duration;
            elapsed = Math.Max(0f, Math.Min(time, full));
            bool atEnd = elapsed >= full;
            int loop;
            float pos;
            if (d <= 0f) { loop = 0; pos = 0f; }
            else if (atEnd) { loop = Math.Max(0, (loops < 0 ? 1 : loops) - 1); pos = d; }
            else { loop = (int)(elapsed / d); pos = elapsed - loop * d; }
            bool backward = loopType == LoopType.Yoyo && loop % 2 == 1;
            Render(backward ? d - pos : pos, loop, fireCallbacks);
            if (!atEnd) { complete = false; return; }
            if (complete) return;
            complete = true;
            if (owner == null) playing = false;
            if (fireCallbacks) onComplete?.Invoke();
        }

        internal bool TargetGone()
            => (target is UnityEngine.Object o && o == null) || (!ReferenceEquals(link, null) && link == null);

        internal void Tick(float dt)
        {
            if (!active || !playing || complete || owner != null) return;
            if (TargetGone()) { DoKill(false); return; }
            Goto(elapsed + dt, true);
            if (active && complete && autoKill) DoKill(false);
        }

        internal void DoKill(bool completeFirst)
        {
            if (!active || owner != null) return;
            if (completeFirst && loops >= 0 && !complete)
            {
                Goto(FullDuration, true);
                if (!active) return;
            }
            Deactivate();
            TweenManager.Remove(this);
            onKill?.Invoke();
        }

        internal virtual void Deactivate() { active = false; playing = false; }
    }

    /// <summary>
    /// Tweener adds no members here, while DOTween's Tweener offers ChangeStartValue,
    /// ChangeEndValue and ChangeValues.
    /// </summary>
    public abstract class Tweener : Tween
    {
        internal Tweener() { }
    }

    /// <summary>Tweens laid on a timeline (Append/Join/intervals/callbacks), played as one.</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Entry { public float start; public Tween tween; public bool done; }
        private readonly List<Entry> entries = new List<Entry>();
        private float duration, lastInsert, cursor;
        private int currentLoop;

        internal Sequence() { ease = Ease.Linear; }

        internal override float Duration => duration;

        internal void Add(float start, Tween t)
        {
            TweenManager.Remove(t);
            t.owner = this;
            entries.Add(new Entry { start = start, tween = t });
            lastInsert = start;
            duration = Math.Max(duration, start + t.FullDuration);
        }

        internal void AddInterval(float interval) => duration += interval;
        internal float End => duration;
        internal float LastInsert => lastInsert;

        internal override void Render(float time, int loop, bool fireCallbacks)
        {
            if (duration > 0 && ease != Ease.Linear) time = Eased(time) * duration;
            if (loop < currentLoop) { Rewind(); currentLoop = loop; }
            if (loop - currentLoop > 100) currentLoop = loop - 1;
            while (currentLoop < loop)
            {
                bool wasForward = loopType != LoopType.Yoyo || currentLoop % 2 == 0;
                AdvanceTo(wasForward ? duration : 0f, fireCallbacks); // finish the loop that was playing
                if (loopType != LoopType.Yoyo) Rewind();
                currentLoop++;
            }
            AdvanceTo(time, fireCallbacks);
        }

        private void Rewind()
        {
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                if (entries[i].tween.started) entries[i].tween.Goto(0f, false);
                entries[i].done = false;
            }
            cursor = 0f;
        }

        private void AdvanceTo(float time, bool fireCallbacks)
        {
            if (time >= cursor)
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    var e = entries[i];
                    if (e.done || time < e.start || !e.tween.active) continue;
                    if (e.tween.TargetGone()) { e.done = true; continue; }
                    e.tween.Goto(time - e.start, fireCallbacks);
                    if (time - e.start >= e.tween.FullDuration) e.done = true;
                }
            }
            else
            {
                for (int i = entries.Count - 1; i >= 0; i--)
                {
                    var e = entries[i];
                    if (!e.tween.started || time >= e.start + e.tween.FullDuration || !e.tween.active || e.tween.TargetGone()) continue;
                    e.tween.Goto(Math.Max(0f, time - e.start), fireCallbacks);
                    e.done = false;
                }
            }
            cursor = time;
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (var e in entries) e.tween.Deactivate();
        }
    }

    /// <summary>A zero-length sequence entry that calls back when the timeline passes it.</summary>
    internal sealed class CallbackTween : Tween
    {
        private readonly TweenCallback callback;
        internal CallbackTween(TweenCallback callback) { this.callback = callback; }
        internal override float Duration => 0f;
        internal override void Render(float time, int loop, bool fireCallbacks) { if (fireCallbacks) callback?.Invoke(); }
    }

    /// <summary>Keeps the playing top-level tweens and advances them once a frame.</summary>
    internal static class TweenManager
    {
        internal static readonly List<Tween> Active = new List<Tween>();
        private static bool hooked;

        internal static void Add(Tween t)
        {
            if (!hooked)
            {
                hooked = true;
                // Tweens advance in the loop's EarlyUpdate here, whereas DOTween steps tweens of
                // its default update type from its own component's Update.
                EngineLoop.EarlyUpdate += Update;
                EngineLoop.Resetting += () => { foreach (var a in Active.ToArray()) a.Deactivate(); Active.Clear(); };
            }
            Active.Add(t);
        }

        internal static void Remove(Tween t) => Active.Remove(t);

        private static void Update()
        {
            if (Active.Count == 0) return;
            float scaled = Time.deltaTime, unscaled = Time.unscaledDeltaTime;
            foreach (var t in Active.ToArray()) t.Tick(t.unscaled ? unscaled : scaled);
        }
    }

    internal static class EaseManager
    {
        internal static float Evaluate(Ease ease, float t, float s)
        {
            const float halfPi = MathF.PI / 2f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * halfPi);
                case Ease.OutSine: return MathF.Sin(t * halfPi);
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.InQuad: case Ease.OutQuad: case Ease.InOutQuad: return Power(ease - Ease.InQuad, 2, t);
                case Ease.InCubic: case Ease.OutCubic: case Ease.InOutCubic: return Power(ease - Ease.InCubic, 3, t);
                case Ease.InQuart: case Ease.OutQuart: case Ease.InOutQuart: return Power(ease - Ease.InQuart, 4, t);
                case Ease.InQuint: case Ease.OutQuint: case Ease.InOutQuint: return Power(ease - Ease.InQuint, 5, t);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InOutBack:
                    s *= 1.525f;
                    if (t < 0.5f) { t *= 2f; return t * t * ((s + 1f) * t - s) / 2f; }
                    t = t * 2f - 2f; return (t * t * ((s + 1f) * t + s) + 2f) / 2f;
                default: return Power(1, 2, t); // Unset: OutQuad, the default ease
            }
        }

        // kind 0 = In, 1 = Out, 2 = InOut
        private static float Power(int kind, int p, float t)
        {
            switch (kind)
            {
                case 0: return MathF.Pow(t, p);
                case 1: return 1f - MathF.Pow(1f - t, p);
                default: return t < 0.5f ? MathF.Pow(2f, p - 1) * MathF.Pow(t, p) : 1f - MathF.Pow(-2f * t + 2f, p) / 2f;
            }
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>A tween of one value: captures its start value when it starts, then lerps to the end with the ease.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly float duration;
        private readonly Func<bool, Action<float>> setup;
        private Action<float> apply;

        /// <param name="setup">Given the relative flag, reads the start value and returns the setter for an eased progress.</param>
        internal TweenerCore(object target, float duration, Func<bool, Action<float>> setup)
        {
            this.target = target;
            this.duration = Math.Max(0f, duration);
            this.setup = setup;
        }

        internal override float Duration => duration;
        protected override void OnStartup() => apply = setup(relative);
        internal override void Render(float time, int loop, bool fireCallbacks) => apply(Eased(time));
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// These option structs are empty here, while DOTween's carry settings such as snapping, axis
    /// constraints and alpha-only colour tweening.
    /// </summary>
    public struct FloatOptions { }
    public struct VectorOptions { }
    public struct ColorOptions { }
    public struct QuaternionOptions { }
    public struct ShakeOptions { }
}
