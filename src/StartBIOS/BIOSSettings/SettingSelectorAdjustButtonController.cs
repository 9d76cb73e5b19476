/*
 * Swaps an adjust button's background and label between a hover color pair and an exit color pair,
 * with OnHover and OnExitHover called from outside. OnEnable resets to the exit pair, so a button
 * that is re-enabled does not keep a hover tint from before it was disabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StartBIOS.BIOSSettings
{
    public class SettingSelectorAdjustButtonController : MonoBehaviour
    {
        [SerializeField] public Image image;
        [SerializeField] public TMP_Text buttonText;
        [SerializeField] public Color buttonOnHoverColor;
        [SerializeField] public Color textOnHoverColor;
        [SerializeField] public Color buttonOnExitColor;
        [SerializeField] public Color textOnExitColor;

        private void OnEnable()
        {
            image.color = buttonOnExitColor;
            buttonText.color = textOnExitColor;
        }

        public void OnHover()
        {
            image.color = buttonOnHoverColor;
            buttonText.color = textOnHoverColor;
        }

        public void OnExitHover()
        {
            image.color = buttonOnExitColor;
            buttonText.color = textOnExitColor;
        }
    }
}
