/*
 * Spins a target object endlessly about its Y axis while this component is enabled, and kills the
 * tween when it is disabled.
 */
using DG.Tweening;
using UnityEngine;

namespace OS.FullScreenSequence.MaxPostMall
{
	public class LoginPictureSpinner : MonoBehaviour
	{
		[SerializeField] private GameObject spinTarget;

		[SerializeField] private Ease spinEase = Ease.Linear;
		private float degreesPerSecond = 15f;
		
		private Tween spinTween;
		
		
		private void OnEnable()
		{
			StartSpinning();
		}

		private void OnDisable()
		{
			StopSpinning();
		}

		private void StartSpinning()
		{
			if (!spinTarget) return;
			StopSpinning();        // safety: kill any old tween

			// At 15 degrees per second this is 24 seconds per turn.
			float duration = 360f / degreesPerSecond;   // seconds to turn exactly one complete spin

			spinTween = spinTarget.transform
				.DORotate(
					new Vector3(0, -360f, 0),      // full turn
					duration,
					RotateMode.FastBeyond360)
				.SetEase(spinEase)
				.SetLoops(-1, LoopType.Restart)    // loop forever
				.SetUpdate(true);                  // ignore Time.timeScale
		}

		private void StopSpinning()
		{
			spinTween?.Kill();
			spinTween = null;
		}
	}
}
