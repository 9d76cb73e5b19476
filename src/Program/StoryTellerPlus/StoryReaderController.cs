/*
 * Shows a storyteller document in a window, with a typewriter animation, font zoom levels, a
 * background scenery sprite and color-lens masked images and subtitles. PopulateWithData is the
 * main path. It loads localized text and applies an optional placeholder replacement. It then
 * sanitizes the markup, saving the file if anything changed, and hands the text to
 * DisplayStorytellerText. DisplayStorytellerText removes author comments, sanitizes again and
 * reveals at once any characters the previous text already showed. Window reload events for the
 * same file path re-read the file and run PopulateWithData again. storytellerFile and sourceCode
 * are shared state that OpenSourceCode later uses to open a companion .npg source window.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Program.Notepage;
using TMPro;
using Utils;
using Febucci.UI;
using Febucci.UI.Core.Parsing;
using Models;
using Program;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Windows;
namespace Program.StoryTellerPlus
{
    public class StoryReaderController : SoftwareController,IDESubscriber<DEWindowEvent>
    {
        [SerializeField] private TMP_Text textField;
        [SerializeField] private Image textBackground;
        [SerializeField] private ScrollRect scrollRect;
        /// <summary>
        /// One font size per TextZoomState; SetFontSize picks among them.
        /// </summary>
        [SerializeField] private int maxZoomOutFontSize, mediumZoomOutFontSize, defaultZoomFontSize, mediumZoomInFontSize, maxZoomInFontSize;
        [SerializeField] private TypewriterByCharacter typewriter;
        [SerializeField] private Image redMaskedImage,blueMaskedImage, yellowMaskedImage;
        [SerializeField] private Image subtitleRedMaskedImage, subtitleBlueMaskedImage, subtitleYellowMaskedImage;
        [OdinSerialize]
        private Dictionary<ColorLensFilter, TMP_Text> subtitleColorLensImage;
        private const string StorytellerLocalizationTable = "stp_contents";
        public bool HasTextShown { get; set; }

        /// <summary>
        /// Text given to the source code window; it is updated whenever localization, a replacement
        /// or sanitizing changes the story text.
        /// </summary>
        private string sourceCode;
        private DEStoryteller storytellerFile;
        private TextZoomState zoomState = TextZoomState.Normal;
        /// <summary>
        /// Last output passed to the typewriter; the next display compares against it to decide
        /// which characters appear without retyping.
        /// </summary>
        private string previousContent;
        private WindowController notePageSourceCodeWindowController;

        /// <summary>
        /// Tags not in RichTextTags count as effect tags; once either limit is exceeded, the
        /// sanitizer strips every tag from the text.
        /// </summary>
        private const int MaxTotalEffectTags = 50;
        private const int MaxConsecutiveEffectTags = 10;
        private const string CommentOpen = "<?--";
        private const string CommentClose = "-->";
    
        /// <summary>
        /// Rebuilt by SetMaskedLabels; GetMaskedLabels hands out this same dictionary instead of a
        /// copy.
        /// </summary>
        private Dictionary<ColorLensFilter, List<TMPro.TMP_Text>>
            currentMaskedLabels = new Dictionary<ColorLensFilter, List<TMP_Text>>();
        private void Awake()
        {
            // Fills the inherited WindowController field, which most methods here use without a
            // null check.
            TryGetComponent(out WindowController);
        }

        private void Start() //Attach to UI
        {
            // Registers for window events; OnDestroy removes the subscription.
            DEWindowObserver.Instance.AddSubscriber(this);
            textBackground.type = Image.Type.Simple;
            SetFontSize();
            HasTextShown = false;
        }
        private void OnEnable()
        {
            // Listeners are paired with the removals in OnDisable, so a disabled reader ignores
            // typewriter events.
            typewriter.onMessage.AddListener(OnTypewriterMessage); //Typewriter message event
            typewriter.onTextShowed.AddListener(OnTextShowed);
        }
        private void OnDisable()
        {
            typewriter.onMessage.RemoveListener(OnTypewriterMessage);
            typewriter.onTextShowed.RemoveListener(OnTextShowed);   
        }

        /// <summary>
        /// Runs when the typewriter finishes; it sets HasTextShown first, then sends the finished
        /// event and a progress evaluation event, in that order.
        /// </summary>
        private void OnTextShowed()
        {
            HasTextShown = true;
            DEOSEvent.Sender.SendStorytellerTypewriterFinished(storytellerFile);
            DEOSEvent.Sender.SendProgressEvaluationEvent();
        }

        private void OnDestroy()
        {
            DEWindowObserver.Instance.DeleteSubscriber(this);
        }

        public async void ReceiveMessage(DEWindowEvent windowEvent)
        {
            // Only reload events for the file this window shows are handled; the replacement
            // string is used only for StorytellerReloadWithReplacement, otherwise an empty string
            // is passed.
            if ((windowEvent.WindowEventType == DEWindowEventType.WindowReload ||
                 windowEvent.WindowEventType == DEWindowEventType.StorytellerReloadWithReplacement) &&
                windowEvent.Filepath == WindowController.Filepath)
            {
                var file = await FileIO.ReadFileFromFilePath(WindowController.Filepath);
                var reload = windowEvent.WindowEventType == DEWindowEventType.StorytellerReloadWithReplacement;
                // The UniTask from PopulateWithData is not awaited here.
                PopulateWithData((DEStoryteller)file.data, reload ? windowEvent.StorytellerReplacementString : "");
            }
        }

        private void OnTypewriterMessage(EventMarker eventMarker)
        {
            // A SlowText event marker in the story text sets speed 1; FastText sets 2.
            if (eventMarker.name == "SlowText")
            {
                typewriter.SetTypewriterSpeed(1f);
            }
        }

        public void SkipTypewriterEffect()
        {
            typewriter.SkipTypewriter();
        }

        public void FastText()
        {
            typewriter.SetTypewriterSpeed(2f);
        }

        public async UniTask PopulateWithData(DEStoryteller stp, string optionalReplacement = "")
        {
            // All subtitle images are hidden first; SetMaskedLabels turns back on only the ones
            // the story uses.
            subtitleRedMaskedImage.gameObject.SetActive(false);
            subtitleBlueMaskedImage.gameObject.SetActive(false);
            subtitleYellowMaskedImage.gameObject.SetActive(false);

            // Always refresh storyteller localization from file attribute.
            storytellerFile = stp;
            // Localization must run before the replacement, so the placeholder is replaced in the
            // localized text.
            await LoadStoryTellerLocalizedText();
            if (!string.IsNullOrWhiteSpace(optionalReplacement))
            {
                stp.text = DesktopExplorerUtils.ReplacePlaceholderInText(stp.text, optionalReplacement);
                // Clearing the key stops a later load from overwriting the replaced text with the
                // localized string, and the changed text is saved to the file.
                stp.textLocKey = null;
                sourceCode = storytellerFile.text;
                await FileIO.UpdateFileData(storytellerFile.file);
            }

            bool wasModified;
            // If the sanitizer stripped tags, the stripped text replaces the story text and is
            // saved, so it is not rebuilt on the next load.
            string safeText = SanitizeStorytellerMarkup(stp.text, out wasModified);
            if (wasModified)
            {
                stp.text = safeText;
                sourceCode = safeText;
                await FileIO.UpdateFileData(storytellerFile.file);
            }

            DisplayStorytellerText(safeText);
            textField.color = Color.white;

            if (stp.setting != null)
                ChangeScenery(stp.setting);

            // Scrolls back to the top for the new text.
            scrollRect.verticalNormalizedPosition = 1f;

            // Each masked image loads its sprite from a Resources path, or is cleared and hidden
            // when the path is null or empty.
            if (!string.IsNullOrEmpty(stp.redMaskedImagePath))
            {
                var sprite = Resources.Load<Sprite>(stp.redMaskedImagePath);
                redMaskedImage.sprite = sprite;
                redMaskedImage.enabled = true;
            }
            else
            {
                redMaskedImage.sprite = null;
                redMaskedImage.enabled = false;
            }

            if (!string.IsNullOrEmpty(stp.blueMaskedImagePath))
            {
                var sprite = Resources.Load<Sprite>(stp.blueMaskedImagePath);
                blueMaskedImage.sprite = sprite;
                blueMaskedImage.enabled = true;
            }
            else
            {
                blueMaskedImage.sprite = null;
                blueMaskedImage.enabled = false;
            }

            if (!string.IsNullOrEmpty(stp.yellowMaskedImagePath))
            {
                var sprite = Resources.Load<Sprite>(stp.yellowMaskedImagePath);
                yellowMaskedImage.sprite = sprite;
                yellowMaskedImage.enabled = true;
            }
            else
            {
                yellowMaskedImage.sprite = null;
                yellowMaskedImage.enabled = false;
            }
            // When the list is empty, currentMaskedLabels keeps the lists from the previous load.
            if (!stp.maskedLabels.IsNullOrEmpty())
                await SetMaskedLabels(stp.maskedLabels);
            

            WindowController.FinalizeFirstTimeSpawning();
        }

        public Dictionary<ColorLensFilter, List<TMP_Text>> GetMaskedLabels()
        {
            return currentMaskedLabels;
        }

        /// <summary>
        /// For each label it fetches the localized text, shows the matching subtitle and records
        /// that subtitle's TMP_Text under its filter. Each filter has a single subtitle label, so
        /// two labels with filter "Y", "a" then "b", leave the yellow subtitle showing "b" and put
        /// the same TMP_Text in the Yellow list twice. A filter other than Y, B or R maps to None,
        /// which is not a key after the reset, so nothing is recorded. An open color lens window
        /// resyncs its materials after every label.
        /// </summary>
        private async UniTask SetMaskedLabels(List<DEColorLensMaskedLabel> stpMaskedLabels)
        {
            currentMaskedLabels.Clear();
            currentMaskedLabels[ColorLensFilter.Blue] = new List<TMP_Text>();
            currentMaskedLabels[ColorLensFilter.Yellow] = new List<TMP_Text>();
            currentMaskedLabels[ColorLensFilter.Red] = new List<TMP_Text>();

            foreach (var label in stpMaskedLabels)
            {
                var text = await LocalizationUtils.GetSoftwareLocalizedString(StorytellerLocalizationTable,
                    label.text);

                switch (label.filter)
                {
                    case "Y":
                        subtitleYellowMaskedImage.gameObject.SetActive(true);
                        subtitleColorLensImage[ColorLensFilter.Yellow].text = text;
                        break;
                    case "B":
                        subtitleBlueMaskedImage.gameObject.SetActive(true);
                        subtitleColorLensImage[ColorLensFilter.Blue].text = text;
                        break;
                    case "R":
                        subtitleRedMaskedImage.gameObject.SetActive(true);
                        subtitleColorLensImage[ColorLensFilter.Red].text = text;
                        break;
                }
                var colorLensFilter = label.filter switch
                {
                    "Y" => ColorLensFilter.Yellow,
                    "B" => ColorLensFilter.Blue,
                    "R" => ColorLensFilter.Red,
                    _ => ColorLensFilter.None
                };
                if (currentMaskedLabels.TryGetValue(colorLensFilter, out var filterLabels))
                    filterLabels.Add(subtitleColorLensImage[colorLensFilter]);
                var colorLens = DEWindowManager.Instance.GetWindow(DESoftwareType.ColorLens);
                if (colorLens != null)
                {
                    colorLens.GetComponent<ColorLensController>().SyncImageMaterials();    
                }
            }
        }

        /// <summary>
        /// With a key present, a found localization replaces the story text and sourceCode and
        /// clears the key; a missing one only logs a warning and leaves both unchanged. With no
        /// key, sourceCode takes the stored text.
        /// </summary>
        private async UniTask LoadStoryTellerLocalizedText()
        {
            if (!string.IsNullOrWhiteSpace(storytellerFile.textLocKey))
            {
                var localizedText = await LocalizationUtils.GetSoftwareLocalizedString(StorytellerLocalizationTable, storytellerFile.textLocKey);
                if (!string.IsNullOrWhiteSpace(localizedText))
                {
                    storytellerFile.textLocKey = null; // Persist generated text.
                    storytellerFile.text = localizedText;
                    sourceCode = localizedText;
                }
                else
                {
                    Debug.LogWarning($"LocKey: {storytellerFile.textLocKey} not found in Table: {StorytellerLocalizationTable}");
                }
            }
            else
            {
                sourceCode = storytellerFile.text;
            }
        }
        /// <summary>
        /// The pattern takes the comment together with an optional wrapping color tag and the
        /// whitespace around it, and replaces all of it with two newlines. The lazy match ends each
        /// comment at its first closing marker, and Singleline lets a comment span lines. For
        /// example, "A &lt;?--note--&gt; B" becomes "A\n\nB". The final Trim removes the blank
        /// lines left by a comment at the start or end.
        /// </summary>
        private static string RemoveComments(string input)
        {
            if (string.IsNullOrEmpty(input)) return input;

            // Matches comments with optional surrounding spaces/newlines and optional <color> tags
            string pattern = @"\s*(?:<color=[^>]+>)?<\?--.*?-->(?:</color>)?\s*";

            // Replace matched comments with a newline for empty lines
            string result = Regex.Replace(input, pattern, "\n\n", RegexOptions.Singleline);

            // Trim extra whitespace at the start and end
            return result.Trim();
        }
        /// <summary>
        /// Zooming in always re-enables Zoom Out, and disables Zoom In once MaxZoomIn is reached.
        /// </summary>
        public void EditZoomInAction()
        {
            WindowController.SetSubmenuActionState("STP_ZoomOut", true);
            DesktopExplorerUtils.SetZoomState(true, zoomState, out zoomState);
            if (zoomState == TextZoomState.MaxZoomIn)
            {
                WindowController.SetSubmenuActionState("STP_ZoomIn", false);
            }
            SetFontSize();
        }

        /// <summary>
        /// Zooming out always re-enables Zoom In, and disables Zoom Out once the state is back at
        /// Normal.
        /// </summary>
        public void EditZoomOutAction()
        {
            WindowController.SetSubmenuActionState("STP_ZoomIn", true);
            DesktopExplorerUtils.SetZoomState(false, zoomState, out zoomState);
            if (zoomState == TextZoomState.Normal)
            {
                WindowController.SetSubmenuActionState("STP_ZoomOut", false);
            }
            SetFontSize();
        }
    
        private void SetFontSize() {
            // A state not listed keeps the current font size.
            textField.fontSize = zoomState switch
            {
                TextZoomState.Normal => defaultZoomFontSize,
                TextZoomState.MediumZoomIn => mediumZoomInFontSize,
                TextZoomState.MediumZoomOut => mediumZoomOutFontSize,
                TextZoomState.MaxZoomOut => maxZoomOutFontSize,
                TextZoomState.MaxZoomIn => maxZoomInFontSize,
                _ => textField.fontSize
            };
        }

        /// <summary>
        /// Closes this window before spawning a fresh storyteller window with an empty file path.
        /// </summary>
        public async void FileNewMenuAction()
        {
            WindowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            var recipe =
                new WindowRecipe(DESoftwareType.Storyteller, "", WindowSpawningType.OSDriven);
            await WindowSpawnerController.SpawnWindow(recipe);
        }

        /// <summary>
        /// Opens a centered file dialog limited to .stp files, passing this window so the chosen
        /// file can be opened through it.
        /// </summary>
        public async void FileOpenMenuAction()
        {
            var fileBrowserRecipe =
                new WindowRecipe(DESoftwareType.FileDialog, "", WindowSpawningType.Centered, default, default);
            var fileBrowser =
                await WindowSpawnerController.SpawnWindow(fileBrowserRecipe);
            fileBrowser.SetupAndFocusWindow("Open File", DESoftwareType.FileDialog);
            fileBrowser.GetComponent<FileDialogController>().ConfigureOpenFileDialog(DEFileType.stp, WindowController);
        }

        /// <summary>
        /// Only one source window is kept per reader; if it is already open, it is focused instead
        /// of spawning another. Closing the reader also closes the source window through the
        /// callback registered below.
        /// </summary>
        public async void OpenSourceCode()
        {
            if (notePageSourceCodeWindowController != null)
            {
                notePageSourceCodeWindowController.FocusWindow();
                return;
            }
            var recipe = new WindowRecipe(DESoftwareType.StorytellerSourceCode, GetSourceCodeFilepath(), WindowSpawningType.OSDriven,
                default, default, TaskbarTabType.User, false, DESoftwareType.Storyteller);
            var window = await WindowSpawnerController.SpawnWindow(recipe);
            notePageSourceCodeWindowController = window;
            if (notePageSourceCodeWindowController == null)
            {
                Debug.LogWarning("Failed to spawn source code window, might be that we got out of windows");
                return;
            }
            WindowController.AddCloseWindowCallback(() =>
            {
                if (notePageSourceCodeWindowController != null)
                {
                    notePageSourceCodeWindowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
                }
            });
            var noteController = notePageSourceCodeWindowController.GetComponent<NoteReaderController>();
            noteController.ConfigureStorytellerSource(storytellerFile,gameObject);
            // The source window gets sourceCode, which still holds author comments that the
            // displayed text has removed.
            noteController.PopulateWithText(sourceCode);
            var softwareName = await LocalizationUtils.GetLocalizedOSString("OS_StoryTeller_SourceCode");
            notePageSourceCodeWindowController.SetupAndFocusWindow(WindowController.windowTitle.text + " (" + softwareName + ")",
                DESoftwareType.NotePage,GetSourceCodeFilepath());
        }

        private string GetSourceCodeFilepath()
        {
            // Keeps the storyteller file's path and changes only the extension, so
            // "docs/story.stp" gives "docs/story.npg".
            return System.IO.Path.ChangeExtension(storytellerFile.file.GetFilepath(), ".npg");
        }

        public void ChangeScenery(string sceneryPath) //Image of the background in the story
        {
            // Resources.Load returns null for a path it cannot find, which leaves the background
            // without a sprite.
            textBackground.sprite = Resources.Load<Sprite>(sceneryPath);
        }
    
        public Image GetColorLensImage(ColorLensFilter colorLensFilterImage)
        {
            // Returns null for None or any other value outside the three colors.
            return colorLensFilterImage switch
            {
                ColorLensFilter.None => null,
                ColorLensFilter.Red => redMaskedImage,
                ColorLensFilter.Blue => blueMaskedImage,
                ColorLensFilter.Yellow => yellowMaskedImage,
                _ => null
            };
        }
        public Image GetSubtitleColorLensImage(ColorLensFilter colorLensFilterImage)
        {
            return colorLensFilterImage switch
            {
                ColorLensFilter.None => null,
                ColorLensFilter.Red => subtitleRedMaskedImage,
                ColorLensFilter.Blue => subtitleBlueMaskedImage,
                ColorLensFilter.Yellow => subtitleYellowMaskedImage,
                _ => null
            };
        }

        /// <summary>
        /// Builds an unsaved storyteller holding the localized default text, displays it, and sets
        /// the window title only after population finishes.
        /// </summary>
        public override async void ConfigureDefaultState()
        {
            var defaultStoryText = await LocalizationUtils.GetSoftwareLocalizedString(DESoftwareType.Storyteller, "Default_StoryTeller_New"); 
            storytellerFile = new DEStoryteller
            {
                text = defaultStoryText
            };
            sourceCode = defaultStoryText;
            await PopulateWithData(storytellerFile);
        
            var softwareTitle = await LocalizationUtils.GetLocalizedSoftwareString("StoryTeller_Title");
            // Populate the page w/ the story text + set the page title
            WindowController.SetupAndFocusWindow(softwareTitle,
                DESoftwareType.Storyteller, "soft_Storyteller");
        }

        /// <summary>
        /// Returns, as tag-free positions in newString, where the characters of oldString (with its
        /// tags stripped) appear in order; each character is matched greedily at its first
        /// occurrence. For example, old "ab" and new "&lt;b&gt;axb&lt;/b&gt;" give visible
        /// characters a, x, b, and the result is [0, 2]. An empty list means nothing is revealed
        /// early, which is what happens on the first display, when previousContent is null.
        /// </summary>
        private static List<int> GetVisibleMatchingIndexes(string oldString, string newString)
        {
            if (string.IsNullOrEmpty(oldString) || string.IsNullOrEmpty(newString))
                return new List<int>();

            string visibleOldText = StripTags(oldString);
            List<int> visibleIndexes = new List<int>();
            int oldIndex = 0;
            int visibleIndex = 0;
            bool inTag = false;

            for (int newIndex = 0; newIndex < newString.Length && oldIndex < visibleOldText.Length; newIndex++)
            {
                char newChar = newString[newIndex];

                // Handle tag detection
                if (newChar == '<')
                {
                    inTag = true;
                    continue;
                }
                if (newChar == '>' && inTag)
                {
                    inTag = false;
                    continue;
                }
                if (inTag)
                    continue;

                // Compare characters outside of tags
                if (newChar == visibleOldText[oldIndex])
                {
                    visibleIndexes.Add(visibleIndex);
                    oldIndex++;
                }

                visibleIndex++;
            }

            // If oldString is not fully matched, the partial result is dropped and nothing is
            // revealed early.
            if (oldIndex < visibleOldText.Length)
                return new List<int>();

            return visibleIndexes;
        }

        /// <summary>
        /// Drops everything from a '&lt;' to the next '&gt;'; a '&gt;' outside a tag is kept, and
        /// an unclosed '&lt;' drops the rest of the string. "a&lt;b&gt;c" gives "ac", and "a&lt;b"
        /// gives "a".
        /// </summary>
        private static string StripTags(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            StringBuilder result = new StringBuilder();
            bool inTag = false;

            foreach (char c in input)
            {
                if (c == '<')
                {
                    inTag = true;
                    continue;
                }

                if (c == '>' && inTag)
                {
                    inTag = false;
                    continue;
                }

                if (!inTag)
                    result.Append(c);
            }

            return result.ToString();
        }
        /// <summary>
        /// The same in-order greedy matching as GetVisibleMatchingIndexes, but on the raw strings,
        /// so the indexes count tag characters too. Old "ac" and new "abc" give [0, 2]. Like the
        /// visible version, it returns an empty list unless oldString is fully matched.
        /// </summary>
        private List<int> GetMatchingIndexes(string oldString, string newString)
        {
            if (string.IsNullOrEmpty(oldString) || newString == null)
                return new List<int>();

            List<int> matchingIndexes = new List<int>();
            int oldIndex = 0;

            for (int newIndex = 0; newIndex < newString.Length && oldIndex < oldString.Length; newIndex++)
            {
                if (newString[newIndex] == oldString[oldIndex])
                {
                    matchingIndexes.Add(newIndex); // Add index in newString where match occurs
                    oldIndex++; // Move to the next character in oldString
                }
            }

            return oldIndex >= oldString.Length ? matchingIndexes : new List<int>(); // Ensure full match
        }

        private void DisplayStorytellerText(string text)
        {
            // A minimized window is restored before the new text is shown.
            if (WindowController.IsMinimized())
            {
                WindowController.OnMinimizedTabPress();
            }
            string output = RemoveComments(text);

            bool wasModified;
            output = SanitizeStorytellerMarkup(output, out wasModified);
            
            // Indexes are computed against the previous output before previousContent is
            // overwritten.
            List<int> matchingIndexes = GetVisibleMatchingIndexes(previousContent, output);
            typewriter.ShowText(output);
            if (matchingIndexes.Count > 0)
            {
                foreach (var index in matchingIndexes)
                {
                    // Marks each character shared with the previous text as already visible, so
                    // unchanged text does not type out again.
                    typewriter.TextAnimator.SetVisibilityChar(index, true, true);
                }
            }
            
            previousContent = output;
        }

        /// <summary>
        /// Scans the text once. A whole author comment is skipped and resets the consecutive count.
        /// A tag whose name is not a rich-text tag raises both counts. Whitespace keeps the
        /// consecutive count, while any other visible character resets it, and rich-text tags
        /// change neither count. For example, eleven effect tags separated only by spaces push the
        /// consecutive count to 11, and the whole input comes back with all tags stripped. An
        /// unclosed comment or tag ends the scan and returns the input unchanged.
        /// </summary>
        private string SanitizeStorytellerMarkup(string input, out bool wasModified)
        {
            wasModified = false;
            if (string.IsNullOrEmpty(input))
                return input;

            // Author comments are intentionally considered harmless.
            int totalEffectTags = 0;
            int consecutiveEffectTags = 0;
            int index = 0;

            while (index < input.Length)
            {
                if (MatchesAt(input, index, CommentOpen))
                {
                    int close = input.IndexOf(CommentClose, index, StringComparison.Ordinal);
                    if (close < 0)
                        break;
                    index = close + CommentClose.Length;
                    consecutiveEffectTags = 0;
                    continue;
                }

                if (input[index] == '<')
                {
                    int close = input.IndexOf('>', index);
                    if (close < 0)
                        break;

                    if (!IsRichTextTag(input, index, close))
                    {
                        totalEffectTags++;
                        consecutiveEffectTags++;

                        if (totalEffectTags > MaxTotalEffectTags ||
                            consecutiveEffectTags > MaxConsecutiveEffectTags)
                        {
                            wasModified = true;
                            return StripTags(input);
                        }
                    }

                    index = close + 1;
                    continue;
                }

                if (!char.IsWhiteSpace(input[index]))
                    consecutiveEffectTags = 0;

                index++;
            }

            return input;
        }

        private static bool IsRichTextTag(string input, int openIndex, int closeIndex)
        {
            // The tag name starts after '<' and an optional '/', and ends at '=', a space, a tab
            // or the closing '>'.
            int tagStart = openIndex + 1;
            if (tagStart < input.Length && input[tagStart] == '/')
                tagStart++;
            int tagEnd = tagStart;

            while (tagEnd < closeIndex)
            {
                char c = input[tagEnd];
                if (c == '=' || c == ' ' || c == '\t')
                    break;
                tagEnd++;
            }

            // An empty name, as in "<>" or "</>", counts as an effect tag.
            if (tagEnd <= tagStart)
                return false;

            // Case-insensitive lookup, so "</B>" gives "B" and matches, "<color=#fff>" gives
            // "color", while "<wave a=1>" gives "wave", which does not match.
            return RichTextTags.Contains(input.Substring(tagStart, tagEnd - tagStart));
        }

        private static bool MatchesAt(string source, int index, string token)
        {
            // Ordinal comparison that is false when the token would run past the end of source.
            if (index + token.Length > source.Length)
                return false;

            for (int i = 0; i < token.Length; i++)
            {
                if (source[index + i] != token[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// TextMesh Pro rich-text tag names; any other tag name counts toward the effect tag
        /// limits.
        /// </summary>
        private static readonly HashSet<string> RichTextTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "align", "allcaps", "alpha", "b", "br", "color", "cspace", "font", "font-weight", "gradient",
            "i", "indent", "line-height", "line-indent", "link", "lowercase", "margin", "mark", "material",
            "mspace", "nobr", "noparse", "page", "pos", "rotate", "s", "size", "smallcaps", "space", "sprite",
            "style", "sub", "sup", "u", "uppercase", "voffset", "width"
        };
    
        /// <summary>
        /// Only EditModeUpdateStpText reads this text, passing it straight to
        /// DisplayStorytellerText.
        /// </summary>
        [TextArea]
        [SerializeField] private string testText;
        private void EditModeUpdateStpText()
        {
            DisplayStorytellerText(testText);
        }
    }
}
