/*
 * Highlights a settings category. It starts deselected. Selecting it shows the frame, applies the
 * selected header color and passes this container to the settings screen controller's
 * RenderContainerStates. Deselecting it hides the frame and restores the header color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace StartBIOS.BIOSSettings
{
    public class BIOSSettingCategoryContainerController : MonoBehaviour
    {
        [SerializeField] private Image frame;
        [SerializeField] private Image containerHeader;
        [SerializeField] private Color deselectedColor;
        [SerializeField] private Color selectedColor;
        [SerializeField] private SettingsScreenController settingsController;

        private void Start()
        {
            DeselectContainer();
        }

        public void SetSelectedContainer()
        {
            frame.gameObject.SetActive(true);
            containerHeader.color = selectedColor;
            settingsController.RenderContainerStates(this);
        }

        public void DeselectContainer()
        {
            frame.gameObject.SetActive(false);
            containerHeader.color = deselectedColor;
        }
    }
}
