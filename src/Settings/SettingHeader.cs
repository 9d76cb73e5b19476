/*
 * Colours a header's Image on select and deselect and passes each event on to the Button on the
 * same GameObject, so the button still gets its own select handling. Both components are fetched
 * once in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Settings
{
    public class SettingHeader : MonoBehaviour, ISelectHandler, IEventSystemHandler, IDeselectHandler
    {
        [SerializeField] private Color defaultColor;
        [SerializeField] private Color selectedColor;

        private Button buttonRef;
        private Image imageRef;

        void Awake()
        {
            TryGetComponent(out buttonRef);
            TryGetComponent(out imageRef);
        }

        public void OnSelect(BaseEventData eventData)
        {
            imageRef.color = selectedColor;
            buttonRef.OnSelect(eventData);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            imageRef.color = defaultColor;
            buttonRef.OnDeselect(eventData);
        }
    }
}
