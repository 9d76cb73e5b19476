using UnityEngine;
using UnityEngine.EventSystems;

namespace Program
{
	/// <summary>
	/// Limits scroll delta magnitude per event to keep desktop icon scrolling readable.
	/// </summary>
	public class ScrollDeltaClamper : MonoBehaviour, IScrollHandler
	{
		// Maximum scroll delta magnitude per event
		[SerializeField] private float maxDeltaPerEvent = 0.5f;

		public void OnScroll(PointerEventData eventData)
		{
			// Keeps direction but caps length. With the default 0.5, a delta of (0, 3) becomes (0,
			// 0.5).
			eventData.scrollDelta = Vector2.ClampMagnitude(eventData.scrollDelta, maxDeltaPerEvent);
		}
	}
}
