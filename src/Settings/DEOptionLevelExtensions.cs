/*
 * Turns an option level into localized display text by mapping each level to a localization key
 * and awaiting the lookup; any value outside the four listed levels falls back to the Off key.
 */
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks;

namespace Settings
{
    public static class DEOptionLevelExtensions
    {
        public static async UniTask<string> GetLocalizedOptionLevel(this DEOptionLevel optionLevel)
        {
            string localizedKey = optionLevel switch
            {
                DEOptionLevel.Off => "OptionLevel_Off",
                DEOptionLevel.Low => "OptionLevel_Low",
                DEOptionLevel.Mid => "OptionLevel_Mid",
                DEOptionLevel.High => "OptionLevel_High",
                _ => "OptionLevel_Off"
            };

            return await Utils.LocalizationUtils.GetLocalizedOSString(localizedKey);
        }
    }
}
