/*
 * Static helpers shared by the desktop simulation. They cover game settings (locale, resolution,
 * display mode, per-channel volume and mute), version-string checks, and clamping UI rectangles
 * inside a canvas. They also build displayed file names, run context-menu actions on the current
 * file selection, classify scenes by name, fast-forward puzzle progress and decide whether
 * chronolog entries may appear. Selection actions read the selection from InputController, check
 * the exclusion list, permissions or the current user, and then hand off to the file's own data
 * actions, FileIO or FileFlattener, sending a warning notification when they refuse. The only
 * state kept here is a few read-only lookup tables; progress and persistence checks read
 * SaveDataManager, ProgressController and the persistence repository singletons each time they are
 * called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Audio;
using Cutscene;
using DEInput;
using Desktop;
using Event;
using Files;
using Newtonsoft.Json.Linq;
using OS;
using OS.Daemon;
using OS.ScreenSaver;
using Program;
using Progress;
using Progress.Conditions;
using Progress.Puzzles;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Settings;
using Models;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.Utilities;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Windows;
using Cysharp.Threading.Tasks;
using File = System.IO.File;
using FileExplorer = Program.FileExplorer;

namespace Utils
{
    /// <summary>
    /// Holds no mutable state: every member is static, and the readonly lists and dictionary below
    /// are lookup tables that are never modified.
    /// </summary>
    public static class DesktopExplorerUtils
    {
        /// <summary>
        /// Height reserved at the bottom of the canvas. The desktop clamp and the bottom-collision
        /// check keep rectangles above this strip.
        /// </summary>
        public const float TaskbarHeight = 48f;
        
        /// <summary>
        /// Defines both which locales are offered and their menu order. SortedLocales ranks each
        /// available locale by its index in this list and drops any locale missing from it.
        /// </summary>
        public static readonly List<string> OrderedSupportedLocaleCodes = new List<string>
        {
            "en-US",
            "es-MX",
            "zh-CN",
            "zh-TW"
        };

        /// <summary>
        /// Display names in the same order as OrderedSupportedLocaleCodes, so position i names the
        /// locale whose code is at position i.
        /// </summary>
        public static readonly List<string> OrderedSupportedLocaleDisplayNames = new List<string>
        {
            "English",
            "Español Latam",
            "简体中文",
            "繁體中文"
        };

        /// <summary>
        /// Ordered to match the labels returned by GetDisplayModeOptions, so a dropdown index picks
        /// the same entry in both lists.
        /// </summary>
        public static readonly List<FullScreenMode> SupportedDisplayModes = new List<FullScreenMode>
        {
            FullScreenMode.ExclusiveFullScreen,
            FullScreenMode.FullScreenWindow,
            FullScreenMode.Windowed
        };

        /// <summary>
        /// Maps a persistence flag name to a check that runs each time it is queried, so results
        /// follow the current save state. ShouldRenderBasedOnPersistence and
        /// GetSatisfiedPersistenceFlags only know the flags listed here.
        /// </summary>
        private static readonly Dictionary<string, Func<bool>> RenderPersistenceChecks = new()
        {
            { "PER_Guppy_HasUnlockedDesktopTraversal", () => GuppyPersistenceRepository.Instance.GetHasUnlockedDesktopTraversal()}
        };

        /// <summary>
        /// Filepaths, in the form returned by DEFile.GetFilepath(), that rename, duplicate and
        /// compress refuse to touch. Matching is an exact string comparison, so a path must match
        /// an entry character for character.
        /// </summary>
        private static readonly List<string> ExcludeEditFilepaths = new List<string>
        {
            "puzzleR2/pillagedTomb.stp",
            "puzzleA2/followingAVoice.stp",
            "puzzleT1/mapFragment1.img",
            "puzzleT1/mapFragment2.img",
            "weirdCipher/cipherKey.npg"
        };

        /// <summary>
        /// Returns the project's available locales that are also in OrderedSupportedLocaleCodes, in
        /// that list's order. If the project defines only en-US and zh-CN, the result is [en-US,
        /// zh-CN]; a locale such as fr-FR is filtered out.
        /// </summary>
        public static List<Locale> SortedLocales()
        {
            return LocalizationSettings.AvailableLocales.Locales
                                    .OrderBy(locale =>
                                    {
                                        // Locales not in the list are ranked int.MaxValue. The
                                        // Where clause then removes them anyway.
                                        var index = OrderedSupportedLocaleCodes.IndexOf(locale.Identifier.Code);
                                        return (index != -1) ? index : int.MaxValue;
                                    })
                                    .Where(locale => OrderedSupportedLocaleCodes.Contains(locale.Identifier.Code))
                                    .ToList();
        }

        /// <summary>
        /// Precondition: code must be one of the sorted supported locales. Otherwise IndexOf yields
        /// -1 and the list indexer below throws ArgumentOutOfRangeException.
        /// </summary>
        public static void SetLanguageFromLocaleCode(string code)
        {
            var sortedLocales = SortedLocales();
            // Projects the locales to their codes so the index found lines up with sortedLocales.
            var indexOfCode = sortedLocales.Select(locale => locale.Identifier.Code).ToList().IndexOf(code);
            LocalizationSettings.SelectedLocale = sortedLocales[indexOfCode];
        }
  
        /// <summary>
        /// Screen.resolutions lists one entry per refresh rate, so the same size can appear several
        /// times. Distinct keeps the first "WxH" string of each size, which leaves one option per
        /// size.
        /// </summary>
        public static List<string> GetSupportedResolutionOptions()
        {
            return Screen.resolutions
                         .Select(res => $"{res.width}x{res.height}")
                         .Distinct()
                         .Reverse()  // unity enumerates the resolutions smallest -> larges - need to reverse
                         .ToList();
        }

        /// <summary>
        /// Uses the same "WxH" format as GetSupportedResolutionOptions, so the result can be looked
        /// up in that list.
        /// </summary>
        public static string GetResolutionString(Resolution res)
        {
            return $"{res.width}x{res.height}";
        }
        
        /// <summary>
        /// Parses a "WxH" string such as "1920x1080" or "1920 x 1080", since spaces are removed
        /// before splitting. Any null, empty or malformed input is logged and falls back to
        /// 1920x1080 instead of throwing.
        /// </summary>
        public static (int width, int height) GetResolutionComponents(string resolution)
        {
            if (string.IsNullOrEmpty(resolution))
            {
                Debug.LogError("[Resolution] Received null or empty string for resolution components.");
                return (1920, 1080);
            }

            // Splitting "2560x1440" gives ["2560", "1440"]. A value such as "2560x1440x60" gives
            // three parts and fails the length check below.
            var parts = resolution.Replace(" ", "")
                .Split('x');
            if (parts.Length == 2 &&
                int.TryParse(parts[0], out var width) &&
                int.TryParse(parts[1], out var height))
            {
                return (width, height);
            }

            Debug.LogError($"[Resolution] Invalid resolution format: '{resolution}'. Expected format: 'WidthxHeight' (e.g., 1920x1080).");
            return (1920, 1080);
        }
        
        
        
        /// <summary>
        /// Checks a saved "WxH" value against the sizes the current display reports. Unlike
        /// GetResolutionComponents, spaces are not stripped, so "1920 x 1080" fails to parse and
        /// returns false.
        /// </summary>
        public static bool IsCurrentResolutionSupported(string savedValue)
        {
            var supported = Screen.resolutions;
            if (string.IsNullOrEmpty(savedValue)) return false;

            var parts = savedValue.Split('x');
            if (parts.Length != 2 || !int.TryParse(parts[0], out var w) || !int.TryParse(parts[1], out var h))
                return false;

            // Ignores refresh rate; any mode with the same width and height counts as a match.
            return supported.Any(r => r.width == w && r.height == h);
        }

        /// <summary>
        /// Awaits the three localized labels one after another. The returned list lines up index
        /// for index with SupportedDisplayModes.
        /// </summary>
        public static async UniTask<List<string>> GetDisplayModeOptions()
        {
            var localizedFullscreen = await LocalizationUtils.GetLocalizedOSString("BIOS_Display_Fullscreen");
            var localizedBorderless = await LocalizationUtils.GetLocalizedOSString("BIOS_Display_Borderless");
            var localizedWindowed = await LocalizationUtils.GetLocalizedOSString("BIOS_Display_Windowed");
            return new List<string>
            {
                localizedFullscreen, //DisplayMode.ExclusiveFullscreen
                localizedBorderless, //DisplayMode.FullscreenWindow
                localizedWindowed, //DisplayMode.Windowed
            };
        }
        
        /// <summary>
        /// Replaces every {...} placeholder with the same replacement text. For example, "Hi
        /// {name}, {count} left" with "X" becomes "Hi X, X left". An empty replacement leaves the
        /// text untouched, placeholders included.
        /// </summary>
        public static string ReplacePlaceholderInText(this string text, string replacement)
        {
            if (replacement == "")
            {
                return text;
            }

            var placeHolderRegex = "\\{(.*?)\\}";
            // The lazy .*? stops at the first closing brace, so "{a} and {b}" is treated as two
            // placeholders instead of one span running from the first { to the last }.
            return Regex.Replace(text, placeHolderRegex, replacement);
        }
        
        
        /// <summary>
        /// Compares only the numeric components (see CompareVersions). "1.9" is lower than "1.10",
        /// and "1.2" is not lower than "1.2.0".
        /// </summary>
        public static bool IsVersionLowerThan(this string currentVersion, string otherVersion)
        {
            return CompareVersions(currentVersion, otherVersion) < 0;
        }
        
        /// <summary>
        /// Matches "-qa" only when it ends the string or is followed by another dash, ignoring
        /// case. "0.5.7-QA" and "0.5.7-qa-0.5.8" match; "0.5.7-qatest" does not.
        /// </summary>
        public static bool HasQaSuffix(this string version)
        {
            return !string.IsNullOrEmpty(version) && Regex.IsMatch(version, @"-(qa)(-|$)", RegexOptions.IgnoreCase);
        }
        
        public static bool HasDevSuffix(this string version)
        {
            // Accepts either "-dev" or "-devtest" under the same dash-or-end rule, for example
            // "1.0-dev" or "1.0-DEVTEST-2".
            return !string.IsNullOrEmpty(version) && Regex.IsMatch(version, @"-(dev|devtest)(-|$)", RegexOptions.IgnoreCase);
        }

        public static bool HasBetaSuffix(this string version)
        {
            return !string.IsNullOrEmpty(version) && Regex.IsMatch(version, @"-(beta)(-|$)", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Compares two semantic version strings, handling extended formats like "0.5.7-QA-0.5.8"
        /// Ignores suffix information and compares only numeric parts in order
        /// </summary>
        /// <param name="version1">First version string</param>
        /// <param name="version2">Second version string</param>
        /// <returns>Negative if version1 < version2, 0 if equal, positive if version1 > version2</returns>
        private static int CompareVersions(string version1, string version2)
        {
            // Splitting on '.' leaves suffixes attached to their component. "0.5.7-QA-0.5.8"
            // becomes ["0", "5", "7-QA-0", "5", "8"], and ParseVersionPart reads these as 0, 5, 7,
            // 5, 8.
            var parts1 = version1.Split('.');
            var parts2 = version2.Split('.');
            
            // Compare each part numerically
            var maxLength = Math.Max(parts1.Length, parts2.Length);
            
            // Walks to the longer length so that missing trailing components count as 0. With
            // "1.2" against "1.2.1", the third step compares 0 with 1 and returns -1.
            for (int i = 0; i < maxLength; i++)
            {
                var part1Value = i < parts1.Length ? ParseVersionPart(parts1[i]) : 0;
                var part2Value = i < parts2.Length ? ParseVersionPart(parts2[i]) : 0;
                
                if (part1Value > part2Value)
                    return 1;
                if (part1Value < part2Value)
                    return -1;
            }
            
            return 0; // Versions are equal
        }

        /// <summary>
        /// Extracts the numeric part from a version component, ignoring any suffixes
        /// </summary>
        /// <param name="part">Version component (e.g., "5" from "5-QA")</param>
        /// <returns>Integer value of the numeric part</returns>
        private static int ParseVersionPart(string part)
        {
            // Extract just the numeric portion from components like "5-QA"
            var match = Regex.Match(part, @"^\d+");
            // A component with no leading digits, such as "beta", counts as 0. A digit run too
            // long for an int makes int.Parse throw OverflowException.
            return match.Success ? int.Parse(match.Value) : 0;
        }
        
        /// <summary>
        /// Moves a window-like rectangle back inside the desktop canvas and above the taskbar
        /// strip. It measures both rectangles in world space and adds the overshoot to the rect's
        /// world position. Unity's GetWorldCorners fills index 0 bottom-left, 1 top-left, 2
        /// top-right, 3 bottom-right.
        /// </summary>
        public static void ValidateRectTransformWithinDesktopCanvasBounds(RectTransform rectTransform, Canvas canvas)
        {
            var canvasRect = canvas.GetComponent<RectTransform>();
            var draggableTargetCornersArr = new Vector3[4];
            rectTransform.GetWorldCorners(draggableTargetCornersArr);
            var canvasCornersArr = new Vector3[4];
            canvasRect.GetWorldCorners(canvasCornersArr);

            // Only the canvas's bottom-left and top-right corners are needed to describe its
            // bounds.
            var bottomLeft = canvasCornersArr[0];
            var topRight = canvasCornersArr[2];
            var newPosition = Vector3.zero;
            
            // If the rect's left edge is at x = -30 while the canvas starts at 0, the shift is +30
            // to the right.
            if (draggableTargetCornersArr[0].x < bottomLeft.x)
            {
                newPosition.x = bottomLeft.x - draggableTargetCornersArr[0].x;
            }

            // Runs after the left check, so a rect wider than the canvas ends up aligned to the
            // right edge; this assignment overwrites the left correction.
            if (draggableTargetCornersArr[2].x > topRight.x)
            {
                newPosition.x = topRight.x - draggableTargetCornersArr[2].x;
            }

            // The floor is the canvas bottom plus TaskbarHeight. With the canvas bottom at 0 and
            // the rect bottom at 20, the shift is 48 - 20 = 28 upward.
            if (draggableTargetCornersArr[0].y < bottomLeft.y + TaskbarHeight)
            {
                newPosition.y = bottomLeft.y + TaskbarHeight - draggableTargetCornersArr[0].y;
            }
            
            // Uses corner 1 (top-left) for the top edge. It runs after the taskbar check, so a
            // rect too tall for the space is pinned to the canvas top.
            if (draggableTargetCornersArr[1].y > topRight.y)
            {
                newPosition.y = topRight.y - draggableTargetCornersArr[1].y;
            }

            // The offset stays zero on axes that needed no correction, so a rect already inside is
            // left where it is.
            rectTransform.position += newPosition;
        }
        
        /// <summary>
        /// Clamps a floating label inside its canvas. The comparison is done in the canvas's local
        /// space and the correction is applied through anchoredPosition, so it also works on
        /// world-space canvases. No taskbar margin is reserved here, unlike the desktop variant.
        /// </summary>
        public static void ValidateFloatingTextRectTransformWithinCanvasBounds(RectTransform rectTransform, Canvas canvas)
        {
            var canvasRect = canvas.GetComponent<RectTransform>();
            // Ensure layout has been recalculated
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);

            // Get the world corners of the RectTransform
            var draggableTargetCornersArr = new Vector3[4];
            rectTransform.GetWorldCorners(draggableTargetCornersArr);

            // Convert world corners to canvas space since World Space canvases don't use anchoredPosition one-to-one
            var minPos = canvasRect.InverseTransformPoint(draggableTargetCornersArr[0]);
            // Corner 0 and corner 2 converted to canvas-local space give the label's min and max
            // extents.
            var maxPos = canvasRect.InverseTransformPoint(draggableTargetCornersArr[2]);

            // canvasRect.rect is in the same local space as minPos and maxPos, so the coordinates
            // can be compared directly.
            var canvasBounds = canvasRect.rect;
            var boundsCorrection = Vector2.zero;

            // If minPos.x is -10 while xMin is 0, the correction is +10. The max-side check below
            // runs afterwards and wins when the label is wider than the canvas.
            if (minPos.x < canvasBounds.xMin)
            {
                boundsCorrection.x = canvasBounds.xMin - minPos.x;
            }
            if (maxPos.x > canvasBounds.xMax)
            {
                boundsCorrection.x = canvasBounds.xMax - maxPos.x;
            }
            if (minPos.y < canvasBounds.yMin)
            {
                boundsCorrection.y = canvasBounds.yMin - minPos.y;
            }
            if (maxPos.y > canvasBounds.yMax)
            {
                boundsCorrection.y = canvasBounds.yMax - maxPos.y;
            }
            // Applied once, after both axes have been checked, so a single update moves the label
            // into place.
            rectTransform.anchoredPosition += boundsCorrection;
        }
  
        /// <summary>
        /// Predicts whether placing the rect at targetPos would push its right edge past the canvas
        /// width. The right edge is targetPos.x + (1 - pivot.x) * width, measured from the canvas's
        /// left edge. With pivot 0.5, width 200, targetPos.x 1800 and a canvas 1920 wide, the edge
        /// is 1900, so the result is false.
        /// </summary>
        public static bool DoesCollideWithRightBound(RectTransform canvasRect, Vector2 targetPos, RectTransform rectTransform)
        {
            var canvasSize = canvasRect.rect.size;
            
            var draggableTargetSize = rectTransform.rect.size;
            var draggableTargetPivot = rectTransform.pivot;
            // Only the canvas width is compared, so targetPos.x must be measured with the canvas's
            // left edge as 0.
            return targetPos.x + (1 - draggableTargetPivot.x) * draggableTargetSize.x > canvasSize.x;
        }
        
        /// <summary>
        /// Predicts whether placing the rect at targetPos would drop its bottom edge into the
        /// taskbar strip. Positions grow upward from a canvas top at 0, so the canvas bottom sits
        /// at -height.
        /// </summary>
        public static bool DoesCollideWithBottomBound(RectTransform canvasRect, Vector2 targetPos, RectTransform rectTransform)
        {
            var draggableTargetSize = rectTransform.rect.size;
            var draggableTargetPivot = rectTransform.pivot;
            // For a canvas 1080 high the limit is -1080 + 48 = -1032.
            var yLimit = -canvasRect.rect.height + TaskbarHeight;
            // With pivot.y 1, height 300 and targetPos.y -800, the bottom is -1100. That is below
            // -1032, so the rect collides.
            return targetPos.y - draggableTargetPivot.y * draggableTargetSize.y < yLimit;
        }
        
        /// <summary>
        /// Steps one level along a five-level ladder: MaxZoomOut, MediumZoomOut, Normal,
        /// MediumZoomIn, MaxZoomIn. isZooming moves toward MaxZoomIn and false moves toward
        /// MaxZoomOut; both ends stay put. From Normal, zooming gives MediumZoomIn and not zooming
        /// gives MediumZoomOut.
        /// </summary>
        public static void SetZoomState(bool isZooming, TextZoomState zoomState, out TextZoomState newZoomState)
        {
            // Each guarded "when isZooming" case must stay above the unguarded case for the same
            // state. Otherwise the unguarded case would match first and zooming in would never be
            // reached.
            switch (zoomState)
            {
                case TextZoomState.MaxZoomOut when isZooming:
                    {
                        newZoomState = TextZoomState.MediumZoomOut;
                        break;
                    }
                case TextZoomState.MaxZoomOut:
                    {
                        newZoomState = TextZoomState.MaxZoomOut;
                        break;
                    }
                case TextZoomState.MediumZoomOut when isZooming:
                    {
                        newZoomState = TextZoomState.Normal;
                        break;
                    }
                case TextZoomState.MediumZoomOut:
                    {
                        newZoomState = TextZoomState.MaxZoomOut;
                        break;
                    }
                case TextZoomState.Normal when isZooming:
                    {
                        newZoomState = TextZoomState.MediumZoomIn;
                        break;
                    }
                case TextZoomState.Normal:
                    {
                        newZoomState = TextZoomState.MediumZoomOut;
                        break;
                    }
                case TextZoomState.MediumZoomIn when isZooming:
                    {
                        newZoomState = TextZoomState.MaxZoomIn;
                        break;
                    }
                case TextZoomState.MediumZoomIn:
                    {
                        newZoomState = TextZoomState.Normal;
                        break;
                    }
                case TextZoomState.MaxZoomIn when isZooming:
                    {
                        newZoomState = TextZoomState.MaxZoomIn;
                        break;
                    }
                case TextZoomState.MaxZoomIn:
                    {
                        newZoomState = TextZoomState.MediumZoomIn;
                        break;
                    }
                // Any state outside the five known levels is returned unchanged.
                default:
                    {
                        newZoomState = zoomState;
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Only the Halibut and Maximus users get their own permission levels. Every other listed
        /// user, the G-prefixed ones included, gets Admin, and NotSet gets None.
        /// </summary>
        public static DEPermissionLevel GetPermissionForUser(this DEUser user)
        {
            switch (user) 
            {
                case DEUser.Halibut:
                    return DEPermissionLevel.Halibut;
                case DEUser.Maximus:
                    return DEPermissionLevel.Maximus;
                case DEUser.Admin:
                case DEUser.ShowcaseDemoUser:
                case DEUser.PromoUser:
                case DEUser.GHalibut:
                case DEUser.GMaximus:
                case DEUser.GAdmin:
                case DEUser.SafeMode:
                case DEUser.Guppy:
                    return DEPermissionLevel.Admin;
                case DEUser.NotSet:
                    return DEPermissionLevel.None;
                // A DEUser value not listed above throws, so adding a user requires adding it to
                // this switch.
                default:
                    throw new ArgumentOutOfRangeException(nameof(user), user, null);
            }
        }

        /// <summary>
        /// Returns a fixed value: the character codes of a constant string are summed, reduced mod
        /// 3 and shifted up by 1, so the result is always between 1 and 3.
        /// </summary>
        public static int DEPRECATED_ConvertUsernameToSeed()
        {
            const string username = "DEPRECATED";
            return (username.Aggregate(0, (current, c) => current + c) % 3) + 1;
        }

        /// <summary>
        /// Works out the user from substrings of the active scene's name. Scenes that are not
        /// desktop scenes give NotSet.
        /// </summary>
        public static DEUser GetCurrentUserForActiveScene()
        {
            var scene = SceneManager.GetActiveScene();
            // IsDesktopScene requires "Desktop" in the scene name; a name without it returns
            // NotSet before any user check.
            if (!IsDesktopScene(scene)) return DEUser.NotSet;
            // Checks run in order and the first substring found wins. A name containing both
            // "Halibut" and "Admin" gives Halibut. The G-prefixed users are never returned by this
            // method.
            if (scene.name.Contains("Halibut")) return DEUser.Halibut;
            if (scene.name.Contains("M4x1mus")) return DEUser.Maximus;
            if (scene.name.Contains("PAX")) return DEUser.ShowcaseDemoUser;
            if (scene.name.Contains("PromoUser")) return DEUser.PromoUser;
            if (scene.name.Contains("SafeMode")) return DEUser.SafeMode;
            if (scene.name.Contains("Guppy")) return DEUser.Guppy;
           
            return scene.name.Contains("Admin") ? DEUser.Admin : DEUser.NotSet;
        }
        
        /// <summary>
        /// Returns the text before the first "/". "puzzleT1/mapFragment1.img" gives "puzzleT1", and
        /// a path with no slash is returned whole.
        /// </summary>
        public static string GetFilepathDirectory(this string filepath)
        {
            var fileDir = filepath.Split("/");
            if (!fileDir.Any())
            {
                throw new Exception("Attempting to read a file that does not exists " + filepath);
            }
            return fileDir[0];
        }
        
        /// <summary>
        /// Accepts exactly one directory level. "puzzleA2/followingAVoice.stp" passes, while
        /// "a/b/c.txt", "a/b" and "a/b.c.d" fail. Null or whitespace input returns false before the
        /// regex runs.
        /// </summary>
        public static bool IsValidFilepath(string stringPath)
        {
            // will accept anyvalue that is [directory]/[file name].[file extension]
            // Valid [directory] and [file name] -> [\\w\\-]+
            // Valid [file extension] -> [\\w]+
            var pattern = "^[\\w\\-]+\\/[\\w\\-]+\\.[\\w]+$";
            return !stringPath.IsNullOrWhitespace() && Regex.IsMatch(stringPath, pattern);
        }

        /// <summary>
        /// Builds the plain, unlocalized display name. Folders use their DEFolder displayName,
        /// which is null when the data is not a DEFolder. Browser, mall, wastebin and shortcut
        /// entries show no extension; every other type appends the extension its type reports, or
        /// nothing if that is null.
        /// </summary>
        public static string ConstructFileName(DEFile file)
        {
            if (file.type == DEFileType.folder)
            {
                return (file.data as DEFolder)?.displayName;
            }
            
            var extension = "";
            // The types grouped with break keep extension as the empty string, so only filename is
            // returned for them.
            switch (file.type)
            {
                case DEFileType.browser:
                case DEFileType.mall:
                case DEFileType.wastebin:
                case DEFileType.shortcut:
                    break;
                default:
                    extension = file.type.GetExtension() ?? "";
                    break;
            }
            return file.filename + extension;
        }
        
        /// <summary>
        /// Localized counterpart of ConstructFileName. Folders and files with a localization key,
        /// or any file when forceLocalize is set, are looked up through LocalizationUtils.
        /// Player-created files and files with neither a key nor forceLocalize keep their raw
        /// filename. res files show a chronolog date derived from their filename.
        /// </summary>
        public static async UniTask<string> ConstructLocalizedFileName(DEFile file, bool forceLocalize = false)
        {
            if (file.type == DEFileType.folder)
            {
                var folderData = file.data as DEFolder;
                var locKey = folderData?.displayNameLocKey;
                // forceLocalize sends the lookup even when the key is null or blank. Without it,
                // folders that have no key fall back to displayName.
                if (!locKey.IsNullOrWhitespace() || forceLocalize)
                {
                    var localized = await LocalizationUtils.GetLocalizedFileNamesString(locKey);
                    // Uppercases only the first character, so "documents" becomes "Documents". A
                    // null or whitespace result is returned as is, which avoids indexing an empty
                    // string.
                    return localized.IsNullOrWhitespace() ? localized : char.ToUpper(localized[0]) + localized[1..];
                }

                return folderData?.displayName;
            }

            var extension = "";
            switch (file.type)
            {
                case DEFileType.browser:
                case DEFileType.mall:
                case DEFileType.wastebin:
                case DEFileType.shortcut:
                    break;
                default:
                    extension = file.type.GetExtension() ?? "";
                    break;
            }

            // The res type is excluded here and handled by the branch below, so player-created and
            // res files never go through the file-name key lookup.
            if (!file.playerCreated && file.type != DEFileType.res && (!file.fileNameLocKey.IsNullOrWhitespace() || forceLocalize))
            {
                // Replacement values are copied into an object list and passed to the localized
                // string as its format arguments. A null or empty list takes the plain lookup
                // below.
                if (file.fileNameLocKeyReplacements is not null && file.fileNameLocKeyReplacements.Any())
                {
                    var replacements = new List<object>(file.fileNameLocKeyReplacements);
                    return await LocalizationUtils.GetLocalizedFileNamesString(file.fileNameLocKey, replacements) + extension;
                }
                return await LocalizationUtils.GetLocalizedFileNamesString(file.fileNameLocKey) + extension;
            }

            if (file.type == DEFileType.res) // This situation is required for the case when a file is deleted, the name of the file should stay the same
            {
                // Wraps an already computed string in a UniTask, so the method still returns
                // through its async signature without waiting.
                return await UniTask.FromResult(LocalizationUtils.GetLocalizedChronologDate(file.filename) + extension);
            }
            
            // Reached by player-created files, and by other files that have no key when
            // forceLocalize is false.
            return file.filename + extension;
        }
        
        /// <summary>
        /// Maps a sort choice to one of the FileExplorer comparers. Any value other than the four
        /// listed gets the default comparer instead of throwing.
        /// </summary>
        public static IComparer<DEFile> GetFileComparer(FileSortType sortType)
        {
            return sortType switch
            {
                FileSortType.Name =>
                    new FileExplorer.FileNameComparer(),
                FileSortType.Size =>
                    new FileExplorer.FileSizeComparer(),
                FileSortType.Type =>
                    new FileExplorer.FileTypeComparer(),
                FileSortType.Date =>
                    new FileExplorer.FileDateComparer(),
                _ =>
                    new FileExplorer.DefaultSortComparer()
            };
        }
        
        /// <summary>
        /// Get the value of the EnumMember attribute for an enum.
        /// </summary>
        public static string GetEnumMemberValue<T>(this T enumValue) where T : Enum
        {
            // Looks up the enum member by its name so its attributes can be read.
            var memInfo = typeof(T).GetMember(enumValue.ToString());
            // A value with no single named member, such as a combined flags value that prints as
            // "A, B", finds nothing and falls through to the name.
            if (memInfo.Length > 0)
            {
                var attribute = memInfo[0]
                    .GetCustomAttribute<EnumMemberAttribute>();

                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    return attribute.Value;
                }
            }

            // Used when the member has no EnumMember attribute or its Value is null or empty.
            return enumValue.ToString();
        }

        /// <summary>
        /// Divides by 1024 until the size is below 1024 or the TB suffix is reached. 1536 gives
        /// "1.5 KB", 0 gives "0 B", and sizes at or above 1024 TB stay in TB. The "0.##" format
        /// shows at most two decimals and drops trailing zeros.
        /// </summary>
        public static string GetFileReadableSize(float byteCount, string customIdentifier = null)
        {
            string[] sizeSuffixes = { "B", "KB", "MB", "GB", "TB" };
            double size = byteCount;
            int order = 0;
            while (size >= 1024 && order < sizeSuffixes.Length - 1) {
                order++;
                size /= 1024;
            }
            // A custom identifier replaces only the suffix; the number is still scaled. 2048 with
            // "units" gives "2 units".
            if (customIdentifier.IsNullOrWhitespace())
            {            
                return $"{size:0.##} {sizeSuffixes[order]}";
            }
            return $"{size:0.##} {customIdentifier}";
        }
        
        /// <summary>
        /// Unknown flags return false. Known flags run their check each time, so the answer follows
        /// the current persistence data.
        /// </summary>
        public static bool ShouldRenderBasedOnPersistence(string flag)
        {
            return RenderPersistenceChecks.TryGetValue(flag, out var check) && check();
        }
        
        /// <summary>
        /// Returns the SelectableFile UI items from InputController. The other selection helpers in
        /// this class start from this list.
        /// </summary>
        public static List<SelectableFile> GetCurrentlySelectedFiles()
        {
            return InputController.Instance.GetSelectedFiles();
        }
        
        /// <summary>
        /// Converts each selected UI item to its DEFile, in the same order, so First() here and
        /// First() on GetCurrentlySelectedFiles refer to the same file.
        /// </summary>
        public static List<DEFile> GetSelectedFiles()
        {
            return GetCurrentlySelectedFiles().Select(x => x.GetSelectableFileDEFile()).ToList();
        }

        /// <summary>
        /// Both parts must hold: every selected file is npg, stp, skt or img, and the selection
        /// sits on the desktop or in the wastebin. With nothing selected, All returns true, so only
        /// the container test decides.
        /// </summary>
        public static bool SelectionIsFlattenerCompatible(FileExplorer.DEFileContainerType selectionContainerType)
        {
            return GetSelectedFiles().All(file => file.type is DEFileType.npg or DEFileType.stp or DEFileType.skt or DEFileType.img) && 
                   (selectionContainerType == FileExplorer.DEFileContainerType.WasteBin || selectionContainerType == FileExplorer.DEFileContainerType.Desktop);
        }
        
        /// <summary>
        /// Callers must ensure something is selected: First() throws InvalidOperationException on
        /// an empty list. The result is true only for exactly one selected file of type cmp.
        /// </summary>
        public static bool SelectionIsSingleFlattenedFile()
        {
            var file = GetSelectedFiles().First();
            return GetCurrentlySelectedFiles().Count == 1 && file.type == DEFileType.cmp;
        }
        
        /// <summary>
        /// Looks only at the first selected file. A file with no requiredFileId is never
        /// restorable; otherwise the decision is made by IsFileRestorable.
        /// </summary>
        public static bool SelectionIsRestorable()
        {
            var file = GetSelectedFiles().First();
            
            // Stops before GetPuzzleFromRequiredFileId, which would log an error for a blank id.
            if (file.requiredFileId.IsNullOrWhitespace())
            {
                return false;
            }
            
            var isFileRestorable = IsFileRestorable(file);
            return !string.IsNullOrEmpty(file.requiredFileId) && isFileRestorable;
        }

        /// <summary>
        /// A file is restorable when at least one puzzle linked to its requiredFileId has been
        /// started and still lists that id as required. An id with no mapping gives an empty puzzle
        /// list, so Any returns false.
        /// </summary>
        public static bool IsFileRestorable(DEFile file)
        {
            // Ids such as "r1coal-3" collapse to "r1coal" inside the lookup, so numbered variants
            // resolve to the same puzzle.
            var puzzleIds = GetPuzzleFromRequiredFileId(file.requiredFileId);
            var startedPuzzles = SaveDataManager.Instance.GetStartedPuzzles();
            // Copied into a HashSet so each Contains check inside the lambda is a constant-time
            // lookup.
            var startedSet = new HashSet<DEPuzzleId>(startedPuzzles);
            
            return puzzleIds.Any(puzzleId =>
            {
                var puzzle = ProgressController.Instance.GetPuzzle(puzzleId);
                    
                return startedSet.Contains(puzzleId) &&
                       puzzle.ContainsRequiredFileId(file.requiredFileId);
            });
        }
        
        /// <summary>
        /// Renames only the first selected file. It refuses with a warning when the path is in
        /// ExcludeEditFilepaths and with a permission alert when the rules below are not met;
        /// otherwise it calls the file data's RenameAction.
        /// </summary>
        public static void RenameSelectedFile()
        {
            var selectedFiles = GetSelectedFiles();
            if (selectedFiles.Count == 0) return;
            
            var file = selectedFiles.First();

            // Check if this file is also an excluded filepath for the Edit logic
            if (ExcludeEditFilepaths.Contains(file.GetFilepath()))
            {
                DENotificationEvent.Sender.SendWarning("FileSystemExceptionTitle", "PuzzleDependentFilepathNoRenameBody", WindowSpawningType.Centered);
                return;
            }
            
            // Read before the combined check below so that it can be tested alongside the other
            // rename conditions.
            var hasUserPermission = file.ValidatePermission();
            
            // Files that carry cross-type data or a required file id count as renameable here, in
            // addition to needing user permission.
            var allowsSingleClickRename =
                file.crossTypeData.Any() || !file.requiredFileId.IsNullOrWhitespace();
            
            // A file the player created and saved can always be renamed. Any other file needs both
            // permission and one of the properties above. The alert reports a count of 1 because
            // only one file is being renamed.
            if (!file.playerCreatedAndSaved && (!hasUserPermission || !allowsSingleClickRename))
            {
                DisplayNoEditPermissionAlert(1);
                return;
            }
        
            // Re-reads the selection from InputController; it is the same first item that was
            // checked above.
            GetCurrentlySelectedFiles().First().GetSelectableFileDEFile().data.RenameAction();
        }
    
        /// <summary>
        /// Duplicates the first selected file. A flattener is refused if any file packed inside it
        /// has an excluded path, and any file is refused if its own path is excluded.
        /// </summary>
        public static void DuplicateSelectedFile()
        {
            var selectedFiles = GetSelectedFiles();
            if (selectedFiles.Count == 0) return;
            
            // Reads the flattened directory stored at the flattener's filesLocation so the files
            // it packs can be checked before duplicating.
            if (selectedFiles.First().data is DEFileFlattener flattener)
            {
                //don't allow for duplicate when folder contains excluded filepaths
                var containsExcludedFile = FileIO
                    .ReadFlattenedDirectory(flattener.filesLocation, DEUser.NotSet)
                    .fileList.Any(file => ExcludeEditFilepaths.Contains(file.GetFilepath()));
                if (containsExcludedFile)
                {
                    DENotificationEvent.Sender.SendWarning("FileSystemExceptionTitle", "PuzzleDependentFilepathNoRenameBody", WindowSpawningType.Centered);
                    return;
                }
            }
        
            // This check runs for every file type, flatteners included, after the packed-file
            // check.
            if (ExcludeEditFilepaths.Contains(selectedFiles.First().GetFilepath()))
            {
                DENotificationEvent.Sender.SendWarning("FileSystemExceptionTitle", "PuzzleDependentFilepathNoRenameBody", WindowSpawningType.Centered);
                return;
            }

            // Takes the selection again and stops if it is now empty, before calling the duplicate
            // action.
            var files = GetCurrentlySelectedFiles();
            if (files.Count == 0) return;
            
            files.First().GetSelectableFileDEFile().data.DuplicateAction();       
        }
    
        /// <summary>
        /// Deletes the whole selection, but only if every selected file passes ValidatePermission
        /// and the current user is not SafeMode; otherwise it shows an alert and deletes nothing.
        /// Folders, wastebins, browsers and installers are deleted one at a time through their own
        /// DeleteAction. All other files go to FileIO in one batch call.
        /// </summary>
        public static async UniTask DeleteSelectedFiles()
        {
            var selectedFiles = GetSelectedFiles();
            if (selectedFiles.Count == 0) return;
            
            // Counts the files that fail permission so the alert can report how many.
            var nonCompliantFileCount =
                selectedFiles.Count(file => !file.ValidatePermission());
            // For a SafeMode user with all files permitted, the alert is shown with a count of 0.
            if (nonCompliantFileCount > 0 || SaveDataManager.Instance.GetCurrentUser() == DEUser.SafeMode)
            {
                DisplayNoEditPermissionAlert(nonCompliantFileCount);
                return;
            }

            // The loading cursor is set inside try so that the finally block resets it even when a
            // delete throws.
            try
            {
                InputController.Instance.SetVirtualCursorImage(DECursor.Loading);
                
                // Separate files into batchable (regular files) and non-batchable (folders, special files)
                var batchDeletable = new List<DEFile>();
                var nonBatchDeletable = new List<DEFile>();
                
                foreach (var file in selectedFiles)
                {
                    var data = file.data;
                    // Folders, Wastebin, Browser, and Installer need special handling
                    if (data is DEFolder or DEWasteBin or DEBrowser or DEInstaller)
                    {
                        nonBatchDeletable.Add(file);
                    }
                    else
                    {
                        batchDeletable.Add(file);
                    }
                }
                
                // Delete non-batchable files using their individual delete actions
                foreach (var file in nonBatchDeletable)
                {
                    await file.data.DeleteAction();
                }
                
                // Use batch delete for regular files
                if (batchDeletable.Count > 0)
                {
                    // A single batch call for all regular files, passing DEUser.NotSet as the
                    // user.
                    await FileIO.DeleteFilesBatch(batchDeletable, Progress.DEUser.NotSet);
                    
                    // Capture increment data for each batch-deleted file
                    foreach (var file in batchDeletable)
                    {
                        // Records one DeleteFile metric per batch-deleted file. Files deleted
                        // through their own DeleteAction above are not counted here.
                        DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric.DeleteFile);
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged. Files deleted before the failure stay deleted.
                Debug.LogError("Cannot delete files: " + e.Message);
            }
            finally
            {
                // Runs on both success and failure, so the cursor never stays on Loading.
                InputController.Instance.SetVirtualCursorImage(DECursor.Default);
            }
            
            // Placed after try/finally, so the sound plays even when a delete failed. It does not
            // play when the permission check returned early.
            AudioController.PlayOneShot(FMODEvents.Instance.wastebinToss, 0.1f);
        }

        /// <summary>
        /// Maps a file's requiredFileId to the puzzles that depend on it. Some ids map to several
        /// puzzles, for example the R2 ids to all four R2 steps. Unknown ids are logged and give an
        /// empty list, which callers treat as no match.
        /// </summary>
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static List<DEPuzzleId> GetPuzzleFromRequiredFileId(string requiredFileID)
        {
            //sanitize the requiredFileID
            if (requiredFileID.StartsWith("r1coal-"))
            {
                // Any id beginning with "r1coal-", whatever follows, is treated as the single
                // "r1coal" id.
                requiredFileID = "r1coal";
            }
            
            // Matching is exact and case-sensitive, so an id must match a case label character for
            // character.
            switch (requiredFileID)
            {
                case "a2_followingAVoice":
                    return new List<DEPuzzleId>{DEPuzzleId.A2Spells};

                case "feather":
                case "heart":
                    return new List<DEPuzzleId>{DEPuzzleId.A1Scales};

                case "p4_key":
                    return new List<DEPuzzleId>{DEPuzzleId.P4Portonus};

                case "r1coal":
                    return new List<DEPuzzleId>{DEPuzzleId.R1SortBy};
                
                case "r2_pillagedTomb":
                case "r2_corpse":
                case "r2_deadlyMistake":
                    // IsFileRestorable needs only one of these four puzzles to be started and to
                    // list the id.
                    return new List<DEPuzzleId>{DEPuzzleId.R2AboutFirstStep, DEPuzzleId.R2AboutSecondStep, DEPuzzleId.R2AboutThirdStep, DEPuzzleId.R2AboutLastStep};

                case "instantPhoto_candies":
                case "instantPhoto_video":
                case "instantPhoto_aquarium":
                case "instantPhoto_magic":
                case "instantPhoto_paint":
                case "instantPhoto_crime":
                case "instantPhoto_emotions":
                case "instantPhoto_arcade":
                case "instantPhoto_camera":
                    return new List<DEPuzzleId>{DEPuzzleId.M_NextRooms};
                
                case "magicHat":
                case "Out_of_the_hole":
                case "m_px_magic_card":
                case "m_px_rabbit_drawing":
                case "m_px_cardDeck":
                case "m_px_fortuneTicket":
                    return new List<DEPuzzleId>{DEPuzzleId.M_XMagicStore};

                case "m_px_looseChange":
                case "m_px_coin":
                    return new List<DEPuzzleId>{DEPuzzleId.M_XVendingMachine};
                
                case "m_px_closetpop_movie":
                case "m_px_slasherFest_movie":
                case "m_px_genericMovieCase1_movie":
                case "m_px_genericMovieCase2_movie":
                case "m_px_genericMovieCase3_movie":
                case "m_px_bassmasters_movie":
                    return new List<DEPuzzleId>{DEPuzzleId.M_XVhsStore};
                
                case "ghalibut-stp":
                    return new List<DEPuzzleId>{DEPuzzleId.G_Halibut};
                
                case "gadmin-king":
                case "gadmin-knight":
                case "gadmin-rook":
                case "gadmin-pawn":
                    return new List<DEPuzzleId>{DEPuzzleId.G_Admin};

                // Logged at Debug.Log level even though the text says ERROR; callers still receive
                // an empty list.
                default:
                    Debug.Log("ERROR - GetPuzzleFromRequiredFileId could not find puzzle for " + requiredFileID + " id");
                    return new List<DEPuzzleId>();
            }
        }
  
        /// <summary>
        /// Starts the properties action for every selected file without awaiting, so the actions
        /// can overlap.
        /// </summary>
        public static void OpenPropertiesForSelectedFile()
        {
            foreach (var selectedFile in GetSelectedFiles())
            {
                // Forget() detaches the UniTask, so this method returns before any properties
                // window opens, and exceptions from the action are not passed back to the caller.
                selectedFile.data.OpenPropertiesAction().Forget();
            }
        }
            
        /// <summary>
        /// Restores each selected file through FileIO, one after another, unless the trash-can-full
        /// check refuses the whole operation.
        /// </summary>
        public static async UniTask RestoreSelectedFile()
        {
            // Checked once, before any file is restored, so a full state blocks the whole
            // selection.
            if (GuppyPersistenceRepository.Instance.IsGuppyTrashCanFull())
            {
                DENotificationEvent.Sender.SendWarning("GHalibutCannotRestoreTitle", "GHalibutCannotRestoreBody", WindowSpawningType.Centered);
                return;
            }
            
            foreach (var selectedFile in GetSelectedFiles())
            {
                // A file whose parent is "root" is skipped and not passed to FileIO.
                if (selectedFile.parentDirectoryID == "root") continue;
                await FileIO.RestoreFile(selectedFile);
            }
            
            // Plays after the loop, even if every file was skipped.
            AudioController.PlayOneShot(FMODEvents.Instance.wastebinRecover, 0.1f);
        }
  
        /// <summary>
        /// Acts only on the first selected file and awaits its DeleteAction, leaving it to that
        /// action to produce the file's original version.
        /// </summary>
        public static async UniTask RestoreOriginalVersionOfSelectedFile()
        {
            var selectedFiles = GetSelectedFiles();
            if (selectedFiles.Count == 0) return;
            
            await selectedFiles.First().data.DeleteAction();
        }

        /// <summary>
        /// Extracts only when the first selected file's data is a DEFileFlattener. Any other data
        /// type just logs and does nothing.
        /// </summary>
        public static void ExtractSelectedFileFlattener()
        {
            var selectedFiles = GetSelectedFiles();
            if (selectedFiles.Count == 0) return;
            
            // The pattern match both tests the type and gives the typed reference that
            // FileFlattener needs.
            if (selectedFiles.First().data is DEFileFlattener fileFlattener)
            {
                FileFlattener.DidClickExtract(fileFlattener);
                return;
            }
            Debug.Log("ContextMenuController - error: attempting to extract from filedata that is not of type DEFileFlattener");
        }

        /// <summary>
        /// Runs every check in RenderPersistenceChecks and returns the names of those that
        /// currently pass. The result is a new set on each call, so later changes to the save data
        /// do not update it.
        /// </summary>
        public static HashSet<string> GetSatisfiedPersistenceFlags()
        {
            var activeFlags = new HashSet<string>();
                        
            // The Where predicate runs each check exactly once while enumerating.
            foreach (var kvp in RenderPersistenceChecks.Where(kvp => kvp.Value()))
            {
                activeFlags.Add(kvp.Key);
            }
            return activeFlags;
        }

        /// <summary>
        /// Compresses the selection with FileFlattener. If any selected file has an excluded path,
        /// nothing is compressed and a warning is shown instead.
        /// </summary>
        public static void CompressSelectedFiles()
        {
            //don't allow for flatten when folder contains excluded filepaths
            var selectedFiles = GetSelectedFiles();
            // The check covers only the selected files themselves, not the contents of selected
            // folders.
            if (selectedFiles.Any(file => ExcludeEditFilepaths.Contains(file.GetFilepath())))
            {
                DENotificationEvent.Sender.SendWarning("FileFlattenerExceptionTitle", "PuzzleDependentFilepathNoRenameBody", WindowSpawningType.Centered);
                return;
            }
            
            // Re-reads the selection and passes the fresh list to FileFlattener.
            FileFlattener.CompressFiles(GetSelectedFiles());
        }

        /// <summary>
        /// Shows a warning whose body contains the number of files that lack permission, passed as
        /// its first placeholder argument.
        /// </summary>
        [SuppressMessage("ReSharper", "SwitchStatementHandlesSomeKnownEnumValuesWithDefault")]
        public static void DisplayNoEditPermissionAlert(int numberOfFilesWithNoPermission)
        {
            DENotificationEvent.Sender.SendWarningWithDescriptionPlaceholderArgs("EditFileNoPermissionTitle", "MultipleFileNoEditPermissionBody", new object[] {numberOfFilesWithNoPermission}, WindowSpawningType.Centered);
        }
        
        /// <summary>
        /// Same warning title as DisplayNoEditPermissionAlert, but the body contains the file path
        /// instead of a count.
        /// </summary>
        public static void DisplayNoEditOpenFilePermissionAlert(string filepath)
        {
            DENotificationEvent.Sender.SendWarningWithDescriptionPlaceholderArgs("EditFileNoPermissionTitle", "InvalidAccessModifyDescription", new object[] {filepath}, WindowSpawningType.Centered);
        }
        
        /// <summary>
        /// True for Admin, ShowcaseDemoUser, PromoUser, SafeMode and Guppy. Every other user,
        /// NotSet included, gives false, through either the explicit arm or the discard.
        /// </summary>
        public static bool IsUserChronologBGMOverride()
        {
            var currentUser = SaveDataManager.Instance.GetCurrentUser();
            return currentUser switch
            {
                DEUser.Admin or DEUser.ShowcaseDemoUser or DEUser.PromoUser or DEUser.SafeMode or DEUser.Guppy => true,
                DEUser.Halibut or DEUser.Maximus or DEUser.GHalibut or DEUser.GMaximus or DEUser.GAdmin or DEUser.NotSet => false,
                _ => false
            };
        }
        
        /// <summary>
        /// Maps each audio channel to its stored volume setting. An unknown channel throws, so
        /// GetChannelVolume and SetChannelVolume throw for it as well.
        /// </summary>
        public static FloatDESetting GetVolumeSettingForChannel(AudioChannel channel)
        {
            return channel switch
            {
                AudioChannel.Master =>
                    DESettingsProvider.MASTER_VOLUME,
                AudioChannel.SFX =>
                    DESettingsProvider.SFX_VOLUME,
                AudioChannel.Music =>
                    DESettingsProvider.MUSIC_VOLUME,
                AudioChannel.Ambience =>
                    DESettingsProvider.AMBIENT_VOLUME,
                _ =>
                    throw new ArgumentOutOfRangeException(nameof(channel), channel, null)
            };
        }
        
        /// <summary>
        /// Reads the stored setting synchronously.
        /// </summary>
        public static float GetChannelVolume(AudioChannel channel)
        {
            return GetVolumeSettingForChannel(channel).GetValue();
        }
        
        /// <summary>
        /// Awaits the setting's SetNewValue, so callers can wait until it completes.
        /// </summary>
        public static async UniTask SetChannelVolume(AudioChannel channel, float volume)
        {
            await GetVolumeSettingForChannel(channel).SetNewValue(volume);
        }
        
        /// <summary>
        /// Mute counterpart of GetVolumeSettingForChannel, with the same four channels and the same
        /// exception for any other.
        /// </summary>
        public static BoolDESetting GetMuteSettingForChannel(AudioChannel channel)
        {
            return channel switch
            {
                AudioChannel.Master =>
                    DESettingsProvider.MASTER_MUTED,
                AudioChannel.SFX =>
                    DESettingsProvider.SFX_MUTED,
                AudioChannel.Music =>
                    DESettingsProvider.MUSIC_MUTED,
                AudioChannel.Ambience =>
                    DESettingsProvider.AMBIENT_MUTED,
                _ =>
                    throw new ArgumentOutOfRangeException(nameof(channel), channel, null)
            };
        }
        
        public static bool IsChannelMuted(AudioChannel channel)
        {
            return GetMuteSettingForChannel(channel).GetValue();
        }
        
        /// <summary>
        /// Updates the mute setting without waiting. Only the Master channel also records a metric.
        /// </summary>
        public static void SetChannelMute(AudioChannel channel, bool isMuted)
        {
            if (channel == AudioChannel.Master)
            {
                // The metric is recorded with true whether the channel is being muted or unmuted.
                DaemonSystemDataController.CaptureData(DEDaemonMetric.MuteMusic, true);
            }
            // Forget() lets this method return before the value is stored, so an immediate
            // IsChannelMuted call may still see the old value.
            GetMuteSettingForChannel(channel).SetNewValue(isMuted).Forget();
        }

        /// <summary>
        /// All scene helpers below use case-sensitive substring tests on the scene name.
        /// </summary>
        public static bool IsDesktopScene(Scene scene)
        {
            return scene.name.Contains("Desktop");
        }
        
        public static bool IsDesktopScene(string sceneName)
        {
            return sceneName.Contains("Desktop");
        }

        /// <summary>
        /// Extension form, so it can be called as scene.IsTowerScene().
        /// </summary>
        public static bool IsTowerScene(this Scene scene)
        {
            return scene.name.Contains("Tower");
        }
        
        /// <summary>
        /// Takes a name instead of a Scene, so it can test a scene before it is loaded.
        /// </summary>
        public static bool IsStartupScene(string sceneName)
        {
            return sceneName.Contains("Title");
        }

        /// <summary>
        /// Only "Sequence" is checked here, while GetSceneType classifies cutscenes by other
        /// substrings.
        /// </summary>
        public static bool IsCutscene(Scene scene)
        {
            return scene.name.Contains("Sequence");
        }

        /// <summary>
        /// Maps a scene to DESceneType by testing substrings in a fixed order; the first match
        /// wins. A name containing both "Title" and "Desktop" becomes TitleScreen. A name that
        /// matches none of the tests throws instead of returning a default.
        /// </summary>
        public static DESceneType GetSceneType(this Scene scene)
        {
            if (scene.name.Contains("Title"))
            {
                return DESceneType.TitleScreen;
            }
            
            if (scene.name.Contains("Settings"))
            {
                return DESceneType.GameSettings;
            }
            
            if (scene.name.Contains("Login"))
            {
                return DESceneType.Login;
            }
            
            if (scene.name.Contains("Desktop"))
            {
                return DESceneType.Desktop;
            }
            
            if (scene.name.Contains("Screensaver"))
            {
                return DESceneType.Screensaver;
            }

            if (scene.name.Contains("Sqnc") || scene.name.Contains("FSS"))
            {
                return DESceneType.Cutscene;
            }

            if (scene.name.Contains("Tower"))
            {
                return DESceneType.AdminTower;
            }

            // Case-sensitive: "eye" matches a lowercase substring only, so a name containing only
            // "Eye" does not match here.
            if (scene.name.Contains("eye") || scene.name.Contains("BSOD"))
            {
                return DESceneType.Cutscene;
            }
            
            if (scene.name.Contains("NextRooms"))
            {
                return DESceneType.NextRooms;
            }
            
            if (scene.name.Contains("Language"))
            {
                return DESceneType.LanguagePicker;
            }
            
            // Unlike the other helpers here, an unknown scene name throws instead of returning a
            // default.
            throw new ArgumentOutOfRangeException("Attempting to load " +  scene.name + " that does not map to DEScene enum");
        }
        
        /// <summary>
        /// Only these three screensaver values count as cutscenes; every other value gives false.
        /// </summary>
        public static bool CheckIfScreensaverIsCutscene(DEScreenSaver screenSaver)
        {
            return screenSaver == DEScreenSaver.AdminInterludeFullScreenSequence
                    || screenSaver == DEScreenSaver.MaxFullScreenSequence
                    || screenSaver == DEScreenSaver.SafeModeFullScreenSequence;
        }
        
        /// <summary>
        /// Temple podium progress, from no path chosen through all three paths cleared.
        /// GetTemplePodiumState is the method in this class that produces it.
        /// </summary>
        public enum PodiumState
        {
            NoPaths,
            ChosePath,
            ClearedPathA,
            ClearedPathT,
            ClearedPathsAT,
            ClearedPathsATR
        }
        
        /// <summary>
        /// Checks the furthest state first, so later progress overrides earlier. If R2AboutLastStep
        /// is cleared the result is ClearedPathsATR whatever else is cleared. Clearing both
        /// A2Spells and T2Hourglass gives ClearedPathsAT, and clearing only A2Spells gives
        /// ClearedPathA.
        /// </summary>
        public static PodiumState GetTemplePodiumState()
        {
            var clearedPuzzles = SaveDataManager.Instance.GetClearedPuzzles().ToList();
            // Copied once into a list so the checks below do not query SaveDataManager again.
            if (clearedPuzzles.Contains(DEPuzzleId.R2AboutLastStep))
            {
                return PodiumState.ClearedPathsATR;
            }
            
            if (clearedPuzzles.Contains(DEPuzzleId.A2Spells) && clearedPuzzles.Contains(DEPuzzleId.T2Hourglass))
            {
                return PodiumState.ClearedPathsAT;
            }

            if (clearedPuzzles.Contains(DEPuzzleId.A2Spells))
            {
                return PodiumState.ClearedPathA;
            }

            if (clearedPuzzles.Contains(DEPuzzleId.T2Hourglass))
            {
                return PodiumState.ClearedPathT;
            }

            // Used only when none of the path puzzles is cleared; the cave persistence flag then
            // decides between ChosePath and NoPaths.
            return CavePersistenceRepository.Instance.GetHasChosenTemplePath() ? PodiumState.ChosePath : PodiumState.NoPaths;
        }

        /// <summary>
        /// True only for the Halibut user after PXTempleIntro is cleared and before PXPodium is
        /// cleared.
        /// </summary>
        public static bool IsPlayerInTemple()
        {
            var currentUser = SaveDataManager.Instance.GetCurrentUser();
            var passedIntro = SaveDataManager.Instance.GetClearedPuzzles().Contains(DEPuzzleId.PXTempleIntro);
            var didFinishPuzzleTemple = SaveDataManager.Instance.GetClearedPuzzles().Contains(DEPuzzleId.PXPodium);
            return currentUser == DEUser.Halibut && passedIntro && !didFinishPuzzleTemple;
        }

        /// <summary>
        /// Returns "..." for a null or empty list. Otherwise it joins the enum names, for example
        /// "A1Scales, A2Spells".
        /// </summary>
        public static string GetStringifiedPuzzleList(List<DEPuzzleId> puzzleList)
        {
            if (puzzleList is null || !puzzleList.Any())
            {
                return "...";
            }
            return string.Join(", ", puzzleList);
        }
        
        /// <summary>
        /// Awaits AdvanceToPuzzle, which writes progress up to the target without clearing later
        /// progress.
        /// </summary>
        public static async UniTask ResetProgressToPuzzle(DEPuzzleId puzzleId)
        {
            await AdvanceToPuzzle(puzzleId);
        }
        
        /// <summary>
        /// Fast-forwards the save to a target puzzle. It walks the resolved puzzle path, skips
        /// puzzles already cleared, forces the start conditions of the rest, starts each one, and
        /// completes all except the target along with their complete conditions. Room-navigation
        /// conditions are set aside, and only the latest one is applied at the end.
        /// </summary>
        private static async UniTask AdvanceToPuzzle(DEPuzzleId puzzleId)
        {
            try
            {
                var progressController = ProgressController.Instance;
                var puzzle = progressController.GetPuzzle(puzzleId);
                var clearedPuzzles = SaveDataManager.Instance.GetClearedPuzzles().ToList();
                // A stack, so that Pop returns the navigation pushed last, the one nearest the
                // target.
                var nextRoomsNavigations = new Stack<DECondition>();
                
                // Get the full puzzle path to the target puzzle
                List<DEPuzzle> puzzleSolvingPath = progressController.ResolvePuzzlePath(puzzle);
                // Assumes ResolvePuzzlePath returns the puzzles in solving order, ending at the
                // target.
                foreach (var puzzlePath in puzzleSolvingPath)
                {
                    // A cleared puzzle is skipped entirely, the target included. So if the target
                    // is already cleared, it is not started again.
                    if (clearedPuzzles.Contains(puzzlePath.puzzleId))
                    {
                        continue;
                    }
                    
                    // Start conditions are forced before StartPuzzle is called below.
                    var conditions = puzzlePath.GetStartConditions();
                    foreach (var condition in conditions)
                    {
                        // Navigation-type conditions are deferred instead of completed, so passing
                        // through several puzzles does not move the player through each room in
                        // turn.
                        switch (condition)
                        {
                            // Ensures that any NavigateToNextRooms (or DEIsInCurrentNextRoomSectionCondition) is applied crossing puzzles
                            case DENavigateToNextRoomCondition navigateToNextRoomCondition:
                                nextRoomsNavigations.Push(navigateToNextRoomCondition);
                                break;
                            case DEIsInCurrentNextRoomSectionCondition:
                                nextRoomsNavigations.Push(condition);
                                break;
                            default:
                                // Awaited one at a time, in the order the puzzle lists them.
                                await condition.ForceComplete();
                                break;
                        }
                    }
                    
                    // Starts puzzle
                    await progressController.StartPuzzle(puzzlePath);

                    // Skips completing the target puzzle (puzzleId), which was only started above
                    if (puzzlePath.puzzleId == puzzleId)
                    {
                        continue;
                    }
                    
                    // Only puzzles before the target reach this point; the target was skipped by
                    // the check above.
                    await progressController.CompletePuzzle(puzzlePath);
                    
                    // Complete conditions are forced after CompletePuzzle, with the same deferral
                    // of navigation conditions as the start conditions.
                    var completeConditions = puzzlePath.GetCompleteConditions();
                    foreach (var condition in completeConditions)
                    {
                        switch (condition)
                        {
                            // Ensures that any NavigateToNextRooms (or DEIsInCurrentNextRoomSectionCondition) is applied crossing puzzles
                            case DENavigateToNextRoomCondition navigateToNextRoomCondition:
                                nextRoomsNavigations.Push(navigateToNextRoomCondition);
                                break;
                            case DEIsInCurrentNextRoomSectionCondition:
                                nextRoomsNavigations.Push(condition);
                                break;
                            default:
                                await condition.ForceComplete();
                                break;
                        }
                    }
                }
                
                // Only the most recent navigation is applied. Earlier ones are discarded, and with
                // no navigation nothing moves.
                if (nextRoomsNavigations.Any())
                {
                    var navigation = nextRoomsNavigations.Pop();
                    await navigation.ForceComplete();
                }
            } catch (Exception e)
            {
                // The first exception ends the walk. Puzzles already started or completed stay
                // that way in the save.
                Debug.LogError($"{e}");
            }
        }

        /// <summary>
        /// Decides whether a chronolog entry should be shown. A writing entry first needs a
        /// cutscene in progress, and entries under the listed guppyChrono paths also need a
        /// specific current user. After that, every trigger condition must match the stored
        /// persistence value. An entry with no trigger conditions passes, because All over an empty
        /// list is true.
        /// </summary>
        public static bool EvaluateConditionsForChronologEntry(DEChronologEntry entry)
        {
            // Entries that are not writing entries skip the cutscene and user checks and go
            // straight to the trigger conditions.
            if (entry.isWritingEntry)
            {
                if (!CutsceneController.Instance.IsCutscenePlaying())
                {
                    return false;
                }

                var currentUser = SaveDataManager.Instance.GetCurrentUser();
                // Substring tests checked in order. A writing entry whose path matches none of
                // these branches has no user restriction.
                if (entry.filepath.Contains("guppyChrono/guppy1") ||
                    entry.filepath.Contains("guppyChrono/guppy2") ||
                    entry.filepath.Contains("guppyChrono/guppy3"))
                {
                    if (currentUser != DEUser.Halibut)
                    {
                        return false;
                    }
                }
                else if (entry.filepath.Contains("guppyChrono/guppy4") ||
                        entry.filepath.Contains("guppyChrono/guppy5") ||
                        entry.filepath.Contains("guppyChrono/guppy6"))
                {
                    if (currentUser != DEUser.Maximus)
                    {
                        return false;
                    }
                }
                else if (entry.filepath.Contains("guppyChrono/guppy7"))
                {
                    if (currentUser != DEUser.Admin)
                    {
                        return false;
                    }
                }
                else if (entry.filepath.Contains("guppyChrono/guppy8"))
                {
                    if (currentUser != DEUser.GMaximus)
                    {
                        return false;
                    }
                }
                else if (entry.filepath.Contains("guppyChrono/guppyEnd"))
                {
                    if (currentUser != DEUser.Guppy)
                    {
                        return false;
                    }
                }
            }
            
            // Each condition names a repository ("cave", "nextRooms", "tower" or "guppy") and a
            // key, and is satisfied when its JSON value equals the stored value. A value of the
            // wrong JSON type fails the comparison instead of being converted.
            return entry.triggerConditions.All(condition =>
            {
                // An unknown repository name reaches the warning at the end of the lambda and
                // fails the entry.
                switch (condition.persistenceRepository)
                {
                    case "cave":
                        // Key names are matched case-sensitively against the enum. A name that
                        // does not parse falls through to the warning.
                        if (Enum.TryParse<DECavePersistenceKeys>(condition.persistenceKey, out var caveKey))
                        {
                            switch (caveKey)
                            {
                                case DECavePersistenceKeys.HasSeenGuppyInitialCutscene:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == CavePersistenceRepository.Instance.GetHasSeenGuppyInitialCutscene();
                                case DECavePersistenceKeys.HasFinishedCave:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == CavePersistenceRepository.Instance.GetHasFinishedCave();
                                case DECavePersistenceKeys.HasWrittenGuppysSecondEntry:
                                    // This key is compared as an integer, so the condition's value
                                    // must be a JSON integer.
                                    return condition.value.Type == JTokenType.Integer && condition.value.ToObject<int>() == CavePersistenceRepository.Instance.GetHasWrittenGuppySecondEntry();
                                case DECavePersistenceKeys.HasOpenedLastHalibutChronologEntry:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == CavePersistenceRepository.Instance.GetHasOpenedLastHalibutChronologEntry();
                                case DECavePersistenceKeys.HasWrittenGuppysThirdEntry:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == CavePersistenceRepository.Instance.GetHasWrittenGuppysThirdEntry();
                                case DECavePersistenceKeys.IsDemoBuild:
                                    // This key reads no repository: it passes only when the
                                    // condition's value is false.
                                    return condition.value.ToObject<bool>() == false;
                                case DECavePersistenceKeys.ActivateGuppyIntroEntry:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == CavePersistenceRepository.Instance.GetActivateGuppyIntroEntry();
                                case DECavePersistenceKeys.HasWrittenGuppyFirstEntry:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == CavePersistenceRepository.Instance.GetHasWrittenGuppyFirstEntry();
                                case DECavePersistenceKeys.HasVisitedHelpUsFind:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == CavePersistenceRepository.Instance.GetHasVisitedHelpUsFind();
                            }
                            // A cave key that parses but has no case above fails silently, without
                            // the warning.
                            return false;
                        }
                        // Reached only when the key fails to parse. The break leads to the warning
                        // below.
                        break;
                    case "nextRooms":
                        if (Enum.TryParse<DEMallPersistenceKeys>(condition.persistenceKey, out var nextRoomsKey))
                        {
                            switch (nextRoomsKey)
                            {
                                case DEMallPersistenceKeys.HasReadMaxFirstChronolog:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == NextRoomsPersistenceRepository.Instance.GetHasReadFirstMaxChronologEntry();
                                case DEMallPersistenceKeys.HasWrittenGuppysFourthEntry:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == NextRoomsPersistenceRepository.Instance.GetHasWrittenGuppysFourthEntry();
                                case DEMallPersistenceKeys.HasWrittenGuppyElevatorEntry:
                                    return condition.value.Type == JTokenType.Integer && condition.value.ToObject<int>() == NextRoomsPersistenceRepository.Instance.HasWrittenElevatorGuppyEntry();
                                case DEMallPersistenceKeys.HasVisitedElevator:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == NextRoomsPersistenceRepository.Instance.HasVisitedElevator();
                                case DEMallPersistenceKeys.HasReadGuppyFinalEntry:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == NextRoomsPersistenceRepository.Instance.HasReadGuppyFinalEntry();
                                case DEMallPersistenceKeys.HasWrittenGuppyFinalEntry:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == NextRoomsPersistenceRepository.Instance.HasWrittenGuppyFinalEntry();
                            }
                            return false;
                        }
                        break;
                    case "tower":
                        // Unlike cave and nextRooms, an unhandled tower or guppy key has no return
                        // of its own here, so it falls through to the warning.
                        if (Enum.TryParse<DETowerPersistenceKeys>(condition.persistenceKey, out var towerKey))
                        {
                            switch (towerKey)
                            {
                                case DETowerPersistenceKeys.HasInstalledTower:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == TowerPersistenceRepository.Instance.GetHasInstalledTower();
                                case DETowerPersistenceKeys.HasWrittenGuppysSeventhEntry:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == TowerPersistenceRepository.Instance.GetHasWrittenGuppySeventhEntry();
                            }
                        }
                        break;
                    case "guppy":
                        if (Enum.TryParse<DEGuppyPersistenceKeys>(condition.persistenceKey, out var guppyKey))
                        {
                            switch (guppyKey)
                            {
                                case DEGuppyPersistenceKeys.HasSeenFirstTimeCorruptedDesktop:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == GuppyPersistenceRepository.Instance.GetHasSeenFirstTimeCorruptedDesktop();
                                case DEGuppyPersistenceKeys.GuppyChapterEnabled:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == GuppyPersistenceRepository.Instance.GetGuppyChapterEnabled();
                                case DEGuppyPersistenceKeys.HasWrittenGuppyEighthEntry:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == GuppyPersistenceRepository.Instance.GetHasWrittenGuppyEighthEntry();
                                case DEGuppyPersistenceKeys.ActivateGuppyEpilogueChronoEntry:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == GuppyPersistenceRepository.Instance.GetActivateGuppyEpilogueChronoEntry();
                                case DEGuppyPersistenceKeys.HasWrittenGuppyFinalEntry:
                                    return condition.value.Type == JTokenType.Boolean && condition.value.ToObject<bool>() == GuppyPersistenceRepository.Instance.GetHasWrittenGuppyFinalEntry();
                            }
                        }
                        break;
                }
                // Any condition reaching here fails, so one unmapped condition keeps the entry
                // hidden.
                Debug.LogWarning("found unmapped trigger condition persistenceKey in chronolog entry " + entry.filepath);
                return false;
            });
        }
        
        /// <summary>
        /// True only when gameObject itself is the first raycast hit under the pointer. A child of
        /// gameObject being hit first counts as false, as does an empty result.
        /// </summary>
        public static bool IsTopmostUIElement(PointerEventData eventData, GameObject gameObject)
        {
            var raycastResults = new List<RaycastResult>();
            // RaycastAll fills the list across all raycasters and sorts it before returning.
            EventSystem.current.RaycastAll(eventData, raycastResults);
            
            if (raycastResults.Count == 0)
            {
                return false;
            }
            
            // The first element in the list is the topmost one
            return raycastResults[0].gameObject == gameObject;
        }

        /// <summary>
        /// Returns the shift from real time to the in-game clock. It builds today's time of day on
        /// the canonical start date and subtracts now. Hours, minutes and seconds cancel, so the
        /// difference is a whole number of days minus the sub-second part of now. Rounding to the
        /// minute removes that remainder.
        /// </summary>
        public static TimeSpan CalculateInitialDateTimeOffset()
        {
            // ParseExact requires the constant in MM/dd/yyyy form; any other layout throws
            // FormatException.
            var parsedDate = DateTime.ParseExact(StringConstants.FileSysConstants.CanonicalComputerStartDate, "MM/dd/yyyy", CultureInfo.InvariantCulture);
            return TimeSpanUtility.Round(new DateTime(parsedDate.Year, parsedDate.Month, parsedDate.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second) - DateTime.Now, TimeSpan.TicksPerMinute); // Round to 60 seconds
        }
        
        /// <summary>
        /// The initial offset moved a further 875 days forward.
        /// </summary>
        public static TimeSpan CalculateSixMonthsLaterDateTimeOffset()
        {
            var initialOffset = CalculateInitialDateTimeOffset();
            return initialOffset.Add(TimeSpan.FromDays(875));
        }

        /// <summary>
        /// Converts the real current time to in-game time and formats it with the invariant
        /// culture, so the string does not change with the player's regional settings.
        /// </summary>
        public static string GetCurrentInGameDateTimeString()
        {
            var now = DateTime.Now;
            return SaveDataManager.Instance.GetInGameTimeFromDateTime(now).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Removes accents and other combining marks. FormD splits letters such as "ñ" into a base
        /// letter and a mark, the marks are dropped, and the rest is recombined with FormC;
        /// "Español" becomes "Espanol". Null or empty input is returned unchanged.
        /// </summary>
        public static string RemoveDiacritics(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var normalizedString = input.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder(normalizedString.Length);

            foreach (var charValue in normalizedString)
            {
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(charValue);
                // Only NonSpacingMark characters are removed; spacing marks and every other
                // character are kept.
                if (unicodeCategory != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(charValue);
                }
            }

            // Recomposes whatever sequences are left into their composed forms.
            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }
        
        /// <summary>
        /// Helpers that defer changes to the EventSystem's selected object by one frame.
        /// </summary>
        public static class UISelection
        {
            /// <summary>
            /// Changes the current UI selected object after a frame. This is needed because some prompts do open/close,
            /// and UI selection has priority over mouse events processing because Unity will default to Event SubSystem over mouse system.
            /// This behaviour haas been observed on Mac builds only - inspecting this code may facilitate identification of new features/bugs.
            /// </summary>
            public static void DelayedChangeUISelectedObject(GameObject target, MonoBehaviour runner)
            {
                // The coroutine belongs to runner, so if runner is disabled or destroyed before
                // the next frame, the selection change does not happen.
                runner.StartCoroutine(ChangeRoutine(target));
            }
            
            /// <summary>
            /// Changes the UI selected object after a frame completes. This is needed because sometimes Unity UI
            /// will default to last selected UI object to handle certain events such as Submit when the mouse
            /// click has an different target.
            /// </summary>
            private static IEnumerator ChangeRoutine(GameObject target)
            {
                // Yielding null resumes on the next frame, after the current frame's input events
                // have been handled.
                yield return null;
                EventSystem.current.SetSelectedGameObject(target);
            }
        }
    }
}
