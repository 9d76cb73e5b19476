/*
 * Shows one mixer row: channel title, slider, percentage label and mute button. currentValue holds
 * the last value set by setup or the slider, so unmuting shows it again. muteState and the button
 * sprite follow the displayed value: zero counts as muted and is also written to
 * DesktopExplorerUtils. Setup sets AudioChannel and attaches the supplied listeners, so it must
 * run before mute calls. The background color comes from theme events through ThemeHandler.
 */
using Event;
using Cysharp.Threading.Tasks;
using Audio;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;

namespace Windows
{
    public class VolumeMixerElementController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text muteLabel;
        [SerializeField] private Slider slider;
        [SerializeField] private Image backgroundImage;
        [SerializeField] private TMP_Text volumeLevelLabel;
        [SerializeField] private Button muteButton;
        [SerializeField] private Image muteBtnImage;
        [SerializeField] private Sprite channelUnmuteSprite;
        [SerializeField] private Sprite channelMuteSprite;
        
        private bool muteState;

        private ThemeHandler themeHandler;
        /// <summary>
        /// Assigned in setup, and every mute write uses it, so before setup it holds the enum's
        /// default value.
        /// </summary>
        public AudioChannel AudioChannel { get; set; }

        private float currentValue;

        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }

        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public async UniTask SetupVolumeMixerElement(AudioChannel audioChannel, string muteLocKey, float sliderInitialValue, bool isMuted, 
            UnityEvent<float> sliderAction, UnityEvent muteAction)
        {
            AudioChannel = audioChannel;
            // The two awaits come before any listener is attached, so slider events fired
            // meanwhile never reach sliderAction.
            title.text = await audioChannel.GetLocalizedString();
            muteLabel.text = await LocalizationUtils.GetLocalizedOSString(muteLocKey);
            // The initial value is kept in currentValue even when the channel starts muted, so a
            // later unmute shows it.
            UpdateSliderValue(sliderInitialValue);
            slider.onValueChanged.AddListener(sliderAction.Invoke);
            // Both branches end in SetVolumeLevelLabel, so an initial value of 0 leaves the
            // element displayed as muted either way.
            if (isMuted)
                MuteMixerElement();
            else
                UnMuteMixerElement();
            muteButton.onClick.AddListener(muteAction.Invoke);
        }

        public void MuteMixerElement()
        {
            // Displays 0, which sets muteState, the mute sprite and the channel mute flag, while
            // currentValue keeps the old level.
            SetSliderDisplayValues(0);
            muteBtnImage.sprite = channelMuteSprite;
        }

        public void UnMuteMixerElement()
        {
            // The sprite set here is replaced by the mute sprite when currentValue is 0, because
            // the display update runs afterward.
            muteBtnImage.sprite = channelUnmuteSprite;
            SetSliderDisplayValues(currentValue);
        }

        private void UpdateSliderValue(float newValue)
        {
            currentValue = newValue;
            SetSliderDisplayValues(newValue);
        }

        public void DidChangeValueOnSliderUI(float value)
        {
            currentValue = value;
        }

        private void SetSliderDisplayValues(float newValue)
        {
            // Setting the value without notification keeps sliderAction from firing, so
            // programmatic changes are neither saved nor counted as user input.
            slider.SetValueWithoutNotify(newValue);
            SetVolumeLevelLabel(newValue);
        }

        public void SetVolumeLevelLabel(float value)
        {
            // Only values strictly above zero count as unmuted.
            if (value > 0f)
            {
                muteState = false;
                muteBtnImage.sprite = channelUnmuteSprite;
                DesktopExplorerUtils.SetChannelMute(AudioChannel, false);
            }
            else
            {
                muteState = true;
                muteBtnImage.sprite = channelMuteSprite;
                DesktopExplorerUtils.SetChannelMute(AudioChannel, true);
            }

            // Example: 0.756 becomes 75.6, and the int cast truncates it to the label "75".
            var volumeLevel = value * 100;
            
            volumeLevelLabel.text = ((int)volumeLevel).ToString();
        }

        public void ApplyTheme(DETheme deTheme)
        {
            backgroundImage.color = deTheme.DefaultBg;
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ToggleMuteState()
        {
            // muteState was last set by SetVolumeLevelLabel. The SetChannelMute call after each
            // branch is the last mute flag written for the channel.
            if (muteState)
            {
                UnMuteMixerElement();
                DesktopExplorerUtils.SetChannelMute(AudioChannel, false);
            }
            else
            {
                MuteMixerElement();
                DesktopExplorerUtils.SetChannelMute(AudioChannel, true);
            }
        }
    }
}
