/*
 * Builds the volume mixer on Start. It creates one element each for Music, SFX and Ambience under
 * the body object, wires each one's mute and slider events, and starts each from the stored volume
 * and mute state. Slider changes are saved through a debouncer that OnDestroy disposes. Once every
 * element has finished its async setup, the owning window is told that spawning is complete.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Audio;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Windows
{
    public class VolumeMixerController : MonoBehaviour
    {
        [SerializeField] private GameObject volumeMixerBody;
        [SerializeField] private GameObject volumeMixerElementPrefab;

        private List<VolumeMixerElementController> mixerElementControllers;

        /// <summary>
        /// One debouncer is shared by all channels, and every slider change goes through it.
        /// </summary>
        private readonly VolumeSaveDebouncer volumeSaveDebouncer = new(0.25f);

        private WindowController windowController;

        private void Awake()
        {
            // Start calls windowController at the end without a check, so a WindowController is
            // needed on this object.
            TryGetComponent(out windowController);
        }

        private void OnDestroy()
        {
            volumeSaveDebouncer.Dispose();
        }

        /// <summary>
        /// Elements are set up one after another: each awaits its localized text before the next
        /// one is instantiated.
        /// </summary>
        async void Start()
        {
            mixerElementControllers = new List<VolumeMixerElementController>();

            foreach (var audioChannel in new[]
                     {
                         AudioChannel.Music,
                         AudioChannel.SFX,
                         AudioChannel.Ambience
                     })
            {
                var volumeMixerElementGameObject = Instantiate(volumeMixerElementPrefab, volumeMixerBody.transform);
                var elementController = volumeMixerElementGameObject.GetComponent<VolumeMixerElementController>();
                mixerElementControllers.Add(elementController);

                // Setup action for mute button
                var muteButtonAction = new UnityEvent();
                // foreach gives each iteration its own variables, so every lambda targets its own
                // element and channel.
                muteButtonAction.AddListener(() => { elementController.ToggleMuteState(); });

                // Setup action for slider
                var sliderAction = new UnityEvent<float>();
                sliderAction.AddListener((float value) =>
                {
                    // The label update sets the mute state (zero counts as muted). The value is
                    // then stored so unmuting can restore it, and finally the volume is applied
                    // and queued for saving.
                    elementController.SetVolumeLevelLabel(value);
                    elementController.DidChangeValueOnSliderUI(value);
                    volumeSaveDebouncer.ApplyAndRequestSave(audioChannel, value);
                });

                var initialValue = DesktopExplorerUtils.GetChannelVolume(audioChannel);
                var isMuted = DesktopExplorerUtils.IsChannelMuted(audioChannel);
                await elementController.SetupVolumeMixerElement(audioChannel, 
                    audioChannel == AudioChannel.Master ? "OS_VolumeMixer_MuteAll" : "OS_VolumeMixer_Mute",
                    initialValue, isMuted, sliderAction, muteButtonAction);
            }
            
            // Runs only after the last element's setup has completed.
            windowController.FinalizeFirstTimeSpawning();
        }
    }

}
