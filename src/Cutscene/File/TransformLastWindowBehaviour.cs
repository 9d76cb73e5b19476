/*
 * Moves the window most recently spawned by the cutscene when this timeline clip starts, toward a
 * point computed from its parent's size and its own size. A coroutine updates the anchored
 * position in discrete steps at a simulated frame rate and eases each step through a curve, so the
 * motion looks deliberately choppy rather than smooth.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.File
{
    /// <summary>
    /// Receives the last window spawn by this cutscene and moves it
    /// to our position preset.
    /// </summary>
    public class TransformLastWindowBehaviour : PlayableBehaviour
    {
        public float AnimationDuration;
        public bool Played;
        
        private Tween tween;
        private RectTransform rectTransform;
        private Vector3 startPosition;
        private Vector3 endPosition;
        private Vector2 newPivot;
        private Vector2 newMinAnchor;
        private Vector2 newMaxAnchor;

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (!CutsceneController.LastSpawnedCutsceneGameObject)
            {
                Debug.Log("No last spawned cutscene GameObject, behavior should run only after a window has been spawned");
                return;
            }

            var gameObject = CutsceneController.LastSpawnedCutsceneGameObject;
            rectTransform = gameObject.GetComponent<RectTransform>();
            var parentRT = rectTransform.parent as RectTransform;
            if (!parentRT)
            {
                Debug.LogWarning("TransformLastWindowBehaviour - Last spawned Game Object has no parent rectTransform...?");
                return;
            }

            Vector2 parentSize = parentRT.rect.size;
            // Gives half the spare width and minus half the spare height; for a 1920x1080 parent
            // and an 800x600 window, dest is (560, -240).
            Vector2 dest = new Vector2(parentSize.x / 2, -parentSize.y / 2) -
                           new Vector2(rectTransform.rect.width / 2, -1 * (rectTransform.rect.height / 2));

            var easeInOutCurve = AnimationCurve.EaseInOut(0, 0, 1, 1f);
            DECoroutineRunner.Run(ChunkyMoveToPositionWithEase(rectTransform, dest, AnimationDuration, 20f, easeInOutCurve));
        }

        // ReSharper disable Unity.PerformanceAnalysis
        private IEnumerator ChunkyMoveToPositionWithEase(
            RectTransform target,
            Vector2 finalPos,
            float duration,
            float simulatedFPS,
            AnimationCurve easeCurve)
        {
            Vector2 startPos = target.anchoredPosition;
            // At least one step, so a zero duration still lands on the target; for example, 1.5
            // seconds at 20 fps gives 30 steps of 0.05 seconds each.
            int steps = Mathf.Max(1, Mathf.RoundToInt(simulatedFPS * duration));
            float stepTime = 1f / simulatedFPS;

            for (int i = 1; i <= steps; i++)
            {
                // t runs from 1/steps up to exactly 1, so the first step already moves the window
                // and the last step reaches the end of the curve.
                float t = (float)i / steps;
                float easedT = easeCurve.Evaluate(t);
                target.anchoredPosition = Vector2.LerpUnclamped(startPos, finalPos, easedT);
                // Unscaled time so animations are not stuck.
                yield return new WaitForSecondsRealtime(stepTime);
            }

            // Sets the exact target so the end position does not depend on the curve's value at 1.
            target.anchoredPosition = finalPos;
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            tween?.Kill();
        }
    }
}
