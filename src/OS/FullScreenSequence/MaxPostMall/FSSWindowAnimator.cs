/*
 * Animates a UI window between its current rect and a configured target rect with DOTween.
 * Maximizing records the current anchored position and size, then tweens both to finalPosition and
 * finalWindowSize; minimizing tweens both back to the recorded values. Each run first kills all
 * tweens on the RectTransform, so starting one direction stops the other midway.
 */
using DG.Tweening;

using UnityEngine;

namespace OS.FullScreenSequence.MaxPostMall
{
	public class FSSWindowAnimator : MonoBehaviour
	{
		[SerializeField] private RectTransform windowRectTransform;
		[SerializeField] private Vector3 finalPosition;
		[SerializeField] private Vector2 finalWindowSize;
		
		private Sequence restoreSequence;
		
		private Sequence minimizeSequence;
		
		/// <summary>
		/// Filled only by RunMaximizeAnimation, so RunMinimizeAnimation needs a maximize to have
		/// run first.
		/// </summary>
		private Vector3 originalPosition;
		private Vector2 originalWindowSize;
		
		private float restoreAnimationDuration = .2f;
		
		private float minimizeAnimationDuration = .2f;
		
		public void RunMinimizeAnimation()
		{
		    if (minimizeSequence?.IsActive() == true)
		        minimizeSequence.Kill();      

		    // Also stops a maximize still in progress, because its tweens target the same
		    // RectTransform.
		    DOTween.Kill(windowRectTransform);
		    
		    minimizeSequence = DOTween.Sequence();

		    minimizeSequence.Join(windowRectTransform
		        .DOSizeDelta(originalWindowSize, minimizeAnimationDuration)
		        .SetEase(Ease.InOutQuad));

		    minimizeSequence.Join(windowRectTransform
		        .DOAnchorPos3D(originalPosition, minimizeAnimationDuration)
		        .SetEase(Ease.InOutQuad));
		}

		public void RunMaximizeAnimation()
		{
			DOTween.Kill(windowRectTransform);
			
			if (restoreSequence?.IsActive() == true)
				restoreSequence.Kill();

			restoreSequence = DOTween.Sequence();
			originalPosition = windowRectTransform.anchoredPosition3D;
	    	originalWindowSize = windowRectTransform.sizeDelta;

			restoreSequence.Join(windowRectTransform
		        .DOAnchorPos3D(finalPosition, restoreAnimationDuration)
		        .SetEase(Ease.OutBack, 0.8f)
		    );
		    
		    restoreSequence.Join(windowRectTransform
		        .DOSizeDelta(finalWindowSize, restoreAnimationDuration)
		        .SetEase(Ease.OutBack, 0.8f));
		}
		
		public void TestMinimize()
		{
			RunMinimizeAnimation();
		}
		
		public void TestMaximize()
		{
			RunMaximizeAnimation();
		}
	}

}
