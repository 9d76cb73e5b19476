/*
 * Shakes the desktop while the clip plays. At clip start, the desktop layout under WindowCanvas
 * and every object tagged SoftwareWindow get an endless vertical yo-yo tween from
 * RectTransformRumbler. Windows spawned meanwhile are added when their WindowSpawned OS events
 * arrive. All rumbles stop and positions are restored when the clip pauses near its end or the
 * graph stops. RectTransformRumbler keeps a single static dictionary of tweens and original
 * positions, so each RectTransform has at most one rumble and StopAllRumbles affects every caller.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Event;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Utils;

namespace Cutscene.UI
{
    public class ShakingScreenAsset : PlayableAsset
    {
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return ScriptPlayable<ShakingScreenBehaviour>.Create(graph);
        }
    }

    public class ShakingScreenBehaviour : PlayableBehaviour, IDESubscriber<DEOSEvent>
    {
        private Canvas canvas;
        private Tween rumbleTween;
        private bool hasEnded;

        /// <summary>
        /// Subscribing and finding the canvas happen once per graph start, not once per clip play.
        /// WindowCanvas must exist or GetComponent throws.
        /// </summary>
        public override void OnGraphStart(Playable playable)
        {
            base.OnGraphStart(playable);
            DEOSObserver.Instance.AddSubscriber(this, false);
            canvas = GameObject.Find("WindowCanvas").GetComponent<Canvas>();
        }
       
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            // Resetting the flag lets a replayed clip run its end handling again.
            hasEnded = false;
            base.OnBehaviourPlay(playable, info);
            
            // Enumerating a Transform yields only its direct children, so the DesktopLayout tag is
            // matched one level below the canvas.
            var desktopLayoutRectTransform = canvas.transform.Cast<Transform>().FirstOrDefault(t => t.CompareTag("DesktopLayout"))?.GetComponent<RectTransform>();
            if (desktopLayoutRectTransform)
            {
                RectTransformRumbler.StartRumble(desktopLayoutRectTransform);
            }

            var windows = GameObject.FindGameObjectsWithTag("SoftwareWindow");
            foreach (var window in windows)
            {
                var windowRectTransform = window.GetComponent<RectTransform>();
                if (windowRectTransform)
                {
                    RectTransformRumbler.StartRumble(windowRectTransform);
                }
            }
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (hasEnded)
            {
                return;
            }
			
            // A zero effective speed, as set by CutsceneController.PauseCutscene, is not treated
            // as the end. It also keeps the division below away from zero.
            if (info.effectiveSpeed == 0)
            {
                return;
            }
            
            var time = playable.GetTime();
            var duration = playable.GetDuration();
            
            // The end margin is one second of clip time scaled by speed. For a 3 s clip at speed
            // 1, a pause at 2 s or later ends the shake and a pause at 1 s does not. At speed 2
            // the margin shrinks to 0.5 s.
            if (time >= duration - 1 / info.effectiveSpeed)
            {
	            hasEnded = true;
                RectTransformRumbler.StopAllRumbles();
                DEOSObserver.Instance.DeleteSubscriber(this);
            }
        }

        /// <summary>
        /// Stopping the graph always stops every rumble and unsubscribes, even if the end was
        /// already handled in OnBehaviourPause.
        /// </summary>
        public override void OnGraphStop(Playable playable)
		{
			base.OnGraphStop(playable);
			RectTransformRumbler.StopAllRumbles();
			DEOSObserver.Instance.DeleteSubscriber(this);
		}

		public void ReceiveMessage(DEOSEvent deEvent)
		{
			if (deEvent.OSEventType != DEOSEventType.WindowSpawned)
			{
				return;
			}

			// Uses the window controller carried by the spawn event. Windows without a
			// RectTransform are skipped.
			var windowRectTransform = deEvent.WindowController.GetComponent<RectTransform>();
			if (!windowRectTransform)
			{
				return;
			}

			RectTransformRumbler.StartRumble(windowRectTransform);
		}
    }
    
    public static class RectTransformRumbler
    {
		private static readonly Dictionary<RectTransform, RumbleData> ActiveRumbles = new();

        private class RumbleData
        {
            public Vector2 OriginalPos;
            public Tween Tween;
        }

        /// <summary>
        /// Moves the rect 3 units up and back every 0.05 s half-cycle, looping forever (-1) in
        /// yo-yo mode relative to where it started. A rect that is already rumbling is ignored, so
        /// its stored original position is never replaced by a mid-shake value.
        /// </summary>
        public static void StartRumble(RectTransform rect, float amplitude = 3f, float duration = 0.05f)
        {
            if (!rect)
            {
                return;
            }

            if (ActiveRumbles.ContainsKey(rect))
            {
                return;
            }
            
			// Captured before the tween starts so StopRumble and StopAllRumbles can put the rect
			// back exactly.
			var originalPos = rect.anchoredPosition;
            
            var newTween = rect.DOAnchorPosY(amplitude, duration)
				.SetRelative()
				.SetLoops(-1, LoopType.Yoyo)
				.SetEase(Ease.Linear);

			ActiveRumbles.Add(rect,new RumbleData { OriginalPos = originalPos, Tween = newTween });
        }

        public static void StopRumble(RectTransform rect)
        {
            if (!rect)
            {
                return;
            }

            if (!ActiveRumbles.TryGetValue(rect, out var data))
            {
                return;
            }
            
            // The tween is killed before the position is restored so it cannot move the rect again
            // afterwards.
            data.Tween.Kill();
			rect.anchoredPosition = data.OriginalPos;
            ActiveRumbles.Remove(rect);
        }
        
		public static void StopAllRumbles()
		{
			foreach (var kvp in ActiveRumbles)
			{
				kvp.Value.Tween.Kill();
				// A key whose RectTransform has been destroyed still has its tween killed, but its
				// position is not restored.
				if (kvp.Key) kvp.Key.anchoredPosition = kvp.Value.OriginalPos;
			}
			
			// Clearing happens after the loop, because removing entries while enumerating a
			// dictionary throws.
			ActiveRumbles.Clear();
		}
	}
}
