/*
 * Listens for tower events and switches the ripple component of its own volume profile on or off
 * when an ActivateTowerRipple event arrives, using the event's RippleEnabled flag. The component
 * is looked up before subscribing, so the field is already filled by the time a message arrives,
 * unless the lookup failed. OnDestroy removes the subscription so the observer stops calling a
 * destroyed object.
 */
using Event;
using Event.Tower;
using OS.PostProcessing;
using OS.PostProcessing.Ripple;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

// ReSharper disable InconsistentNaming

namespace OS.Daemon
{
	public class TowerDaemonVFX : MonoBehaviour, IDESubscriber<DETowerEvent>
	{
		[SerializeField] private Volume postProcessVolume;
		private RippleVolume rippleVolume;

		private void Awake()
		{
			FetchPostProcessingFX();
			DETowerObserver.Instance.AddSubscriber(this, false);
		}
		
		private void OnDestroy()
		{
			DETowerObserver.Instance.DeleteSubscriber(this);
		}

		private void FetchPostProcessingFX()
		{
			postProcessVolume.profile.TryGet(out rippleVolume);
			if (!rippleVolume)
				Debug.LogError("Couldn't find rippleVolume profile");
		}

		private void SetRippleDistortionActive(bool isActive) => rippleVolume.active = isActive;

		public void ReceiveMessage(DETowerEvent deEvent)
		{
			// Other event types are ignored.
			if (deEvent.Type == TowerEventType.ActivateTowerRipple)
				SetRippleDistortionActive(deEvent.RippleEnabled);
		}
	}
}
