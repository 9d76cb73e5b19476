/*
 * Maps each screen saver value to a localization key, then resolves the localized display name for
 * that key asynchronously.
 */
using Cysharp.Threading.Tasks;
using Utils;

namespace OS.ScreenSaver
{
    public static class DEScreenSaverExtensions
    {
        public static async UniTask<string> GetScreenSaverLocalizedName(this DEScreenSaver screenSaver)
        {
            // Assigned on every branch, including default, so it is always set before the lookup.
            string key;
            switch (screenSaver)
            {
                case DEScreenSaver.Text:
                    key = "ScreenSaver_Text";
                    break;
                case DEScreenSaver.Maze:
                    key = "ScreenSaver_Maze";
                    break;
                case DEScreenSaver.TextBounce:
                    key = "ScreenSaver_TextBounce";
                    break;
                case DEScreenSaver.Stardust:
                    key = "ScreenSaver_Stardust";
                    break;
                case DEScreenSaver.Pipes:
                    key = "ScreenSaver_Pipes";
                    break;
                case DEScreenSaver.TextRain:
                    key = "ScreenSaver_TextRain";
                    break;
                case DEScreenSaver.Aquarium:
                    key = "ScreenSaver_Aquarium";
                    break;
                case DEScreenSaver.Aurora:
                    key = "ScreenSaver_Aurora";
                    break;
                // Any value not listed above falls back to the Text key, so the lookup always gets
                // a key.
                default:
                    key = "ScreenSaver_Text";
                    break;
            }

            // The key is chosen synchronously, but callers get the text only once the awaited
            // localization lookup returns it.
            return await LocalizationUtils.GetLocalizedOSString(key);
        }
    }
}
