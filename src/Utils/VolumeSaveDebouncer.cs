using System.Collections.Generic;
using System.Threading;
using Audio;
using Cysharp.Threading.Tasks;
using Settings;

namespace Utils
{
    /// <summary>
    /// Debounces volume setting saves per-channel.
    /// Applies volume immediately but defers the save until user stops interacting.
    /// </summary>
    public class VolumeSaveDebouncer : System.IDisposable
    {
        private const float DefaultDebounceSeconds = 0.25f;
        
        private readonly float debounceSeconds;
        private readonly Dictionary<AudioChannel, CancellationTokenSource> pendingSaves = new();

        public VolumeSaveDebouncer(float debounceSeconds = DefaultDebounceSeconds)
        {
            // Each request restarts this window, so with the 0.25 s default, values sent every 0.1
            // s save once, 0.25 s after the last.
            this.debounceSeconds = debounceSeconds;
        }

        /// <summary>
        /// Apply volume immediately and schedule a debounced save.
        /// </summary>
        /// <param name="channel">The audio channel being adjusted</param>
        /// <param name="value">Volume value</param>
        public void ApplyAndRequestSave(AudioChannel channel, float value)
        {
            var volumeSetting = DesktopExplorerUtils.GetVolumeSettingForChannel(channel);
            volumeSetting.ApplyValue(value);
            
            // Cancel previous pending save for this channel
            if (pendingSaves.TryGetValue(channel, out var existingCts))
            {
                // Cancelling makes the superseded delay throw, so only the newest value per
                // channel is saved.
                existingCts.Cancel();
                existingCts.Dispose();
            }
            
            var cts = new CancellationTokenSource();
            // Entries are removed only in Dispose, so every channel adjusted since construction is
            // saved again there.
            pendingSaves[channel] = cts;
            SaveAfterDelay(volumeSetting, cts.Token).Forget();
        }

        private async UniTaskVoid SaveAfterDelay(FloatDESetting setting, CancellationToken token)
        {
            try
            {
                // The token guards only the delay; a cancel after Save has started does not stop
                // it.
                await UniTask.Delay(System.TimeSpan.FromSeconds(debounceSeconds), cancellationToken: token);
                await setting.Save();
            }
            catch (System.OperationCanceledException)
            {
                // Debounce canceled
            }
        }

        /// <summary>
        /// Cancel all pending saves and flush current values immediately.
        /// </summary>
        public void Dispose()
        {
            foreach (var kvp in pendingSaves)
            {
                // The flush saves are not awaited, so Dispose returns before they finish.
                kvp.Value.Cancel();
                kvp.Value.Dispose();
                // Flush current value
                DesktopExplorerUtils.GetVolumeSettingForChannel(kvp.Key).Save().Forget();
            }
            pendingSaves.Clear();
        }
    }
}
