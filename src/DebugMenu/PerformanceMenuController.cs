/*
 * Drives a debug panel of text labels for frame rate, memory, rendering and hardware figures, plus
 * three buttons that set the application's target frame rate. Each frame, Update stores one FPS
 * sample in a fixed ring buffer and updates a running min and max. Once at least half a second of
 * unscaled time has passed, it rewrites the FPS, memory and rendering labels from those samples
 * and from Profiler, QualitySettings and Camera queries. Enabling resets all sampling state and
 * the GC baseline, subscribes the buttons and writes hardware info once; disabling unsubscribes
 * the buttons.
 */
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;

namespace DebugMenu
{
    public class PerformanceMenuController : MonoBehaviour
    {
        /// <summary>
        /// The timer is set back to zero rather than reduced by this amount, so any time beyond 0.5
        /// s is dropped at each refresh.
        /// </summary>
        private const float STATS_REFRESH_INTERVAL = 0.5f;
        /// <summary>
        /// Ring buffer length for the average; at 60 FPS this covers about one second of frames.
        /// </summary>
        private const int FPS_SAMPLE_COUNT = 60;
        private const int FPS_CAP_30 = 30;
        private const int FPS_CAP_60 = 60;
        /// <summary>
        /// RefreshRenderingStats compares the current target against this value to show "Uncapped"
        /// instead of a number.
        /// </summary>
        private const int FPS_UNCAPPED = -1;
        /// <summary>
        /// Example: 52,428,800 bytes times this factor gives 50.0 MB.
        /// </summary>
        private const float BYTES_TO_MEGABYTES = 1f / (1024f * 1024f);

        [Header("FPS Stats")]
        [SerializeField] private TMP_Text currentFpsLabel;
        [SerializeField] private TMP_Text averageFpsLabel;
        [SerializeField] private TMP_Text minFpsLabel;
        [SerializeField] private TMP_Text maxFpsLabel;
        [SerializeField] private TMP_Text frameTimeLabel;

        [Header("Memory Stats")]
        [SerializeField] private TMP_Text totalAllocatedMemoryLabel;
        [SerializeField] private TMP_Text totalReservedMemoryLabel;
        [SerializeField] private TMP_Text monoUsedMemoryLabel;
        [SerializeField] private TMP_Text monoHeapMemoryLabel;
        [SerializeField] private TMP_Text gcCollectionCountLabel;

        [Header("Rendering Stats")]
        [SerializeField] private TMP_Text screenResolutionLabel;
        [SerializeField] private TMP_Text qualityLevelLabel;
        [SerializeField] private TMP_Text vSyncLabel;
        [SerializeField] private TMP_Text targetFpsLabel;
        [SerializeField] private TMP_Text batchCountLabel;

        [Header("System Info")]
        [SerializeField] private TMP_Text gpuNameLabel;
        [SerializeField] private TMP_Text gpuMemoryLabel;
        [SerializeField] private TMP_Text systemMemoryLabel;
        [SerializeField] private TMP_Text processorLabel;

        [Header("FPS Controls")]
        [SerializeField] private Button fps30Button;
        [SerializeField] private Button fps60Button;
        [SerializeField] private Button fpsUncapButton;

        /// <summary>
        /// A slot holding zero counts as unfilled and is skipped by CalculateAverageFps.
        /// </summary>
        private float[] fpsSamples;
        private int fpsSampleIndex;
        /// <summary>
        /// Starts at float.MaxValue and fpsMax at float.MinValue, so the first sample sets both.
        /// </summary>
        private float fpsMin;
        private float fpsMax;
        private float refreshTimer;
        /// <summary>
        /// Gen-0 collection count taken at enable, used to show how many collections happened since
        /// the panel opened.
        /// </summary>
        private int previousGcCount;

        private void OnEnable ()
        {
            // A fresh array on each enable discards history from the previous time the panel was
            // open.
            fpsSamples = new float[FPS_SAMPLE_COUNT];
            fpsSampleIndex = 0;
            fpsMin = float.MaxValue;
            fpsMax = float.MinValue;
            refreshTimer = 0f;
            previousGcCount = System.GC.CollectionCount(0);

            // Listeners added here are removed in OnDisable, so toggling the panel never stacks
            // duplicate handlers.
            fps30Button.onClick.AddListener(SetFps30);
            fps60Button.onClick.AddListener(SetFps60);
            fpsUncapButton.onClick.AddListener(SetFpsUncapped);

            PopulateSystemInfo();
        }

        private void OnDisable ()
        {
            fps30Button.onClick.RemoveListener(SetFps30);
            fps60Button.onClick.RemoveListener(SetFps60);
            fpsUncapButton.onClick.RemoveListener(SetFpsUncapped);
        }

        private void Update ()
        {
            SampleFps();

            // Unscaled time keeps the panel refreshing even when Time.timeScale is zero.
            refreshTimer += Time.unscaledDeltaTime;
            if (refreshTimer >= STATS_REFRESH_INTERVAL)
            {
                refreshTimer = 0f;
                RefreshAllStats();
            }
        }

        private void SampleFps ()
        {
            // Example: a frame delta of 0.016 s gives 62.5 FPS.
            float currentFps = 1f / Time.unscaledDeltaTime;

            fpsSamples[fpsSampleIndex] = currentFps;
            // Wraps to 0 after slot 59, so each new sample overwrites the oldest one.
            fpsSampleIndex = (fpsSampleIndex + 1) % FPS_SAMPLE_COUNT;

            // Min and max cover every frame since enable or the last reset, not just the 60
            // samples in the buffer.
            if (currentFps < fpsMin)
                fpsMin = currentFps;

            if (currentFps > fpsMax)
                fpsMax = currentFps;
        }

        private void RefreshAllStats ()
        {
            RefreshFpsStats();
            RefreshMemoryStats();
            RefreshRenderingStats();
        }

        private void RefreshFpsStats ()
        {
            // Uses only this frame's delta, so it can differ from the newest buffered sample read
            // by the average.
            float currentFps = 1f / Time.unscaledDeltaTime;
            float averageFps = CalculateAverageFps();
            float frameTimeMs = Time.unscaledDeltaTime * 1000f;

            SetLabel(currentFpsLabel, "Current FPS", $"{currentFps:F1}");
            SetLabel(averageFpsLabel, "Average FPS", $"{averageFps:F1}");
            SetLabel(minFpsLabel, "Min FPS", $"{fpsMin:F1}");
            SetLabel(maxFpsLabel, "Max FPS", $"{fpsMax:F1}");
            SetLabel(frameTimeLabel, "Frame Time", $"{frameTimeMs:F2} ms");
        }

        private void RefreshMemoryStats ()
        {
            float totalAllocated = Profiler.GetTotalAllocatedMemoryLong() * BYTES_TO_MEGABYTES;
            float totalReserved = Profiler.GetTotalReservedMemoryLong() * BYTES_TO_MEGABYTES;
            float monoUsed = Profiler.GetMonoUsedSizeLong() * BYTES_TO_MEGABYTES;
            float monoHeap = Profiler.GetMonoHeapSizeLong() * BYTES_TO_MEGABYTES;
            int gcCount = System.GC.CollectionCount(0);

            SetLabel(totalAllocatedMemoryLabel, "Total Allocated", $"{totalAllocated:F1} MB");
            SetLabel(totalReservedMemoryLabel, "Total Reserved", $"{totalReserved:F1} MB");
            SetLabel(monoUsedMemoryLabel, "Mono Used", $"{monoUsed:F1} MB");
            SetLabel(monoHeapMemoryLabel, "Mono Heap", $"{monoHeap:F1} MB");
            // Example: with a baseline of 10 and a current count of 14, this shows "14 (+4 since
            // open)".
            SetLabel(gcCollectionCountLabel, "GC Collections", $"{gcCount} (+{gcCount - previousGcCount} since open)");
        }

        private void RefreshRenderingStats ()
        {
            Camera mainCamera = Camera.main;
            // The main camera's pixel size is used when a camera is tagged MainCamera; otherwise
            // the screen size is shown.
            string resolution = mainCamera != null
                ? $"{mainCamera.pixelWidth}x{mainCamera.pixelHeight}"
                : $"{Screen.width}x{Screen.height}";

            SetLabel(screenResolutionLabel, "Resolution", resolution);
            SetLabel(qualityLevelLabel, "Quality", QualitySettings.names[QualitySettings.GetQualityLevel()]);
            SetLabel(vSyncLabel, "VSync", QualitySettings.vSyncCount > 0 ? $"On ({QualitySettings.vSyncCount})" : "Off");
            // Any target other than -1, including 30 or 60 set by the buttons, is shown as its
            // number.
            SetLabel(targetFpsLabel, "Target FPS", Application.targetFrameRate == FPS_UNCAPPED ? "Uncapped" : $"{Application.targetFrameRate}");
            SetLabel(batchCountLabel, "Draw Calls", "Not available at runtime");
        }

        private void PopulateSystemInfo ()
        {
            SetLabel(gpuNameLabel, "GPU", SystemInfo.graphicsDeviceName);
            SetLabel(gpuMemoryLabel, "GPU Memory", $"{SystemInfo.graphicsMemorySize} MB");
            SetLabel(systemMemoryLabel, "System Memory", $"{SystemInfo.systemMemorySize} MB");
            SetLabel(processorLabel, "Processor", $"{SystemInfo.processorType} ({SystemInfo.processorCount} cores)");
        }

        /// <summary>
        /// Averages only the nonzero slots. Example: after a reset with samples 50, 60 and 70, the
        /// result is 60 rather than 180/60. It returns 0 when no samples exist.
        /// </summary>
        private float CalculateAverageFps ()
        {
            float total = 0f;
            int validSamples = 0;

            for (int i = 0; i < fpsSamples.Length; i++)
            {
                if (fpsSamples[i] > 0f)
                {
                    total += fpsSamples[i];
                    validSamples++;
                }
            }

            return validSamples > 0 ? total / validSamples : 0f;
        }

        public void SetFps30 ()
        {
            Application.targetFrameRate = FPS_CAP_30;
            Debug.Log($"[PerformanceMenu] Target FPS set to {FPS_CAP_30}");
            // Clears old samples so the min, max and average show only frames run under the new
            // cap.
            ResetFpsMinMax();
        }

        public void SetFps60 ()
        {
            Application.targetFrameRate = FPS_CAP_60;
            Debug.Log($"[PerformanceMenu] Target FPS set to {FPS_CAP_60}");
            ResetFpsMinMax();
        }

        public void SetFpsUncapped ()
        {
            Application.targetFrameRate = FPS_UNCAPPED;
            Debug.Log("[PerformanceMenu] Target FPS uncapped");
            ResetFpsMinMax();
        }

        /// <summary>
        /// Zeroing the array marks every slot as empty for CalculateAverageFps, and the running
        /// extremes return to their sentinel values.
        /// </summary>
        public void ResetFpsMinMax ()
        {
            fpsMin = float.MaxValue;
            fpsMax = float.MinValue;
            System.Array.Clear(fpsSamples, 0, fpsSamples.Length);
            fpsSampleIndex = 0;
        }

        /// <summary>
        /// A label left unassigned in the inspector is skipped, so any subset of labels can be
        /// wired up. The text is written as "prefix: value".
        /// </summary>
        private static void SetLabel (TMP_Text label, string prefix, string value)
        {
            if (label != null)
                label.text = $"{prefix}: {value}";
        }
    }
}
