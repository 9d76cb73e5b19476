// Stand-in for UnityEngine.Screen, Resolution, DisplayInfo, FullScreenMode and Cursor: one 1920x1080 display as plain state.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => width + " x " + height;
    }

    public struct DisplayInfo
    {
        public int width;
        public int height;
        public string name;
    }

    public static class Screen
    {
        const int DisplayWidth = 1920, DisplayHeight = 1080;

        static Screen() => EngineLoop.Resetting += () => SetResolution(DisplayWidth, DisplayHeight, FullScreenMode.FullScreenWindow);

        public static int width { get; private set; } = DisplayWidth;
        public static int height { get; private set; } = DisplayHeight;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        /// <summary>The display's modes, smallest first as Unity lists them.</summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1366, height = 768 },
            new Resolution { width = 1600, height = 900 }, new Resolution { width = DisplayWidth, height = DisplayHeight },
        };

        /// <summary>The display's (desktop) resolution.</summary>
        public static Resolution currentResolution => new Resolution { width = DisplayWidth, height = DisplayHeight };

        /// <summary>
        /// The new size shows in width and height at once; Unity applies a resolution change only
        /// when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        /// <summary>
        /// This always reports the one fixed display, while Unity lists the displays that are
        /// actually connected.
        /// </summary>
        public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.Add(new DisplayInfo { width = DisplayWidth, height = DisplayHeight, name = "Display 1" });
        }

        /// <summary>There is one display, so the window is already there: the operation is complete.</summary>
        public static AsyncOperation MoveMainWindowTo(ref DisplayInfo display, Vector2Int position) => AsyncOperation.Completed();
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        static Cursor() => EngineLoop.Resetting += () => { visible = true; lockState = CursorLockMode.None; };
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }
}
