using System;
using Cysharp.Threading.Tasks;
using OS.Themes;
using UnityEngine;
using Utils;

namespace OS
{
  /// <summary>
  /// Extension methods for DEThemeId enum.
  /// </summary>
  public static class DEThemeIdExtensions
  {
    /// <summary>
    /// Converts a DEThemeId to its localized string representation.
    /// </summary>
    /// <param name="theme">The theme ID to convert.</param>
    /// <returns>The localized string representation of the theme.</returns>
    public static async UniTask<string> ToThemeNameString(this DEThemeId theme)
    {
      // Ids without a case fall back to the enum name itself as the localization key.
      string locKey = theme switch
      {
        DEThemeId.Halibut => "Theme_Halibut",
        DEThemeId.Maximus => "Theme_Maximus",
        DEThemeId.Admin => "Theme_Admin",
        DEThemeId.Sea => "Theme_Sea",
        DEThemeId.Jungle => "Theme_Jungle",
        DEThemeId.Tumblr => "Theme_Tumblr",
        DEThemeId.Gothic => "Theme_Gothic",
        DEThemeId.Retro => "Theme_Retro",
        _ => theme.ToString()
      };
      return await LocalizationUtils.GetLocalizedOSString(locKey);
    }

    /// <summary>
    /// Converts a theme name string to its corresponding DEThemeId.
    /// </summary>
    /// <param name="themeName">The name of the theme as a string.</param>
    /// <returns>The corresponding DEThemeId that matches the provided theme name.</returns>
    public static DEThemeId FromThemeNameString(string themeName)
    {
      // These names differ from the "Theme_" keys used above, so this is not the inverse of
      // ToThemeNameString; an unknown or null name reaches the discard arm and throws
      // ArgumentException.
      return themeName switch
      {
        "NextOS" => DEThemeId.Halibut,
        "SunnyDay" => DEThemeId.Maximus,
        "WorkHours" => DEThemeId.Admin,
        "DeepSea" => DEThemeId.Sea,
        "JungleBeat" => DEThemeId.Jungle,
        "Nostalgic" => DEThemeId.Tumblr,
        "PitchforkTime" => DEThemeId.Gothic,
        "Rad" => DEThemeId.Retro,
        _ => throw new ArgumentException($"Unknown theme name: {themeName}"),
      };
    }
  }
}
