/*
 * Shows one ISetting as a name and its current option, with arrows that cycle through the option
 * strings. SetupSetting caches the options and the current index; each arrow step wraps the index,
 * hands the new string to SetNewSetting and redraws the labels. SetupSetting uses the Image found
 * in Awake, so it must be called after Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Settings
{
    public class SettingOptionController : MonoBehaviour, ISelectHandler, IEventSystemHandler, IDeselectHandler
    {
        [Header("UI References")]
        [SerializeField] private TMP_Text settingNameLabel;
        [SerializeField] private TMP_Text settingValueLabel;
        [SerializeField] private Sprite selectedSprite;
        [SerializeField] private GameObject leftArrow;
        [SerializeField] private GameObject rightArrow;

        private Image imageRef;
        private Button buttonRef;
        private ISetting setting;
        private int settingOptionIndex;
        private List<string> settingOptions;

        public void SetupSetting(ISetting setting)
        {
            this.setting = setting;

            // Cleanup visuals to work with settings UI chain.
            imageRef.sprite = null;
            imageRef.color = Color.clear;
            settingOptions = this.setting.GetValueOptions();
            settingOptionIndex = this.setting.GetCurrentOptionIndex();
            RenderSetting();
        }

        private void RenderSetting()
        {
            settingNameLabel.text = setting.DisplayName;
            // Throws if the index from GetCurrentOptionIndex lies outside the options list.
            settingValueLabel.text = settingOptions[settingOptionIndex];
        }

        void Awake()
        {
            TryGetComponent(out imageRef);
            TryGetComponent(out buttonRef);
            leftArrow.SetActive(false);
            rightArrow.SetActive(false);
        }

        public void OnSelect(BaseEventData eventData)
        {
            imageRef.sprite = selectedSprite;
            imageRef.color = Color.white;
            leftArrow.SetActive(true);
            rightArrow.SetActive(true);
            buttonRef.OnSelect(eventData);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            imageRef.sprite = null;
            imageRef.color = Color.clear;
            leftArrow.SetActive(false);
            rightArrow.SetActive(false);
            buttonRef.OnDeselect(eventData);
        }

        /// <summary>
        /// Wraps from the first option to the last: with three options, 0 becomes -1 and then 2;
        /// the modulo leaves any in-range index unchanged.
        /// </summary>
        public void ShowPreviousOption()
        {
            settingOptionIndex--;
            if (settingOptionIndex < 0)
            {
                settingOptionIndex = settingOptions.Count - 1;
            }

            settingOptionIndex %= settingOptions.Count;

            string newValue = settingOptions[settingOptionIndex];
            // The returned UniTask isn't awaited, so the labels update before the setting
            // finishes.
            setting.SetNewSetting(newValue);
            RenderSetting();
        }

        public void ShowNextOption()
        {
            settingOptionIndex++;
            // With three options, 2 becomes 3 and then 0. An empty options list makes the modulo
            // divide by zero and throw.
            settingOptionIndex %= settingOptions.Count;

            string newValue = settingOptions[settingOptionIndex];
            setting.SetNewSetting(newValue);
            RenderSetting();
        }
    }
}
