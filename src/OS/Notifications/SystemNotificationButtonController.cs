/*
 * Tints the close button's image red while the pointer is over it and white when it leaves, and on
 * click plays a short scale pulse up to animationScaleFactor and back to 1 over about 0.2 seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OS.Notifications {

    public class SystemNotificationButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

        [SerializeField] private Image closeButtonImage;
        [SerializeField] private float animationScaleFactor = 1.2f;

        /// <summary>
        /// Stays null until the first click; because nothing clears it afterwards, the pulse plays
        /// only on that first click.
        /// </summary>
        private Sequence seq;

        public void OnPointerEnter(PointerEventData eventData) {
            closeButtonImage.color = Color.red;
        }

        public void OnPointerExit(PointerEventData eventData) {
            closeButtonImage.color = Color.white;
        }

        public void OnPointerClick(PointerEventData eventData) {
            if (seq == null) {
                PlayOpenAnimation();
            }
        }

        private void PlayOpenAnimation() {
            seq = DOTween.Sequence();
            seq.Append(closeButtonImage.transform.DOScale(animationScaleFactor, .1f));
            seq.Join(closeButtonImage.transform.DOScale(animationScaleFactor, .1f));
            seq.Append(closeButtonImage.transform.DOScale(1, .1f));
            seq.Join(closeButtonImage.transform.DOScale(1, .1f));
        }
    }
}
