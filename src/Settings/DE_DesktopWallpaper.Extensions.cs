/*
 * Adds two helpers to the wallpaper enum. One maps a wallpaper to a localization key and awaits
 * its localized name. The other tells whether a given user may use that wallpaper. The two
 * switches are separate, so a new wallpaper needs an arm in each.
 */
using System;
using Cysharp.Threading.Tasks;
using Progress;
using Utils;

namespace Settings
{
    public static class DEDesktopWallpaperExtensions
    {
        public static async UniTask<string> ToWallpaperNameString(this DEDesktopWallpaper wallpaper)
        {
            // Keys don't always follow the enum names; for example TPattern uses
            // Wallpaper_TimeToStop. A value without an arm uses its enum name as the key.
            var localizedKey = wallpaper switch
            {
                //Halibut
                DEDesktopWallpaper.Shells => "Wallpaper_Shells",
                DEDesktopWallpaper.Fishes => "Wallpaper_Fishies",
                DEDesktopWallpaper.HalibutSolidPurple => "Wallpaper_SolidPurple",
                //max
                DEDesktopWallpaper.MaxLightSolidBlue => "Wallpaper_SolidBlue",
                DEDesktopWallpaper.TheSweaters => "Wallpaper_TheSweaters",
                DEDesktopWallpaper.TPattern => "Wallpaper_TimeToStop",
                DEDesktopWallpaper.nOSSafeMode => "Wallpaper_NosSafeMode",
                //admin
                DEDesktopWallpaper.AdminSpiral => "Wallpaper_AdminSpiral",
                DEDesktopWallpaper.AdminSolidSalmon => "Wallpaper_SolidSalmon",
                DEDesktopWallpaper.TempleCeiling => "Wallpaper_TempleCeiling",
                DEDesktopWallpaper.TemplePathChosen => "Wallpaper_TemplePathChosen",
                DEDesktopWallpaper.FishermanDesk => "Wallpaper_FishermanDesk",
                DEDesktopWallpaper.TheKing => "Wallpaper_TheKing",
                DEDesktopWallpaper.Agave => "Wallpaper_Agave",
                DEDesktopWallpaper.StartPhaser => "Wallpaper_StartPhaser",
                DEDesktopWallpaper.Stegosaurus => "Wallpaper_Stegosaurus",
                _ => wallpaper.ToString()
            };

            return await LocalizationUtils.GetLocalizedOSString(localizedKey);
        }

        /// <summary>
        /// Returns true only when the wallpaper is assigned to that very user, and each wallpaper
        /// here belongs to at most one user. The six wallpapers mapped to false are valid for no
        /// user. A value with no arm throws ArgumentOutOfRangeException instead of returning false,
        /// unlike the name lookup above, which falls back to the enum name.
        /// </summary>
        public static bool ValidateForUser(this DEDesktopWallpaper wallpaper, DEUser user)
        {
            return wallpaper switch
            {
                //halibut
                DEDesktopWallpaper.Shells => user == DEUser.Halibut,
                DEDesktopWallpaper.Fishes => user == DEUser.Halibut,
                DEDesktopWallpaper.FishermanDesk => user == DEUser.Halibut,
                //max
                DEDesktopWallpaper.TheSweaters => user == DEUser.Maximus,
                DEDesktopWallpaper.StartPhaser => user == DEUser.Maximus,
                DEDesktopWallpaper.Stegosaurus => user == DEUser.Maximus,
                //admin
                DEDesktopWallpaper.AdminSpiral => user == DEUser.Admin,
                DEDesktopWallpaper.TheKing => user == DEUser.Admin,
                DEDesktopWallpaper.Agave => user == DEUser.Admin,
                //safemode
                DEDesktopWallpaper.nOSSafeMode => user == DEUser.SafeMode,
                //undecided stuff at the bottom for whatever reason (crazy)
                DEDesktopWallpaper.HalibutSolidPurple => false,
                DEDesktopWallpaper.MaxLightSolidBlue => false,
                DEDesktopWallpaper.AdminSolidSalmon => false,
                DEDesktopWallpaper.TPattern => false,
                DEDesktopWallpaper.TempleCeiling => false,
                DEDesktopWallpaper.TemplePathChosen => false,
                _ => throw new ArgumentOutOfRangeException(nameof(wallpaper), wallpaper, null)
            };
        }
    }
}
