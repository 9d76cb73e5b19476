// Stand-in for DOTween's DO* shortcut extension methods (Transform, Material, RectTransform/Image, SpriteRenderer, TMP_Text).
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    internal static class Tw
    {
        // Returns the startup of a value tween: read the start, resolve the end (relative adds), set the lerped value.
        internal static Func<bool, Action<float>> Lerp<T>(Func<T> get, Action<T> set, T end, Func<T, T, float, T> lerp, Func<T, T, T> add)
            => rel => { T s = get(); T e = rel ? add(s, end) : end; return p => set(lerp(s, e, p)); };

        internal static TweenerCore<float, float, FloatOptions> Float(object target, Func<float> get, Action<float> set, float end, float d)
            => new TweenerCore<float, float, FloatOptions>(target, d, Lerp(get, set, end, (a, b, p) => a + (b - a) * p, (a, b) => a + b));

        internal static TweenerCore<Vector3, Vector3, VectorOptions> V3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float d)
            => new TweenerCore<Vector3, Vector3, VectorOptions>(target, d, Lerp(get, set, end, Vector3.LerpUnclamped, (a, b) => a + b));

        // One axis of a vector value: the other axes are read fresh each frame.
        internal static TweenerCore<Vector3, Vector3, VectorOptions> Axis(object target, Func<float> get, Action<float> set, float end, float d)
            => new TweenerCore<Vector3, Vector3, VectorOptions>(target, d, Lerp(get, set, end, (a, b, p) => a + (b - a) * p, (a, b) => a + b));

        internal static TweenerCore<Vector2, Vector2, VectorOptions> V2(object target, Func<Vector2> get, Action<Vector2> set, Vector2 end, float d)
            => new TweenerCore<Vector2, Vector2, VectorOptions>(target, d, Lerp(get, set, end, (a, b, p) => a + (b - a) * p, (a, b) => a + b));

        internal static TweenerCore<Color, Color, ColorOptions> Col(object target, Func<Color> get, Action<Color> set, Color end, float d)
            => new TweenerCore<Color, Color, ColorOptions>(target, d, Lerp(get, set, end, Color.LerpUnclamped, (a, b) => a + b));

        // Alpha only: the other channels are read fresh each frame.
        internal static TweenerCore<Color, Color, ColorOptions> Fade(object target, Func<Color> get, Action<Color> set, float end, float d)
            => new TweenerCore<Color, Color, ColorOptions>(target, d, Lerp(() => get().a,
                a => { Color c = get(); c.a = a; set(c); }, end, (a, b, p) => a + (b - a) * p, (a, b) => a + b));

        internal static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotate(Transform t, bool local, Vector3 end, float d, RotateMode mode)
            => new TweenerCore<Quaternion, Vector3, QuaternionOptions>(t, d, rel =>
            {
                Quaternion startRot = local ? t.localRotation : t.rotation;
                Vector3 startEuler = startRot.eulerAngles;
                Action<Quaternion> set = q => { if (local) t.localRotation = q; else t.rotation = q; };
                switch (mode)
                {
                    case RotateMode.LocalAxisAdd: return p => set(startRot * Quaternion.Euler(end * p));
                    case RotateMode.WorldAxisAdd: return p => set(Quaternion.Euler(end * p) * startRot);
                    case RotateMode.FastBeyond360:
                        Vector3 to = rel ? startEuler + end : end;
                        return p => set(Quaternion.Euler(Vector3.LerpUnclamped(startEuler, to, p)));
                    default:
                        Quaternion target = Quaternion.Euler(rel ? startEuler + end : end);
                        return p => set(Quaternion.SlerpUnclamped(startRot, target, p));
                }
            });
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => Tw.V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
            => Tw.Axis(target, () => target.localScale.y, y => { var v = target.localScale; v.y = y; target.localScale = v; }, endValue, duration);

        /// <summary>
        /// The snapping argument is ignored here and in the other shortcuts that take it, whereas
        /// DOTween rounds the tweened values to whole numbers when it is true.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Tw.Axis(target, () => target.position.y, y => { var v = target.position; v.y = y; target.position = v; }, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Tw.V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Tw.Axis(target, () => target.localPosition.x, x => { var v = target.localPosition; v.x = x; target.localPosition = v; }, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Tw.Axis(target, () => target.localPosition.y, y => { var v = target.localPosition; v.y = y; target.localPosition = v; }, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => Tw.Axis(target, () => target.localPosition.z, z => { var v = target.localPosition; v.z = z; target.localPosition = v; }, endValue, duration);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Tw.Rotate(target, false, endValue, duration, mode);
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Tw.Rotate(target, true, endValue, duration, mode);

        /// <summary>Shakes the position along <paramref name="strength"/> <paramref name="vibrato"/> times, back to the start at the end.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
            => new TweenerCore<Vector3, Vector3[], ShakeOptions>(target, duration, rel =>
            {
                // This shakes the world position, whereas DOTween's Transform shake tweens
                // localPosition, so the two differ under a moved, rotated or scaled parent.
                Vector3 start = target.position;
                return p =>
                {
                    // The randomness and randomnessMode arguments are ignored, and the offset is a
                    // sine along strength that fades linearly when fadeOut is set, whereas DOTween
                    // moves to random directions within strength.
                    float wave = p >= 1f ? 0f : MathF.Sin(p * Math.Max(1, vibrato) * 2f * MathF.PI) * (fadeOut ? 1f - p : 1f);
                    Vector3 v = start + strength * wave;
                    if (snapping) v = new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z));
                    target.position = v;
                };
            });

        /// <summary>Kills the playing tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue, int propertyID, float duration)
            => Tw.Float(target, () => target.GetFloat(propertyID), v => target.SetFloat(propertyID, v), endValue, duration);
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, string property, float duration)
        {
            int id = Shader.PropertyToID(property);
            return Tw.Col(target, () => target.GetColor(id), c => target.SetColor(id, c), endValue, duration);
        }
        public static TweenerCore<Vector4, Vector4, VectorOptions> DOVector(this Material target, Vector4 endValue, int propertyID, float duration)
            => new TweenerCore<Vector4, Vector4, VectorOptions>(target, duration, Tw.Lerp(() => target.GetVector(propertyID),
                v => target.SetVector(propertyID, v), endValue, (a, b, p) => a + (b - a) * p, (a, b) => a + b));
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Tw.V2(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Tw.V2(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false)
            => Tw.V3(target, () => target.anchoredPosition3D, v => target.anchoredPosition3D = v, endValue, duration);
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => new TweenerCore<Vector2, Vector2, VectorOptions>(target, duration, Tw.Lerp(() => target.anchoredPosition.y,
                y => { var v = target.anchoredPosition; v.y = y; target.anchoredPosition = v; }, endValue, (a, b, p) => a + (b - a) * p, (a, b) => a + b));

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue, float duration)
            => Tw.Col(target, () => target.color, c => target.color = c, endValue, duration);
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
            => Tw.Col(target, () => target.color, c => target.color = c, endValue, duration);
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
            => Tw.Fade(target, () => target.color, c => target.color = c, endValue, duration);
    }

    public static class ShortcutExtensionsTMPText
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this TMP_Text target, Color endValue, float duration)
            => Tw.Col(target, () => target.color, c => target.color = c, endValue, duration);
    }
}
