/*
 * Shows a terminal menu that reports on recorded in-game metrics. On activation it fetches a
 * localized prompt prefix. Each time a node is displayed it either fills an output template with
 * values derived from metrics, or draws a menu whose two date-bearing options get computed dates.
 * Raw values are read from DaemonSystemDataController through GetMetricOrNull, and the typed
 * helpers turn missing or unconvertible values into null, which callers replace with the NULL
 * placeholder or a default. Numeric metrics are bucketed against the range constants to pick a
 * localization id, which is resolved asynchronously and appended to the replacement list in a
 * fixed order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using OS.Daemon;
using Progress;
using Progress.Puzzles;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;
using SODefinitions.TerminalSO;

namespace Program.Terminal.CommandListeners
{
    /// <summary>
    /// Overrides only the prompt, activation and node display, and uses currentNode,
    /// playerControls, the menu output strings and the any-key handler from the base class.
    /// </summary>
    public class DEUserAnalysisMenuCmdListener : GenericShellMenuCmdListener
    {
        /// <summary>
        /// Set in OnListenerActivated and null before then, in which case GetInputPromptPrefix
        /// returns just "&gt;", because concatenating null with a string yields that string.
        /// </summary>
        private string inputPromptPrefix;

        // Message Ids
        private const string Play2DisplayHalibut = "CMD_Shell_DEAnalysis_OptPlay2Display_Hal";
        /// <summary>
        /// Keyword ids of menu options; if a menu node contains either of them, DisplayCurrentNode
        /// draws the whole menu itself instead of deferring to the base class.
        /// </summary>
        private const string Play2DisplayMax = "CMD_Shell_DEAnalysis_OptPlay2Display_Max";


        // Tempel trip
        private const string HalibutPlaythrough2 = "CMD_Shell_DEAnalysis_HalibutPlaythrough2";
        /// <summary>
        /// Output ids compared with currentNode.outputLocalizationId to choose which set of
        /// replacements is built for the template.
        /// </summary>
        private const string MaxPlaythrough2 = "CMD_Shell_DEAnalysis_M4x1musPlaythrough2";
        private const string HalibutAbnormalities = "CMD_Shell_DEAnalysis_HalibutAbnormalities";
        private const string MaxAbnormalities = "CMD_Shell_DEAnalysis_M4x1musAbnormalities";

        // Fleeting FAce analysis
        private const float FleetingFaceHighRange = 30f;
        /// <summary>
        /// Inclusive lower bounds checked from the top down: 30 or more selects High, 10 up to
        /// below 30 selects Mid, and 0 up to below 10 selects Low. For example, 12.5 gives Mid,
        /// while a negative value matches none and becomes NULL.
        /// </summary>
        private const float FleetingFaceMidRange = 10f;
        private const string FleetingFaceLow = "CMD_Shell_DEAnalysis_FleetingFaceLow";
        private const string FleetingFaceMid = "CMD_Shell_DEAnalysis_FleetingFaceMid";
        private const string FleetingFaceHigh = "CMD_Shell_DEAnalysis_FleetingFaceHigh";
        /// <summary>
        /// Chosen by an exact, case-sensitive match on the TemplePathTaken string in the
        /// abnormalities output.
        /// </summary>
        private const string PathAnubis = "CMD_Shell_DEAnalysis_PathAnubis";
        private const string PathThoth = "CMD_Shell_DEAnalysis_PathTot";
        private const string PathRa = "CMD_Shell_DEAnalysis_PathRa";
        /// <summary>
        /// Inclusive bounds for the HalibutCreateNotepage count: 5 and up is High, 3 or 4 is Mid,
        /// and 0 to 2 is Low. A negative count selects no id.
        /// </summary>
        private const int NpgCreatedHighRange = 5;
        private const int NpgCreatedMidRange = 3;
        private const int NpgCreatedLowRange = 0;
        private const string NpgCreatedLow = "CMD_Shell_DEAnalysis_NpgCreatedLow";
        private const string NpgCreatedMid = "CMD_Shell_DEAnalysis_NpgCreatedMid";
        private const string NpgCreatedHigh = "CMD_Shell_DEAnalysis_NpgCreatedHigh";

        //Max Analysis
        private const string FirstStoreDifference = "CMD_Shell_DEAnalysis_FirstStoreDifference";
        private const string FirstStoreCoincidence = "CMD_Shell_DEAnalysis_FirstStoreCoincidence";
        /// <summary>
        /// Same banding for the CreateSketchy count: 4 falls in Mid, 7 in High, and 0 in Low.
        /// </summary>
        private const int SktCreatedHighRange = 5;
        private const int SktCreatedMidRange = 3;
        private const int SktCreatedLowRange = 0;
        private const string SktCreatedLow = "CMD_Shell_DEAnalysis_SktCreatedLow";
        private const string SktCreatedMid = "CMD_Shell_DEAnalysis_SktCreatedMid";
        private const string SktCreatedHigh = "CMD_Shell_DEAnalysis_SktCreatedHigh";
        /// <summary>
        /// Chosen from the puzzle time difference in the Maximus abnormalities output, against the
        /// 7200 and 10800 thresholds written inline there.
        /// </summary>
        private const string BeatTimeFast = "CMD_Shell_DEAnalysis_BeatTimeFast";
        private const string BeatTimeSame = "CMD_Shell_DEAnalysis_BeatTimeSame";
        private const string BeatTimeSlow = "CMD_Shell_DEAnalysis_BeatTimeSlow";



        /// <summary>
        /// Inserted wherever a metric is missing, fails to parse or matches no id, so the template
        /// still receives a value in that slot and later slots keep their positions.
        /// </summary>
        private const string NullReplacement = "NULL";
        
        /// <summary>
        /// Passes the node list and ids through to the base class unchanged.
        /// </summary>
        public DEUserAnalysisMenuCmdListener(List<MenuNode> nodes, string rootNodeId, string startOutputId) : base(nodes, rootNodeId, startOutputId)
        {
        }

        public override string GetInputPromptPrefix()
        {
            return inputPromptPrefix + ">";
        }

        public override async UniTask OnListenerActivated(TerminalController terminal)
        {
            // Awaited before the base activation runs, so the prefix is already set when that
            // activation proceeds.
            inputPromptPrefix = await LocalizationUtils.GetLocalizedTerminalString(TerminalCommandType.DEAnalysis, "CMD_Shell_DEAnalysis_PromptPrefix", null);

            await base.OnListenerActivated(terminal);
        }

        /// <summary>
        /// The single point where raw metric values are read. It returns whatever the controller
        /// holds, null included, and each helper below decides how to treat null.
        /// </summary>
        private static object GetMetricOrNull(DEDaemonMetric metric)
        {
            return DaemonSystemDataController.GetData(metric);
        }

        /// <summary>
        /// Selects which localized formatter GetInGameTimestampString applies to the parsed value.
        /// </summary>
        private enum DEDaemonDateFormat{
            ShortDate,  
            DateTime    
        }

        /// <summary>
        /// Converts the stored value to a string and parses it with DateTime.TryParse, which uses
        /// the current culture. A missing value, an empty string or unparseable text all yield NULL
        /// rather than an exception.
        /// </summary>
        private static string GetInGameTimestampString(DEDaemonMetric metric, DEDaemonDateFormat format)
        {
            var raw = GetMetricOrNull(metric);
            if (raw == null) return NullReplacement;

            string s = Convert.ToString(raw);
            
            if (string.IsNullOrEmpty(s) || !DateTime.TryParse(s, out DateTime dt))
                return NullReplacement;

            // The discard arm only catches values outside the two defined members, and it falls
            // back to the short date.
            string localized = format switch
            {
                DEDaemonDateFormat.ShortDate => LocalizationUtils.GetLocalizedDateShortDate(dt),
                DEDaemonDateFormat.DateTime => LocalizationUtils.GetLocalizedDateShortDateTime(dt),
                _ => LocalizationUtils.GetLocalizedDateShortDate(dt)
            };

            return localized;
        }
        
        /// <summary>
        /// Parses both timestamps and returns second minus first in minutes, with two decimals and
        /// an invariant dot. For example, 10:00:00 to 11:30:30 gives "90.50". If either value is
        /// missing or unparseable, it returns NULL.
        /// </summary>
        private static string GetDaemonDateDifferenceInMinutes(DEDaemonMetric firstMetric, DEDaemonMetric secondMetric)
        {
            var firstRaw = GetMetricOrNull(firstMetric);
            var secondRaw = GetMetricOrNull(secondMetric);

            if (firstRaw == null || secondRaw == null) return NullReplacement;

            string firstStr = Convert.ToString(firstRaw);
            string secondStr = Convert.ToString(secondRaw);

            if (string.IsNullOrEmpty(firstStr) || !DateTime.TryParse(firstStr, out DateTime firstDt) || 
                string.IsNullOrEmpty(secondStr) || !DateTime.TryParse(secondStr, out DateTime secondDt))
            {
                return NullReplacement;
            }

            // The result is negative when the second timestamp is earlier than the first, for
            // example "-15.00".
            double diffMinutes = (secondDt - firstDt).TotalMinutes;
            return diffMinutes.ToString("F2", CultureInfo.InvariantCulture);
        }

        // --- Helper functions for fetching nullable types ---
        
        private static float? GetMetricAsFloat(DEDaemonMetric metric)
        {
            // A failed conversion, such as text that is not a number, is caught and returned as
            // null, so the bucketing code treats it like a missing metric.
            var raw = GetMetricOrNull(metric);
            if (raw == null) return null;
            try
            {
                return Convert.ToSingle(raw); 
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static int? GetMetricAsInt(DEDaemonMetric metric)
        {
            var raw = GetMetricOrNull(metric);
            if (raw == null) return null;
            try
            {
                // Convert.ToInt32 rounds fractional doubles to the nearest even integer, so 2.5
                // becomes 2 and 3.5 becomes 4. A string such as "3.5" throws and is returned as
                // null.
                return Convert.ToInt32(raw);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string GetMetricAsString(DEDaemonMetric metric)
        {
            var raw = GetMetricOrNull(metric);
            if (raw == null) return null;
            string s = Convert.ToString(raw);
            // An empty string is collapsed to null so that callers can use ?? to supply their
            // fallback.
            return string.IsNullOrEmpty(s) ? null : s;
        }
        /// <summary>
        /// The four handled output ids each append their values in template order. Other quittable
        /// outputs are localized with no replacements. Menus containing the special options are
        /// drawn here, and everything else goes to the base class.
        /// </summary>
        protected override async UniTask DisplayCurrentNode()
        {
            List<object> replacements;
    
            if (currentNode.nodeType == MenuNodeType.QuittableOutput)
            {
                // The list is passed to the localizer as an array in insertion order, so the
                // position of each Add call is what ties a value to its slot in the template.
                replacements = new();
                string matchedKey;
                string output;

                // === Tempel Trip ===
                if (currentNode.outputLocalizationId == HalibutPlaythrough2)
                {
                    // Playthrough2 fills 13 slots in order: install short date, install date-time,
                    // fleeting face date, raw duration, path date, path name, fear text, temple
                    // clear, minutes, Maximus install date, the opened or never-opened text, tab
                    // count, and note page count.
                    string halibutInstalled = GetInGameTimestampString(DEDaemonMetric.HalibutDEInstalled, DEDaemonDateFormat.ShortDate);
                    string halibutInstalledDT = GetInGameTimestampString(DEDaemonMetric.HalibutDEInstalled, DEDaemonDateFormat.DateTime);
                    
                    replacements.Add(halibutInstalled);
                    replacements.Add(halibutInstalledDT);

                    string fleetingFaceTimeStamp = GetInGameTimestampString(DEDaemonMetric.FleetingFaceTimestamp, DEDaemonDateFormat.ShortDate);
                    replacements.Add(fleetingFaceTimeStamp);
                    
                    var fleetingFaceDuration = GetMetricAsString(DEDaemonMetric.TimeOnFleetingFace);
                    replacements.Add(fleetingFaceDuration ?? NullReplacement); // Use raw string value
                    
                    string pathTimestamp = GetInGameTimestampString(DEDaemonMetric.TemplePathTakenTimestamp, DEDaemonDateFormat.ShortDate);
                    replacements.Add(pathTimestamp);
                    
                    var pathTaken = GetMetricAsString(DEDaemonMetric.TemplePathTaken);
                    replacements.Add(pathTaken ?? "ANUBIS"); // Default to ANUBIS if null for path lookup
                    
                    // The lookup uses pathTaken itself rather than the defaulted value added
                    // above. A missing path therefore still reaches the discard arm and puts NULL
                    // in the fear slot, and lowercase text such as "anubis" would do the same.
                    matchedKey = pathTaken switch
                    {
                        "ANUBIS" => "CMD_Shell_DEAnalysis_HalibutFear1",
                        "THOTH" => "CMD_Shell_DEAnalysis_HalibutFear2",
                        "RA" => "CMD_Shell_DEAnalysis_HalibutFear3",
                        _ => ""
                    };
                    
                    if (string.IsNullOrEmpty(matchedKey))
                    {
                        replacements.Add(NullReplacement);
                    }
                    else
                    {
                        var feelString = await LocalizationUtils.GetLocalizedTerminalString(matchedKey);
                        replacements.Add(feelString);
                    }
                    
                    var templeClear = GetInGameTimestampString(DEDaemonMetric.TempleClear, DEDaemonDateFormat.DateTime);
                    // templeClear is already a formatted string or NULL, so this ToString returns
                    // the same text.
                    replacements.Add(templeClear.ToString(CultureInfo.InvariantCulture));
                    
                    // Minutes from the Halibut install to the temple clear, or NULL if either
                    // timestamp is unusable.
                    var halibutMinutes = GetDaemonDateDifferenceInMinutes(DEDaemonMetric.HalibutDEInstalled, DEDaemonMetric.TempleClear);
                    replacements.Add(halibutMinutes);
                    
                    string maxInstalled = GetInGameTimestampString(DEDaemonMetric.MaximusDEInstalled, DEDaemonDateFormat.ShortDate);
                    replacements.Add(maxInstalled);

                    // Compares against the placeholder, so a timestamp that exists but fails to
                    // parse is also reported as never opened.
                    if (fleetingFaceTimeStamp == NullReplacement)
                    {
                        var fleetingFaceNeverOpenLoc = await LocalizationUtils.GetLocalizedTerminalString("CMD_Shell_DEAnalysis_HalibutPlaythrough2_FleetingFaceNeverOpened");
                        replacements.Add(fleetingFaceNeverOpenLoc);
                    }
                    else
                    {
                        var fleetingFaceOpenLoc = await LocalizationUtils.GetLocalizedTerminalString("CMD_Shell_DEAnalysis_HalibutPlaythrough2_FleetingFaceOpened");
                        replacements.Add(fleetingFaceOpenLoc);
                    }
                    
                    // Max Tabs Open count
                    object maxTabs = DaemonSystemDataController.GetData(DEDaemonMetric.HalibutMaxNumberOfTabsReachedCount) ?? 0;
                    // Added as the raw stored object without conversion; when the metric is
                    // missing, a boxed 0 is used instead.
                    replacements.Add(maxTabs);
                    
                    // NPG Open count
                    object npgCount = DaemonSystemDataController.GetData(DEDaemonMetric.HalibutCreateNotepage) ?? 0;
                    // The same metric is converted to an int and banded in the abnormalities
                    // branch, whereas here the raw value is shown.
                    replacements.Add(npgCount);
                }
                // === Halibut Abnormalities ===
                else if (currentNode.outputLocalizationId == HalibutAbnormalities)
                {
                    // Parsed as a float here, whereas the playthrough branch shows the same metric
                    // as its raw string.
                    var fleetingFaceDuration = GetMetricAsFloat(DEDaemonMetric.TimeOnFleetingFace);
                    
                    string fleetingTimeLoc = "";
                    if (fleetingFaceDuration.HasValue)
                    {
                        if (fleetingFaceDuration.Value >= FleetingFaceHighRange)
                        {
                            fleetingTimeLoc = FleetingFaceHigh;
                        }
                        else if (fleetingFaceDuration.Value >= FleetingFaceMidRange)
                        {
                            fleetingTimeLoc = FleetingFaceMid;
                        }
                        else if (fleetingFaceDuration.Value >= 0f)
                        {
                            fleetingTimeLoc = FleetingFaceLow;
                        }
                    }
                    
                    // Empty when the duration is missing, unconvertible or negative, and each of
                    // these leaves NULL in the first slot.
                    if (string.IsNullOrEmpty(fleetingTimeLoc))
                    {
                        replacements.Add(NullReplacement);
                    }
                    else
                    {
                        string localizedString = await LocalizationUtils.GetLocalizedTerminalString(fleetingTimeLoc);
                        replacements.Add(localizedString);
                    }
                    
                    // Uses the same exact string matching as the fear lookup, but maps to the path
                    // ids instead.
                    var pathTaken = GetMetricAsString(DEDaemonMetric.TemplePathTaken);
                    matchedKey = pathTaken switch
                    {
                        "ANUBIS" => PathAnubis,
                        "THOTH" => PathThoth,
                        "RA" => PathRa,
                        _ => ""
                    };
                    
                    if (string.IsNullOrEmpty(matchedKey))
                    {
                        replacements.Add(NullReplacement);
                    }
                    else
                    {
                        string localizedString = await LocalizationUtils.GetLocalizedTerminalString(matchedKey);
                        replacements.Add(localizedString);
                    }
                    
                    // A missing or unconvertible count becomes 0 and so selects Low, so only a
                    // negative stored count produces NULL here.
                    var npgCreatedAmt = GetMetricAsInt(DEDaemonMetric.HalibutCreateNotepage) ?? 0;
                    string npgCreatedLocString = "";
                    if (npgCreatedAmt >= NpgCreatedHighRange)
                    {
                        npgCreatedLocString = NpgCreatedHigh;
                    }
                    else if (npgCreatedAmt >= NpgCreatedMidRange)
                    {
                        npgCreatedLocString = NpgCreatedMid;
                    }
                    else if (npgCreatedAmt >= NpgCreatedLowRange)
                    {
                        npgCreatedLocString = NpgCreatedLow;
                    }

                    if (string.IsNullOrEmpty(npgCreatedLocString))
                    {
                        replacements.Add(NullReplacement);
                    }
                    else
                    {
                        var localizedString = await LocalizationUtils.GetLocalizedTerminalString(npgCreatedLocString);
                        replacements.Add(localizedString);
                    }
                }
                // === Maximus Playthrough ===
                else if (currentNode.outputLocalizationId == MaxPlaythrough2)
                {
                    // Maximus playthrough fills eight slots: install date, install date-time,
                    // first store time, store name, sketchy count, screen saver time, clear time,
                    // and minutes from install to clear.
                    string day = GetInGameTimestampString(DEDaemonMetric.MaximusDEInstalled, DEDaemonDateFormat.ShortDate);
                    string timeStamp = GetInGameTimestampString(DEDaemonMetric.MaximusDEInstalled, DEDaemonDateFormat.DateTime);

                    replacements.Add(day);
                    replacements.Add(timeStamp);
                    
                    var firstStoreOpened = GetInGameTimestampString(DEDaemonMetric.FirstMallPuzzleTimestamp, DEDaemonDateFormat.DateTime);
                    replacements.Add(firstStoreOpened);
                    
                    // If no first store is recorded, the default room id is localized instead, so
                    // this slot never receives NULL.
                    var localizedStore = await LocalizationUtils.GetLocalizedNextRoomsString(GetMetricAsString(DEDaemonMetric.FirstMallPuzzleSolved) ?? "SpaceName_Mall_VideoStore", null);
                    replacements.Add(localizedStore);
                    
                    var sketchyCreated = GetMetricAsInt(DEDaemonMetric.MaxCreateSketchy);
                    if (sketchyCreated.HasValue)
                    {
                        // A missing or unconvertible count prints "0", the same text as a real
                        // zero.
                        replacements.Add(sketchyCreated.Value.ToString());
                    }
                    else
                    {
                        replacements.Add("0");
                    }
                    
                    var timeSpentOnScreenSavers = GetMetricAsFloat(DEDaemonMetric.MaxTimeSpentOnScreenSavers);
                    if(timeSpentOnScreenSavers.HasValue) 
                    {
                        // Formatted with the current culture, unlike the invariant minute
                        // difference, so 12.345 shows as "12.35" under a culture that uses a dot
                        // decimal separator.
                        replacements.Add(timeSpentOnScreenSavers.Value.ToString("F2")); // Format to 2 decimal places
                    }
                    else
                    {
                        replacements.Add("0.00");
                    }
                    
                    string maxClear = GetInGameTimestampString(DEDaemonMetric.NextRoomsClear, DEDaemonDateFormat.DateTime);
                    replacements.Add(maxClear);
                    string maxMinutes = GetDaemonDateDifferenceInMinutes(DEDaemonMetric.MaximusDEInstalled, DEDaemonMetric.NextRoomsClear);
                    // Derived from the same two metrics as the install and clear slots above, so
                    // if either shows NULL, this slot does too.
                    replacements.Add(maxMinutes);
                    
                }
                // === Maximus Abnormalities ===
                else if (currentNode.outputLocalizationId == MaxAbnormalities)
                {
                    // A missing store id compares unequal to the literal, so it selects the
                    // difference text rather than the coincidence text.
                    var storeVisitOutput = await LocalizationUtils.GetLocalizedTerminalString(GetMetricAsString(DEDaemonMetric.FirstMallPuzzleSolved) == "SpaceName_Mall_VideoStore" ? FirstStoreCoincidence : FirstStoreDifference);
                    replacements.Add(storeVisitOutput);

                    var createSketchy = GetMetricAsInt(DEDaemonMetric.CreateSketchy);
                    string createSktLocId = "";
                    
                    // A missing count goes straight to Low, matching how a zero count is treated,
                    // while a negative stored count selects no id and adds NULL.
                    if (createSketchy.HasValue)
                    {
                        if (createSketchy.Value >= SktCreatedHighRange)
                        {
                            createSktLocId = SktCreatedHigh;
                        }
                        else if (createSketchy.Value >= SktCreatedMidRange)
                        {
                            createSktLocId = SktCreatedMid;
                        }
                        else if( createSketchy.Value >= SktCreatedLowRange)
                        {
                            createSktLocId = SktCreatedLow;
                        }
                    }
                    else
                    {
                        createSktLocId = SktCreatedLow;
                    }

                    if (string.IsNullOrEmpty(createSktLocId))
                    {
                        replacements.Add(NullReplacement);
                    }
                    else
                    {
                        var localizedString = await LocalizationUtils.GetLocalizedTerminalString(createSktLocId);
                        replacements.Add(localizedString);
                    }
                    
                    
                    // Bands from the top down: 10800 or more is Slow, 7200 up to below 10800 is
                    // Same, and anything lower, including zero or a negative difference, is Fast.
                    // For example, 9000 selects Same. This branch always adds a text and never
                    // NULL.
                    var playThroughTime = SaveDataManager.Instance.GetTimeDifferenceBetweenPuzzles(DEPuzzleId.M_Chronolog_Prologue, DEPuzzleId.M_MaxEnd, false);
                    string endingLoc = "";
                    if (playThroughTime >= 10800f)
                    {
                        endingLoc = BeatTimeSlow;
                    }
                    else if (playThroughTime >= 7200f)
                    {
                        endingLoc = BeatTimeSame;
                    }
                    else
                    {
                        endingLoc = BeatTimeFast;
                    }
                    var endingString = await LocalizationUtils.GetLocalizedTerminalString(endingLoc);
                    replacements.Add(endingString);
                }

                // For a quittable output id that none of the branches above handle, the array is
                // empty and the template is localized as it stands.
                output = await LocalizationUtils.GetLocalizedTerminalString(currentNode.outputLocalizationId, replacements.ToArray());
                Debug.Log($"[DEUserAnalysis] {currentNode.outputLocalizationId} ");
                // Non-exit outputs are printed as quittable and subscribe the base key handler,
                // which lets a key press continue. Exit-type outputs are printed as plain output
                // without that subscription.
                if(!currentNode.isTypeToExit)
                {
                    await TerminalController.PrintQuittableOutput(output);
                    playerControls.Terminal.PressAnyKey.performed +=
                        PressAnyKeyQuittableOutputInput;
                    AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
                    // Each beep is followed by a short pause, which spaces out the printed lines.
                    await UniTask.WaitForSeconds(0.05f);
                }
                else
                {
                    // A null localization result is printed as an empty line rather than passed on
                    // as null.
                    await TerminalController.PrintOutput(output ?? "");
                    AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
                    await UniTask.WaitForSeconds(0.05f);
                }
            }
            else
            {
                // Check for specific Menu Node with two options
                if (currentNode.nodeType == MenuNodeType.Menu)
                {
                    // FirstOrDefault returns null when the option is absent, and the check below
                    // relies on that.
                    var play2DisplayHalibut =
                        currentNode.options.FirstOrDefault(option =>
                            option.inputKeywordLocId == Play2DisplayHalibut);
                    var play2DisplayMax =
                        currentNode.options.FirstOrDefault(option =>
                            option.inputKeywordLocId == Play2DisplayMax);
                    
                    // Intercept if either of the target options is present
                    if (play2DisplayHalibut != null || play2DisplayMax != null)
                    {
                        // One list is reused for each special option and cleared before every
                        // fill, so each keyword receives exactly one date.
                        replacements = new List<object>();

                        // The options header is printed once, before the options themselves.
                        await TerminalController.PrintOutput(menuOptionsOutput);
                        AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
                        await UniTask.WaitForSeconds(0.05f);

                        // Options are printed in the node's own order, with only the two special
                        // keywords receiving a computed date.
                        foreach (var option in currentNode.options)
                        {
                            // Check if this is the first option (playthrough 2 tempel trip)
                            if (option.inputKeywordLocId == Play2DisplayHalibut)
                            {
                                DateTime halibutDate = SaveDataManager.Instance.GetInGameStartedTime();
                                replacements.Clear();
                                // The date is rendered with a fixed day-month-year pattern joined
                                // by hyphens, not with a localized date format.
                                replacements.Add(halibutDate.ToString("dd-MM-yyyy"));
                                
                                await TerminalController.PrintOutput($"  - {option.GetInputKeywordWithReplacement(replacements)}");
                                AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
                                await UniTask.WaitForSeconds(0.05f);
                            }
                            // Check if this is the second option (maximus playthrough)
                            else if (option.inputKeywordLocId == Play2DisplayMax)
                            {
                                DateTime halibutDate = SaveDataManager.Instance.GetInGameStartedTime();
                                // The time between two puzzles is added to the start time as
                                // milliseconds, so a value of 90000 moves the shown date forward
                                // by a minute and a half.
                                float maxDuration = SaveDataManager.Instance.GetTimeDifferenceBetweenPuzzles(DEPuzzleId.H_GuppyIntro, DEPuzzleId.M_DE_Install_Intro, true);
                                DateTime maxDate = halibutDate.AddMilliseconds(maxDuration);
                                replacements.Clear();
                                replacements.Add(maxDate.ToString("dd-MM-yyyy"));
                                
                                await TerminalController.PrintOutput($"  - {option.GetInputKeywordWithReplacement(replacements)}");
                                AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
                                await UniTask.WaitForSeconds(0.05f);
                            }
                            // Print any other options as they are
                            else
                            {
                                // First() throws if the keyword list is empty, and only the first
                                // keyword of each ordinary option is shown.
                                var opts = await option.GetInputKeyword();
                                await TerminalController.PrintOutput($"  - {opts.First()}");
                                AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
                                await UniTask.WaitForSeconds(0.05f);
                            }
                        }

                        // An exact "ROOT" node id shows the exit hint, and every other node shows
                        // the back hint. A null hint prints as an empty line.
                        if (currentNode.nodeId == "ROOT")
                        {
                            await TerminalController.PrintOutput(menuExitOutput ?? "");
                            AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
                        }
                        else
                        {
                            await TerminalController.PrintOutput(menuBackOutput ?? "");
                            AudioController.PlayInterruptableEvent(FMODEvents.Instance.randomTerminalBeep);
                        }
                    }
                    else
                    {
                        // If the menu node doesn't have the specific options we're looking for, use the base implementation
                        await base.DisplayCurrentNode();
                    }
                }
                else
                {
                    // For all other node types, use the base implementation
                    await base.DisplayCurrentNode();
                }
            }
        }
    }
}
