/*
 * Gives anti-aliasing modes a display name: Off is looked up through localization, while every
 * other mode shows its enum name unchanged.
 */
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks;

namespace Settings
{
    public static class DEAntiAliasingModeExtensions
    {
        public static async UniTask<string> GetLocalizedName(this DEAntiAliasingMode mode)
        {
            if (mode == DEAntiAliasingMode.Off)
            {
                return await Utils.LocalizationUtils.GetLocalizedOSString("BIOS_Setting_Off");
            }

            return mode.ToString();
        }
    }
}
