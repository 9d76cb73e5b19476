/*
 * Shows a journal window with one tab per unlocked user, lists that user's entries read from disk,
 * and pages the selected entry's text with a page-turn animation. Messages from the chronolog and
 * cutscene observers do several jobs: they unlock, highlight and rename tabs, and they spawn
 * journal write buttons. Selecting a tab clears the page and rebuilds the list through
 * PopulateWithEntries, which reads, filters, date-stamps, sorts, localizes and instantiates the
 * entries. Two completion sources let async callers wait: initializationSource completes after the
 * first tab selection, and finishPopulatingEntriesSource completes once a tab's list is built.
 * Page turns are serialized by isTurningPage and a cancellable animation wait, and they block tab
 * input while running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Audio;
using Cutscene;
using Event;
using Event.Chronolog;
using Files;
using Models;
using OS.Daemon;
using Steam;
using Cysharp.Threading.Tasks;
using FMOD.Studio;
using JetBrains.Annotations;
using Program.Settings;
using Program.TabSoftware;
using Program.Tower.Navigation;
using Progress;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Progress.Puzzles;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Windows;
using Debug = UnityEngine.Debug;

namespace Program.Chronolog
{
    /// <summary>
    /// Handed to the tab group through SetTabContainer, and subscribed in Awake to both chronolog
    /// and cutscene events, which arrive through the two ReceiveMessage overloads.
    /// </summary>
    public class ChronologController : MusicSoftwareController, ITabContainer, IDESubscriber<DEChronologEvent>, IDESubscriber<DECutsceneEvent>
    {
        /// <summary>
        /// Animator trigger hashes computed once; NextPage fires TurnPageForward and PreviousPage
        /// fires TurnPageBack.
        /// </summary>
        private static readonly int TurnPageBack = Animator.StringToHash("TurnPageBack");
        private static readonly int TurnPageForward = Animator.StringToHash("TurnPageForward");

        /// <summary>
        /// Tells ChangeEntryUIWithFade whether a fade-out moves currentPage by +1 or -1.
        /// </summary>
        private enum PageChangeDirection
        {
            Forward,
            Backward
        }

        /// <summary>
        /// Table passed to the localization lookup in LocalizeChronologEntry for entries that carry
        /// a contentLocKey.
        /// </summary>
        private const string ChronologLocalizationTable = "chronolog_contents";
        
        /// <summary>
        /// Shapes accepted for obtainedDate when sorting, parsed with the invariant culture. The
        /// first matches the timestamp this class writes, and the other two accept date-only values
        /// with dashes or slashes. A string matching none of them sorts as 0 ticks.
        /// </summary>
        private static readonly string[] ObtainedDateFormats =
        {
            "MM-dd-yyyy HH:mm:ss",
            "MM-dd-yyyy",
            "MM/dd/yyyy"
        };
        
        /// <summary>
        /// Shape of the creation date. ParseCreationDateTicks accepts only this exact form, and
        /// DidClickOnJournalWriteButton writes dates in it.
        /// </summary>
        private const string CreationDateFormat = "MM-dd-yyyy";
        /// <summary>
        /// Shape used whenever an obtainedDate is stamped. It is also the first entry of
        /// ObtainedDateFormats, so stamped values always parse back for sorting.
        /// </summary>
        private const string ObtainedDateTimestampFormat = "MM-dd-yyyy HH:mm:ss";

        #region Settings

        /// <summary>
        /// Parent transform for instantiated entry rows; entries are destroyed from here on every
        /// repopulation.
        /// </summary>
        [SerializeField] private GameObject entryList;
        [SerializeField] private ScrollRect entryScrollRect;
        [SerializeField] private GameObject entryPrefab;
        [SerializeField] private GameObject journalWriteButtonPrefab;

        /// <summary>
        /// Holds the paginated entry text; journalSectionText's TMP page count drives the page
        /// buttons and counter.
        /// </summary>
        [SerializeField] private GameObject journalSection;
        [SerializeField] private TMP_Text journalSectionText;

        /// <summary>
        /// Parent for write buttons spawned by SpawnWritingJournalButton events; ClearJournalPage
        /// destroys them.
        /// </summary>
        [SerializeField] private GameObject journalWriteButtonSection;

        /// <summary>
        /// Shown only when the text has more than one page; their interactability is also switched
        /// off for the length of a turn.
        /// </summary>
        [SerializeField] private Button nextPageButton;
        [SerializeField] private Button previousPageButton;
        /// <summary>
        /// Displays "current/total", written by UpdateCurrentPageCounter.
        /// </summary>
        [SerializeField] private TMP_Text pageCountText;

        #region Tabs

        [SerializeField] private TabGroupController tabGroupController;
        /// <summary>
        /// Alpha the whole tab group gets while a page turn blocks tab input; 1 is restored when
        /// the turn ends.
        /// </summary>
        [SerializeField] [Range(0f, 1f)] private float blockedTabsAlpha = 0.5f;

        [SerializeField] private JournalTabController guppyJournalTab;
        [SerializeField] private JournalTabController halibutJournalTab;
        [SerializeField] private JournalTabController maxJournalTab;
        [SerializeField] private JournalTabController adminJournalTab;

        #endregion

        #region TurningPages

        /// <summary>
        /// Plays the page-flip animation; a PageAnimationStateBehaviour raises the completion
        /// events that WaitForAnimationComplete listens for.
        /// </summary>
        [SerializeField] private Animator pageAnimator;
        [SerializeField] private float forwardTextDisappearDuration = 0.4f;
        [SerializeField] private float forwardTextAppearDuration = 0.5f;
        /// <summary>
        /// Defaults to 0, which makes the backward fade-out set alpha instantly through the
        /// zero-duration branch of FadeJournalEntryUIAsync.
        /// </summary>
        [SerializeField] private float backwardTextDisappearDuration;
        [SerializeField] private float backwardTextAppearDuration = 0.5f;
        /// <summary>
        /// Fade steps per second of duration. With 0.5 s and 6 it gives 3 steps of about 0.167 s
        /// each, and never fewer than 2 steps.
        /// </summary>
        [SerializeField] private int pageTurningFadeSampleRate = 6;

        /// <summary>
        /// Page total from TMP pagination; currentPage is 1-based and stays between 1 and this
        /// total.
        /// </summary>
        private int currentEntryTotalPages;
        private int currentPage;
        /// <summary>
        /// Guards against overlapping turns and makes DidSelectTab refuse tab changes while a turn
        /// runs.
        /// </summary>
        private bool isTurningPage;
        
        /// <summary>
        /// Cached lazily by SetTabInputBlocked and added to the tab group if it is missing.
        /// </summary>
        private CanvasGroup tabGroupCanvasGroup;

        /// <summary>
        /// Replaced at each page turn. Cancelling the previous one makes its
        /// WaitForAnimationComplete throw OperationCanceledException, which the turn methods
        /// swallow.
        /// </summary>
        private CancellationTokenSource animationCancellationTokenSource;

        /// <summary>
        /// Each PopulateWithEntries call cancels the previous run, so an older population stops at
        /// its next check instead of adding rows to the new list.
        /// </summary>
        private CancellationTokenSource populateCancellationTokenSource;

        #endregion

        #endregion

        /// <summary>
        /// Rows currently under entryList. They are destroyed and cleared at the start of each
        /// population, and searched by filepath for highlighting and for page-turn dehighlighting.
        /// </summary>
        private readonly List<EntryController> createdEntries = new();

        /// <summary>
        /// Entry whose content is on the page. DidSelectTab sets it to null, and page turns read
        /// its filepath.
        /// </summary>
        private DEChronologEntry currentlySelectedEntry;

        private JournalTabController currentlySelectedTab;
        private ChronologSortingMode currentSortingMode;
        /// <summary>
        /// Registry from the last read. PersistSortingMode writes its sortingMode back and
        /// DisplayDataCorruptionError inspects its contents.
        /// </summary>
        private DEChronologEntries currentUserEntryRegistry;
        private List<JournalWriteButtonController> instantiatedWriteButtons;

        /// <summary>
        /// Visible tabs in the order they were enabled; CheckForUnlockedJournalTabs rebuilds it and
        /// AddTabForUser appends to it.
        /// </summary>
        private List<JournalTabController> orderedTabs;
        
        /// <summary>
        /// Filepath waiting to be highlighted once a list containing it exists.
        /// ApplyPendingHighlightForUser consumes it, and that method runs at the end of every
        /// population.
        /// </summary>
        private string pendingHighlightEntryFilepath;

        /// <summary>
        /// Starts pending, so callers arriving before the first population wait for it.
        /// DidSelectTab replaces it before each tab's population, and the population completes it
        /// at its end.
        /// </summary>
        private UniTaskCompletionSource finishPopulatingEntriesSource = new();

        private UniTask HasFinishPopulatingEntries => finishPopulatingEntriesSource.Task;

        private UniTaskCompletionSource initializationSource;

        /// <summary>
        /// Before Awake creates the source this reports completed; afterwards it stays pending
        /// until ConfigureTabContainer finishes.
        /// </summary>
        private UniTask HasInitialized => initializationSource?.Task ?? UniTask.CompletedTask;

        #region ColorCoding
        [Header("Chronolog Color Coding")]
        [SerializeField] private Image journalBaseImage;

        /// <summary>
        /// Tint for journalBaseImage, applied after each population; a user missing from this map
        /// leaves the current tint in place.
        /// </summary>
        private Dictionary<ChronologUser, Color> chronologStylePerUser = new()
        {
            { ChronologUser.Halibut, "#F2ECFF".HexToColor() },
            { ChronologUser.Maximus, "#FFECFD".HexToColor() },
            { ChronologUser.Admin, "#FFECEC".HexToColor() },
            { ChronologUser.Guppy, "#FFFBEC".HexToColor() },
        };
        #endregion

        /// <summary>
        /// Tab whose selection is still awaiting its population, used to drop repeat selections of
        /// that same tab.
        /// </summary>
        private JournalTabController tabBeingSelected;

        /// <summary>
        /// Makes ConfigureTabContainer run once, although both ConfigureDefaultState and
        /// AddEntryWithLoggedInUser call it.
        /// </summary>
        private bool isConfigured;

        private void Awake()
        {
            // WindowController comes from the same GameObject; TryGetComponent leaves it null if
            // there is none.
            TryGetComponent(out WindowController);

            // Subscribe to observers
            DEChronologObserver.Instance.AddSubscriber(this);
            // Subscribing here rather than in Start lets events sent right after the window spawns
            // reach this controller.
            DECutsceneObserver.Instance.AddSubscriber(this);

            instantiatedWriteButtons = new List<JournalWriteButtonController>();
            // Created here so HasInitialized becomes pending until ConfigureTabContainer completes
            // it.
            initializationSource = new UniTaskCompletionSource();
        }

        private void Start()
        {
            // Counts each opening of the window as a daemon metric.
            DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric.TimesChronologWasOpen);
            // Configures buttons for next/back pagination
            nextPageButton.onClick.AddListener(NextPage);
            previousPageButton.onClick.AddListener(PreviousPage);
        }

        /// <summary>
        /// Public entry point for the one-time tab configuration; calls after the first return at
        /// once.
        /// </summary>
        public async UniTask InitializeChronolog()
        {
            await ConfigureTabContainer();
        }

        private void OnDestroy()
        {
            // Unsubscribes from both observers and cancels any running page-turn wait and
            // population, so their continuations stop after the object is gone.
            DEChronologObserver.Instance.DeleteSubscriber(this);
            DECutsceneObserver.Instance.DeleteSubscriber(this);
            animationCancellationTokenSource?.Cancel();
            populateCancellationTokenSource?.Cancel();
            PageAnimationStateBehaviour.OnAnimationComplete -= null;
        }

        private void SetTabInputBlocked(bool blocked)
        {
            // The CanvasGroup is found or added only once. Interaction and raycasts are toggled
            // together, and the group is dimmed to blockedTabsAlpha while blocked.
            if (!tabGroupCanvasGroup)
            {
                tabGroupCanvasGroup = tabGroupController.GetComponent<CanvasGroup>() ??
                                      tabGroupController.gameObject.AddComponent<CanvasGroup>();
            }

            tabGroupCanvasGroup.interactable = !blocked;
            tabGroupCanvasGroup.blocksRaycasts = !blocked;
            tabGroupCanvasGroup.alpha = blocked ? blockedTabsAlpha : 1f;
        }

        #region EventResponders

        /// <summary>
        /// Runs as async void, so senders do not wait for it, and it dispatches on the event type.
        /// </summary>
        public async void ReceiveMessage(DEChronologEvent deEvent)
        {
            switch (deEvent.Type)
            {
                case DEChronologEventType.UnlockJournalTab:
                    UnlockJournalTabForUser(deEvent.ChronoUser);
                    break;

                // The button is tracked so ClearJournalPage can destroy it. Its click runs
                // DidClickOnJournalWriteButton with the filepath and journal index captured from
                // this event.
                case DEChronologEventType.SpawnWritingJournalButton:
                    var journalWriteButton = Instantiate(journalWriteButtonPrefab,
                        journalWriteButtonSection.transform).GetComponent<JournalWriteButtonController>();
                    instantiatedWriteButtons.Add(journalWriteButton);
                    await journalWriteButton.SetupButton(
                        async () => await DidClickOnJournalWriteButton(deEvent.SelectedEntryFilepath,
                            deEvent.WrittenJournalIndex),
                        deEvent.WritingJournalButtonTitle);
                    break;

                case DEChronologEventType.HighlightJournalTab:

                    // Highlights the tab button itself, not an entry row.
                    var journalTab = GetJournalTab(deEvent.ChronoUser);
                    journalTab.StartHighlighting();
                    break;

                case DEChronologEventType.HighlightAnyUnlockedEntry:
                    // Waits for initialization and for the current population so createdEntries
                    // reflects a finished list before it is filtered.
                    await HasInitialized;
                    await HasFinishPopulatingEntries;

                    // Keeps the candidates present in the current list, in display order, and the
                    // first one becomes the pending highlight; if none match, any earlier pending
                    // path is left as it was.
                    List<EntryController> validEntriesToHighlight = createdEntries.Where(x =>
                        deEvent.PossibleEntryFilepathsToHighlight.Contains(x.Filepath)).ToList();
                    
                    
                    if (validEntriesToHighlight.Any())
                    {
                        pendingHighlightEntryFilepath = validEntriesToHighlight.First().Filepath;
                    }
                    
                    var highlightTargetTab = GetJournalTab(deEvent.ChronoUser);
                    
                    // Switching tabs starts a population whose final steps apply the pending
                    // highlight, so nothing more is done here for that case.
                    if (highlightTargetTab != currentlySelectedTab)
                    {
                        await tabGroupController.OnTabSelected(highlightTargetTab.TabButton);
                
                        // await Finish populating entries after tab changes
                        break;
                    }
            
                    // Same tab: wait for any population still running, then apply the highlight
                    // directly.
                    await HasFinishPopulatingEntries;
                    ApplyPendingHighlightForUser();
                    break;
                
                case DEChronologEventType.HighlightUnlockedEntry:
                    await HasInitialized;
                    // Stored without checking that the entry exists. ApplyPendingHighlightForUser
                    // logs a warning and returns null if it is not in the list.
                    pendingHighlightEntryFilepath = deEvent.SelectedEntryFilepath;

                    var highlightEntryTargetTab = GetJournalTab(deEvent.ChronoUser);
                    if (highlightEntryTargetTab != currentlySelectedTab)
                    {
                        await tabGroupController.OnTabSelected(highlightEntryTargetTab.TabButton);
                
                        // await Finish populating entries after tab changes
                        break;
                    }
            
                    // Same-tab path also scrolls to the highlighted row; ScrollToEntry ignores a
                    // null controller.
                    await HasFinishPopulatingEntries;
                    EntryController entryController = ApplyPendingHighlightForUser();
                    ScrollToEntry(entryController);
                    break;

                case DEChronologEventType.CustomizeJournalTabText:
                    // Renames the user's tab in place without changing its visibility.
                    var customizeJournalTab = GetJournalTab(deEvent.ChronoUser);
                    customizeJournalTab.CustomizeTitle(deEvent.CustomJournalTabTitle);
                    break;
            }
        }

        /// <summary>
        /// Responds to selecting a journal tab
        /// </summary>
        /// <param name="selectedTab"></param>
        public async UniTask DidSelectTab(TabButtonController selectedTab)
        {
            // Tab changes are refused during a turn because the turn reads currentlySelectedEntry
            // after its awaits, and a tab change sets it to null.
            if (isTurningPage)
            {
                return;
            }
            
            var userJournalTab = selectedTab.GetComponent<JournalTabController>();

            if (!userJournalTab)
            {
                Debug.LogError("ChronologController: selected tab has no JournalTabController: " + selectedTab.name);
                return;
            }
            
            // A repeat click on a tab still being selected would start a second population for the
            // same user, so it is dropped.
            if (userJournalTab == tabBeingSelected)
            {
                return;
            }

            // Reselecting the current tab does nothing only when its list has rows. An empty list
            // is rebuilt, which covers a first selection and a population that produced nothing.
            if (userJournalTab == currentlySelectedTab && createdEntries.Count > 0)
            {
                return;
            }

            // Marks the selection in progress; finally clears the mark only if no other selection
            // replaced it meanwhile.
            tabBeingSelected = userJournalTab;

            try
            {
                // Order: notify, remove write buttons, drop the selection, scroll to top and show
                // default text, then switch currentlySelectedTab before populating.
                // PersistSortingMode and RepopulateCurrentTab then target the new user.
                DEChronologEvent.Sender.SendDidSelectJournalTabEvent(userJournalTab.userForTab);
                ClearJournalPage();
                currentlySelectedEntry = null;
                ResetScroll();
                string localizedText = await LocalizationUtils.GetLocalizedChronologString("Chronolog_DefaultText");
                SetJournalSectionText(localizedText);
                currentlySelectedTab = userJournalTab;

                userJournalTab.DidInteractWithTab();
                // A fresh source makes highlight requests arriving now wait for this tab's list,
                // not the previous, already completed one.
                finishPopulatingEntriesSource = new UniTaskCompletionSource();
                await PopulateWithEntries(userJournalTab.userForTab);

                
                
            }
            finally
            {
                if (tabBeingSelected == userJournalTab)
                {
                    tabBeingSelected = null;
                }
            }
        }

        #endregion


        #region Initialization

        private async UniTask ConfigureTabContainer()
        {
            // The flag is set before the first await, so a concurrent second caller returns at
            // once without waiting for the tab selection below.
            if (isConfigured)
            {
                return;
            }

            isConfigured = true;
            // Tabs are made visible before the container is registered and a tab is selected.
            CheckForUnlockedJournalTabs();
            await tabGroupController.SetTabContainer(this);
            ChronologUser currentUser = GetChronologUser(SaveDataManager.Instance.GetCurrentUser());
            TabButtonController tabToSelect = GetJournalTab(currentUser).TabButton;
            DECutscene playingCutscene = CutsceneController.Instance.GetCurrentPlayingCutsceneId();

            // While any of these cutscenes plays, the Guppy tab opens instead of the logged-in
            // user's.
            if (playingCutscene is DECutscene.HalibutGuppyInterlude or DECutscene.TowerGuppyChronolog or DECutscene.MaxGuppyElevatorInterlude or DECutscene.GuppyEighthChronoEntry)
            {
                tabToSelect = GetJournalTab(ChronologUser.Guppy).TabButton;
            }
            
            await tabGroupController.OnTabSelected(tabToSelect);
            // Completing here releases highlight handlers waiting on HasInitialized.
            initializationSource.TrySetResult();
        }

        private async UniTask PopulateWithEntries(ChronologUser user, [CanBeNull] string selectedFilepath = null, bool isWrittenEntry = false)
        {
            // Only the newest call's token stays live; an older run sees its token cancelled at
            // its next check.
            populateCancellationTokenSource?.Cancel();
            populateCancellationTokenSource = new CancellationTokenSource();
            await PopulateEntriesInternal(user, selectedFilepath, isWrittenEntry, populateCancellationTokenSource.Token);
        }
        private async UniTask PopulateEntriesInternal(ChronologUser user, [CanBeNull] string selectedFilepath = null, bool isWrittenEntry = false, CancellationToken cancellationToken = default)
        {
            // Tracks the first row matching selectedFilepath so it can be scrolled to after
            // layout.
            EntryController selectedEntryController = null;
            // Old rows are destroyed before the file read, so the list is empty while the read is
            // in progress.
            foreach (EntryController createdEntry in createdEntries)
            {
                Destroy(createdEntry.gameObject);
            }


            createdEntries.Clear();
            currentUserEntryRegistry = await FileIO.ReadChronologEntriesForUserAsync(user);
            
            // Once the epilogue puzzle has started, only the two listed filepaths are kept for any
            // user. They replace fileList on the in-memory registry.
            if (SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.G_Epilogue))
            {
                currentUserEntryRegistry.fileList = currentUserEntryRegistry.fileList.Where((entry, i) =>
                {
                    bool filterConditions =
                        entry.filepath == "guppyChrono/guppyEnd.res" ||
                        entry.filepath == "guppyChrono/guppyEnd_ans.res";

                    return filterConditions;
                }).ToList();
            }

            // First cancellation check comes after the file read, the longest await before any row
            // is created.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // A saved mode string overrides the in-memory mode; an empty or unparsable value
            // leaves the previous mode in place.
            if (!string.IsNullOrEmpty(currentUserEntryRegistry.sortingMode) && Enum.TryParse(currentUserEntryRegistry.sortingMode, out ChronologSortingMode savedSortingMode))
            {
                currentSortingMode = savedSortingMode;
            }

            // Entries whose trigger conditions fail are hidden but stay in the registry.
            List<DEChronologEntry> existingEntries = currentUserEntryRegistry.fileList
                .Where(AreEntryConditionsMet)
                .ToList();

            // Unlocked entries, meaning those with both date and content, that still lack
            // obtainedDate get the current time from SaveDataManager. They are the same objects
            // held in the registry, so one write saves all stamps and obtained-date sorting has
            // values for them.
            bool shouldSaveOutdatedEntries = false;
            foreach (DEChronologEntry entry in existingEntries.Where(e =>
                         string.IsNullOrEmpty(e.obtainedDate) && e.date != null && e.content != null))
            {
                entry.obtainedDate = SaveDataManager.Instance.GetCurrentDateTime()
                    .ToString(ObtainedDateTimestampFormat, CultureInfo.InvariantCulture);
                shouldSaveOutdatedEntries = true;
            }

            if (shouldSaveOutdatedEntries)
            {
                await FileIO.WriteChronologEntriesForUser(user, currentUserEntryRegistry);
            }

            // The Guppy journal is always newest-obtained first whatever mode is saved, and all
            // four sort actions are disabled for it.
            ChronologSortingMode effectiveSortingMode = user == ChronologUser.Guppy ? ChronologSortingMode.ObtainedDateDescending : currentSortingMode;
            List<DEChronologEntry> sortedEntries = SortEntries(existingEntries, effectiveSortingMode);

            WindowController.SetSubmenuActionState("CHR_ascending_sort", user != ChronologUser.Guppy);
            WindowController.SetSubmenuActionState("CHR_descending_sort", user != ChronologUser.Guppy);
            WindowController.SetSubmenuActionState("CHR_sort_obtained_date_asc", user != ChronologUser.Guppy);
            WindowController.SetSubmenuActionState("CHR_sort_obtained_date_desc", user != ChronologUser.Guppy);

            // Each entry is localized, instantiated, registered and configured in order.
            // Cancellation is checked after every await so a superseded run stops adding rows.
            foreach (DEChronologEntry entry in sortedEntries)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                DEChronologEntry localizedEntry = await LocalizeChronologEntry(entry);

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                GameObject createdEntry = Instantiate(entryPrefab, entryList.transform);
                EntryController entryController = createdEntry.GetComponent<EntryController>();
                createdEntries.Add(entryController);
                await entryController.ConfigureEntry(user, localizedEntry, chronologController: this);

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Only the first match is selected, and none when the entry came from a writing
                // entry.
                if (!selectedEntryController && selectedFilepath == entry.filepath && !isWrittenEntry)
                {
                    entryController.SetSelected();
                    selectedEntryController = entryController;
                }
            }

            // One frame lets layout place the new rows before scrolling. A cancellation during
            // this wait surfaces as OperationCanceledException instead of a silent return.
            await UniTask.DelayFrame(1, PlayerLoopTiming.Update, cancellationToken);

            if (selectedEntryController && entryScrollRect)
            {
                ScrollToEntry(selectedEntryController);
            }

            // Toggle checkmarks are updated only after the window reports its menus ready.
            await WindowController.AreMenusReady;
            UpdateSortingMenuToggles(user);

            // don't play music if on safemode and user has an override. Windows and FS dialogues take care of that.
            if (!DesktopExplorerUtils.IsUserChronologBGMOverride() && !IsOnTowerF7())
            {
                // Track is picked from the logged-in user, not from the user whose tab is
                // displayed.
                DEUser currentDeUser = SaveDataManager.Instance.GetCurrentUser();
                ChronologUser chronologUser = GetChronologUser(currentDeUser);
                string chronologBgmTrack = GetChronologTrackByUser(chronologUser);
                SetAudioToPlay(chronologBgmTrack);
                PlayBGM();
            }

            if (chronologStylePerUser.TryGetValue(user, out Color color))
            {
                journalBaseImage.color = color;
            }

            // Completing the source releases handlers waiting on HasFinishPopulatingEntries. The
            // pending highlight is also applied here for the case where such a handler switched
            // tabs.
            WindowController.FinalizeFirstTimeSpawning();
            finishPopulatingEntriesSource.TrySetResult();
            ApplyPendingHighlightForUser();
            
            // The achievement scan rereads three files, so it runs only while the achievement is
            // still locked.
            if (!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.ReadAllChronologs))
            {
                    await CheckUnlockAllChronologEntriesAchievement();
            }
        }

        private bool IsOnTowerF7()
        {
            // Returns false when the Tower window is not open or no navigation controller exists;
            // otherwise it compares the current room.
            if (!Windows.DEWindowManager.Instance.GetWindow(DESoftwareType.Tower) || !TowerRoomNavigationController.Instance) return false;
            return TowerRoomNavigationController.Instance.GetCurrentRoom().RoomName == DETowerRoomName.TowerF7WindowRoom;
        }

        private static List<DEChronologEntry> SortEntries(List<DEChronologEntry> entries,
            ChronologSortingMode sortingMode)
        {
            // Writing entries come first, since OrderByDescending on a bool puts true before
            // false. Entries with a date come before those with none, and dated entries are
            // ordered by parsed ticks. With writing entry W, dated A earlier than B and undated U,
            // ascending gives W, A, B, U and descending gives W, B, A, U. Ties keep file order,
            // and an unknown mode returns the input unchanged.
            return sortingMode switch
            {
                ChronologSortingMode.CreationDateAscending => entries
                    .OrderByDescending(item => item.isWritingEntry)
                    .ThenBy(item => item.date == null)
                    .ThenBy(item => ParseCreationDateTicks(item.date))
                    .ToList(),
                ChronologSortingMode.CreationDateDescending => entries
                    .OrderByDescending(item => item.isWritingEntry)
                    .ThenBy(item => item.date == null)
                    .ThenByDescending(item => ParseCreationDateTicks(item.date))
                    .ToList(),
                ChronologSortingMode.ObtainedDateAscending => entries
                    .OrderByDescending(item => item.isWritingEntry)
                    .ThenBy(item => item.obtainedDate == null)
                    .ThenBy(item => ParseObtainedDateTicks(item.obtainedDate))
                    .ToList(),
                ChronologSortingMode.ObtainedDateDescending => entries
                    .OrderByDescending(item => item.isWritingEntry)
                    .ThenBy(item => item.obtainedDate == null)
                    .ThenByDescending(item => ParseObtainedDateTicks(item.obtainedDate))
                    .ToList(),
                _ => entries
            };
        }

        private static long ParseObtainedDateTicks(string obtainedDate)
        {
            // Null and any string matching none of the accepted formats both give 0, so such
            // entries sort as oldest among the dated ones.
            if (obtainedDate == null)
            {
                return 0L;
            }

            if (DateTime.TryParseExact(obtainedDate, ObtainedDateFormats, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out DateTime parsedDateTime))
            {
                return parsedDateTime.Ticks;
            }

            return 0L;
        }

        private static long ParseCreationDateTicks(string date)
        {
            // Same 0 fallback as obtained dates, but only the exact creation format parses.
            if (date == null)
            {
                return 0L;
            }

            if (DateTime.TryParseExact(date, CreationDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None,
                    out DateTime parsedDateTime))
            {
                return parsedDateTime.Ticks;
            }

            return 0L;
        }
        #endregion

        #region EntryManipulation
        /// <summary>
        /// Menu handlers for the four sort actions route through SortOrder.
        /// </summary>
        public void SortOrderByObtainedDate(bool isAscending)
        {
            SortOrder(byObtainedDate: true, isAscending);
        }

        public void SortOrderByCreationDate(bool isAscending)
        {
            SortOrder(byObtainedDate: false, isAscending);
        }

        private void SortOrder(bool byObtainedDate, bool isAscending)
        {
            // Maps the two flags to one of four modes, saves the mode, then rebuilds the current
            // tab, which reselects the current entry by filepath.
            if (byObtainedDate)
            {
                currentSortingMode = isAscending
                    ? ChronologSortingMode.ObtainedDateAscending
                    : ChronologSortingMode.ObtainedDateDescending;
            }
            else
            {
                currentSortingMode = isAscending
                    ? ChronologSortingMode.CreationDateAscending
                    : ChronologSortingMode.CreationDateDescending;
            }

            PersistSortingMode();
            RepopulateCurrentTab();
        }

        private void UpdateSortingMenuToggles(ChronologUser user)
        {
            // Only the active mode gets a checkmark, and all four are unchecked for Guppy,
            // matching the forced ordering.
            WindowController.SetSubmenuActionToggle("CHR_ascending_sort", currentSortingMode == ChronologSortingMode.CreationDateAscending && user != ChronologUser.Guppy);
            WindowController.SetSubmenuActionToggle("CHR_descending_sort", currentSortingMode == ChronologSortingMode.CreationDateDescending && user != ChronologUser.Guppy);
            WindowController.SetSubmenuActionToggle("CHR_sort_obtained_date_asc", currentSortingMode == ChronologSortingMode.ObtainedDateAscending&& user != ChronologUser.Guppy);
            WindowController.SetSubmenuActionToggle("CHR_sort_obtained_date_desc", currentSortingMode == ChronologSortingMode.ObtainedDateDescending&& user != ChronologUser.Guppy);
        }

        private void PersistSortingMode()
        {
            // Nothing is saved before a tab has populated. The mode is stored as its enum name,
            // which is what Enum.TryParse reads back during population.
            if (currentUserEntryRegistry == null || currentlySelectedTab == null)
            {
                return;
            }

            currentUserEntryRegistry.sortingMode = currentSortingMode.ToString();
            // Written into the file of the displayed tab's user.
            FileIO.WriteChronologEntriesForUser(currentlySelectedTab.userForTab, currentUserEntryRegistry);
        }

        private void ScrollToEntry(EntryController selectedEntry)
        {
            // Returns silently when either the scroll view or the row is missing.
            if (!entryScrollRect || !selectedEntry)
            {
                return;
            }

            RectTransform selectedEntryRectTransform = selectedEntry.GetComponent<RectTransform>();
            entryScrollRect.FocusOnItem(selectedEntryRectTransform);
        }

        private void ResetScroll()
        {
            if (!entryScrollRect)
            {
                return;
            }

            // Forcing a canvas update first makes the content size current before jumping to the
            // top, where 1 is the top.
            Canvas.ForceUpdateCanvases();
            entryScrollRect.verticalNormalizedPosition = 1f;
        }

        private void SetJournalSectionText(string content)
        {
            // Write buttons are removed even when the text turns out unchanged; content must not
            // be null because of TrimEnd.
            ClearJournalPage();

            string trimmed = content.TrimEnd();

            // Identical text returns early and keeps the current page, page count and buttons.
            if (journalSectionText.text == trimmed)
            {
                return;
            }

            journalSectionText.text = trimmed;
            // Forcing the mesh update computes pagination now so pageCount is valid. For 3 pages
            // both buttons show, previous is not interactable and the counter reads "1/3".
            journalSectionText.ForceMeshUpdate();
            currentEntryTotalPages = journalSectionText.textInfo.pageCount;

            previousPageButton.gameObject.SetActive(currentEntryTotalPages > 1);
            nextPageButton.gameObject.SetActive(currentEntryTotalPages > 1);

            currentPage = 1;
            UpdatePageButtonInteractivity();
            journalSectionText.pageToDisplay = currentPage;
            UpdateCurrentPageCounter();
        }

        private bool HasVisibleCharactersOnPage(int pageIndex)
        {
            TMP_PageInfo pageInfo = journalSectionText.textInfo.pageInfo[pageIndex];

            if (pageInfo.lastCharacterIndex == 0 && pageInfo.firstCharacterIndex == 0 && pageIndex > 0)
            {
                return false;
            }

            for (int characterIndex = pageInfo.firstCharacterIndex;
                 characterIndex <= pageInfo.lastCharacterIndex;
                 characterIndex++)
            {
                char character = journalSectionText.textInfo.characterInfo[characterIndex].character;
                if (!char.IsWhiteSpace(character) && character != char.MinValue)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Colorcoding

        public async UniTask AddEntryWithLoggedInUser(DEChronologEntry newEntry)
        {
            // Configures tabs if needed (a no-op after the first call), maps the target user,
            // forces that tab visible and selects it before merging the entry.
            await ConfigureTabContainer();
            ChronologUser chronologUser = MapCurrentDEUserToChronologUser(newEntry.overrideLoginUser);
            JournalTabController journalTab = GetJournalTab(chronologUser);
            journalTab.gameObject.SetActive(true);
            await tabGroupController.OnTabSelected(journalTab.TabButton);
            await AddEntry(newEntry, chronologUser);
        }

        private async UniTask AddEntry(DEChronologEntry newEntry, ChronologUser user)
        {
            // Rereads the file and copies date, content and obtainedDate onto the record with the
            // same filepath, clearing its writing flag. When no record matches, a warning is
            // logged and the list is written back without the new entry.
            currentUserEntryRegistry = await FileIO.ReadChronologEntriesForUserAsync(user);
            bool foundEntry = false;
            List<DEChronologEntry> entries = currentUserEntryRegistry.fileList.Select(entry =>
            {
                if (entry.filepath != newEntry.filepath)
                {
                    return entry;
                }

                entry.date = newEntry.date;
                entry.content = newEntry.content;
                entry.isWritingEntry = false;
                entry.obtainedDate = newEntry.obtainedDate;
                foundEntry = true;
                return entry;
            }).ToList();

            if (!foundEntry)
            {
                Debug.LogWarning("Adding entry to Chronolog with nonexistent uuid");
            }

            currentlySelectedEntry = newEntry;
            await FileIO.WriteChronologEntriesForUser(user,
                new DEChronologEntries { fileList = entries, sortingMode = currentUserEntryRegistry.sortingMode });
            AudioController.PlayOneShot(FMODEvents.Instance.chronologNewEntry);
            // Rebuilds the list selecting the merged entry unless the passed entry is still
            // flagged as a writing entry.
            await PopulateWithEntries(user, currentlySelectedEntry.filepath,
                currentlySelectedEntry.isWritingEntry);
        }

        public void SetSelectedEntry(DEChronologEntry entry)
        {
            // Called from entry rows, which receive this controller in ConfigureEntry; replaces
            // the page text and resets paging.
            currentlySelectedEntry = entry;
            SetJournalSectionText(entry.content);
        }

        public void ResetEntryStates()
        {
            // Deselects rows that are not missing, plus writing entries even when missing.
            foreach (EntryController entry in createdEntries.Where(
                         entry => !entry.missing || entry.GetIsWritingEntry()))
            {
                entry.SetDeselect();
            }
        }

        private void RepopulateCurrentTab()
        {
            if (!currentlySelectedTab)
            {
                return;
            }

            // An empty filepath matches no row, so nothing is reselected when there is no current
            // entry.
            PopulateWithEntries(currentlySelectedTab.userForTab, string.IsNullOrEmpty(currentlySelectedEntry?.filepath) ? "" : currentlySelectedEntry.filepath);
        }

        public void DisplayDataCorruptionError()
        {
            // Picks the body text by inspecting the last read registry: any entry with empty
            // content gives the corruption message, otherwise the user-exception message. It needs
            // a registry to have been read.
            DENotificationEvent.Sender.SendWarning(
                "ChronologRegistryExceptionTitle",
                currentUserEntryRegistry.fileList.Any(entry => string.IsNullOrEmpty(entry.content))
                    ? "ChronologDataCorruptionBody"
                    : "ChronologUserExceptionBody");
        }

        #endregion


        #region LocalizationMethods

        public override async void ConfigureDefaultState()
        {
            // Default text is set before the window is set up and focused, and tab configuration
            // runs last.
            string defaultJournalText = await LocalizationUtils.GetLocalizedChronologString("Chronolog_DefaultText");
            SetJournalSectionText(defaultJournalText);
            string windowTitle = await LocalizationUtils.GetLocalizedSoftwareString("Chronolog_Title");

            WindowController.SetupAndFocusWindow(windowTitle, DESoftwareType.Chronolog, "soft_Chronolog",
                this);
            await InitializeChronolog();
        }

        #endregion

        #region Util

        /// <summary>
        /// Determines which tab to mount new entries on based on current DE user.
        /// Storage device journals can be configured with an override for when the user is on safemode
        /// </summary>
        /// <returns></returns>
        private ChronologUser MapCurrentDEUserToChronologUser(string overrideLoginUser)
        {
            // Outside safe mode the logged-in user maps directly.
            DEUser deUser = SaveDataManager.Instance.GetCurrentUser();

            if (deUser != DEUser.SafeMode)
            {
                return GetChronologUser(deUser);
            }

            //Enum.TryParse is important because other useres such as GUser.GHalibut also need to be recognized as a user.
            if (!Enum.TryParse(overrideLoginUser, true, out deUser))
            {
                Debug.LogError($"Could not find user with override {overrideLoginUser}, this probably failed");
            }

            return GetChronologUser(deUser);
        }

        private async void UnlockJournalTabForUser(ChronologUser user)
        {
            var userJournalTab = GetJournalTab(user);

            // The Guppy tab gets a localized untitled title before it is shown.
            if (user == ChronologUser.Guppy)
            {
                string localizedTitle = await LocalizationUtils.GetLocalizedOSString("OS_Cronolog_Untitled");
                userJournalTab.CustomizeTitle(localizedTitle);
            }

            // Shown, highlighted, appended to the order and laid out again.
            userJournalTab.gameObject.SetActive(true);
            userJournalTab.StartHighlighting();
            AddTabForUser(user);
        }

        private void ClearJournalPage()
        {
            // Destroys from a copy, then empties the tracked list.
            instantiatedWriteButtons.ToList().ForEach(x => Destroy(x.gameObject));
            instantiatedWriteButtons.Clear();
        }

        private EntryController ApplyPendingHighlightForUser()
        {
            // One-shot: the path is cleared before lookup, so an entry that is not found is not
            // retried at the next population.
            if (string.IsNullOrEmpty(pendingHighlightEntryFilepath))
            {
                return null;
            }

            string filepath = pendingHighlightEntryFilepath;

            pendingHighlightEntryFilepath = null;

            EntryController entryController = createdEntries.Find(e => e.Filepath == filepath);

            if (!entryController)
            {
                Debug.LogWarning("ChronologController: pending highlight entry not found: " + filepath);
                return null;
            }

            entryController.HighLightEntry();

            return entryController;
        }

        private async UniTask DidClickOnJournalWriteButton(string entryFilepathToUnlock, int writtenEntryIndex)
        {
            // The index is sent before the Guppy file is read; the entry must already exist there
            // by filepath.
            DEChronologEvent.Sender.SendDidClickOnJournalDialogButtonEvent(writtenEntryIndex);
            DEChronologEntry targetEntry = (await FileIO.ReadChronologEntriesForUserAsync(ChronologUser.Guppy))
                .fileList
                .FirstOrDefault(entry => entry.filepath == entryFilepathToUnlock);

            if (targetEntry == null)
            {
                Debug.LogWarning(
                    $"ChronologController attempting to unlock an entry with unknown filepath {entryFilepathToUnlock}");
                return;
            }

            // Creation date and obtained timestamp are formatted separately, date-only and with
            // seconds, then AddEntry merges them into the Guppy record and repopulates.
            string dateString = SaveDataManager.Instance.GetCurrentDateTime()
                .ToString(CreationDateFormat, CultureInfo.InvariantCulture);
            
            targetEntry.date = dateString;
            targetEntry.obtainedDate = SaveDataManager.Instance.GetCurrentDateTime()
                .ToString(ObtainedDateTimestampFormat, CultureInfo.InvariantCulture);
            await AddEntry(targetEntry, ChronologUser.Guppy);
        }

        private string GetChronologTrackByUser(ChronologUser user)
        {
            // Unmapped users throw ArgumentOutOfRangeException.
            switch (user)
            {
                case ChronologUser.Guppy:
                    return StringConstants.UserConstants.GuppyChronologTrackTitle;
                case ChronologUser.Halibut:
                    return StringConstants.UserConstants.HalibutChronologTrackLocKey;
                case ChronologUser.Maximus:
                    return StringConstants.UserConstants.MaximusChronologTrackTitle;
                case ChronologUser.Admin:
                    return StringConstants.UserConstants.AdminChronologTrackTitle;
                default:
                    throw new ArgumentOutOfRangeException(nameof(user), user, null);
            }
        }

        private JournalTabController GetJournalTab(ChronologUser user)
        {
            // Unmapped users throw, so every caller must pass one of the four journal users.
            switch (user)
            {
                case ChronologUser.Guppy:
                    return guppyJournalTab;
                case ChronologUser.Halibut:
                    return halibutJournalTab;
                case ChronologUser.Maximus:
                    return maxJournalTab;
                case ChronologUser.Admin:
                    return adminJournalTab;
                default:
                    throw new ArgumentOutOfRangeException(nameof(user), user, null);
            }
        }

        private void CheckForUnlockedJournalTabs()
        {
            // During the epilogue the Halibut tab is hidden and Guppy is the only tab.
            if (SaveDataManager.Instance.IsPuzzleStarted(DEPuzzleId.G_Epilogue))
            {
                halibutJournalTab.gameObject.SetActive(false);
                orderedTabs = new List<JournalTabController>();
                AddTabForUser(ChronologUser.Guppy);
                return;
            }

            // Halibut is always first, followed by Maximus, Admin and Guppy, each only if
            // unlocked.
            orderedTabs = new List<JournalTabController> { halibutJournalTab };
            bool hasUnlockedGuppy = CavePersistenceRepository.Instance.GetHasUnlockedGuppysJournal();
            bool hasUnlockedMax = NextRoomsPersistenceRepository.Instance.GetHasUnlockedMaxsJournal();
            bool hasUnlockedAdmin = TowerPersistenceRepository.Instance.GetHasUnlockedAdminsJournal();

            if (hasUnlockedMax)
            {
                AddTabForUser(ChronologUser.Maximus);
            }

            if (hasUnlockedAdmin)
            {
                AddTabForUser(ChronologUser.Admin);
            }

            if (hasUnlockedGuppy)
            {
                AddTabForUser(ChronologUser.Guppy);
            }

        }

        private void AddTabForUser(ChronologUser user)
        {
            // Users without a case, Halibut included, change nothing, but the layout is still
            // rebuilt.
            switch (user)
            {
                case ChronologUser.Maximus:
                    maxJournalTab.gameObject.SetActive(true);
                    orderedTabs.Add(maxJournalTab);
                    break;
                case ChronologUser.Admin:
                    adminJournalTab.gameObject.SetActive(true);
                    orderedTabs.Add(adminJournalTab);
                    break;
                case ChronologUser.Guppy:
                    guppyJournalTab.gameObject.SetActive(true);
                    orderedTabs.Add(guppyJournalTab);
                    break;
            }

            RebuildTabGroupLayout();
        }

        private void RebuildTabGroupLayout()
        {
            RectTransform tabGroupRectTransform = tabGroupController.GetComponent<RectTransform>();

            if (tabGroupRectTransform)
            {
                // An immediate rebuild places newly activated tabs in this frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(tabGroupRectTransform);
            }
        }

        private async void NextPage()
        {
            // Ignored while a turn runs or on the last page.
            if (isTurningPage || currentPage >= currentEntryTotalPages)
            {
                return;
            }

            isTurningPage = true;
            SetTabInputBlocked(true);

            try
            {
                AudioController.PlayOneShot(FMODEvents.Instance.ChronologPageTurn);

                // Disable buttons while animating to prevent book-advancing in the middle of a turn
                nextPageButton.interactable = false;
                previousPageButton.interactable = false;

                // Cancels any previous animation wait before a new token is issued for this turn.
                animationCancellationTokenSource?.Cancel();
                animationCancellationTokenSource = new CancellationTokenSource();

                // auto dehighlight entry after page is changed
                EntryController entryController = createdEntries.Find(e => e.Filepath == currentlySelectedEntry.filepath);
                // Finds the displayed entry's row by filepath and stops its highlight once the
                // page changes.
                if (entryController && entryController.IsHighlighted()) entryController.StopHighlighting();

                // The fade-out also advances currentPage and the counter while the text is
                // invisible.
                await ChangeEntryUIWithFade(0f, forwardTextDisappearDuration, true);


                pageAnimator.SetTrigger(TurnPageForward);

                // Wait for forward animation to complete
                await WaitForAnimationComplete("PageForward", animationCancellationTokenSource.Token);
                // The fade-in restores button interactivity for the new page.
                await ChangeEntryUIWithFade(1f, forwardTextAppearDuration, false);

                // Covers edge case where page reaches max entry paginations and all remaining messages cannot be read at once
                if (currentPage == currentEntryTotalPages)
                {
                    // With 3 pages, turning from page 2 lands on 3, the counter reads "3/3", next
                    // is disabled and this event fires.
                    DEChronologEvent.Sender.SendFinishedReadingEntryEvent(currentlySelectedEntry.filepath);
                }
            }
            catch (OperationCanceledException)
            {
                // Animation was superseded by another
            }
            finally
            {
                // Runs on success, cancellation or any other exception, so input is never left
                // blocked.
                isTurningPage = false;
                SetTabInputBlocked(false);
            }
        }

        private async void PreviousPage()
        {
            // Ignored while a turn runs or on page 1.
            if (isTurningPage || currentPage <= 1)
            {
                return;
            }

            isTurningPage = true;
            SetTabInputBlocked(true);

            try
            {
                AudioController.PlayOneShot(FMODEvents.Instance.ChronologPageTurn);

                // Disable buttons while animating to prevent book-advancing in the middle of a turn
                nextPageButton.interactable = false;
                previousPageButton.interactable = false;

                animationCancellationTokenSource?.Cancel();
                animationCancellationTokenSource = new CancellationTokenSource();

                // auto dehighlight entry after page is changed
                EntryController entryController = createdEntries.Find(e => e.Filepath == currentlySelectedEntry.filepath);
                if (entryController && entryController.IsHighlighted()) entryController.StopHighlighting();

                // Default zero duration hides the text instantly; the fade-out also steps
                // currentPage back.
                await ChangeEntryUIWithFade(0f, backwardTextDisappearDuration, true, PageChangeDirection.Backward);

                pageAnimator.SetTrigger(TurnPageBack);

                // Wait for back animation to complete
                await WaitForAnimationComplete("PageBack", animationCancellationTokenSource.Token);

                // Unlike the forward turn, no finished-reading event is sent.
                await ChangeEntryUIWithFade(1f, backwardTextAppearDuration);
            }
            catch (OperationCanceledException)
            {
                // Animation was superseded by another
            }
            finally
            {
                isTurningPage = false;
                SetTabInputBlocked(false);
            }
        }

        private void UpdatePageButtonInteractivity()
        {
            // Next is enabled below the last page and previous above page 1.
            nextPageButton.interactable = currentPage < currentEntryTotalPages;
            previousPageButton.interactable = currentPage > 1;
        }

        private async UniTask ChangeEntryUIWithFade(float targetOpacity, float duration, bool isFadeOut = false, PageChangeDirection direction = PageChangeDirection.Forward)
        {
            // Text, both buttons and the counter fade together, with a CanvasGroup added to any
            // that lacks one.
            CanvasGroup journalTextEntryCanvasGroup = journalSectionText.GetComponent<CanvasGroup>();
            CanvasGroup nextButtonCanvasGroup = nextPageButton.GetComponent<CanvasGroup>();
            CanvasGroup previousButtonCanvasGroup = previousPageButton.GetComponent<CanvasGroup>();
            CanvasGroup pageCountCanvasGroup = pageCountText.GetComponent<CanvasGroup>();

            if(!journalTextEntryCanvasGroup) journalTextEntryCanvasGroup = journalSectionText.gameObject.AddComponent<CanvasGroup>();
            if(!nextButtonCanvasGroup) nextButtonCanvasGroup = nextPageButton.gameObject.AddComponent<CanvasGroup>();
            if(!previousButtonCanvasGroup) previousButtonCanvasGroup = previousPageButton.gameObject.AddComponent<CanvasGroup>();
            if(!pageCountCanvasGroup) pageCountCanvasGroup = pageCountText.gameObject.AddComponent<CanvasGroup>();

            List<CanvasGroup> canvasGroups = new List<CanvasGroup>()
            {
                journalTextEntryCanvasGroup, nextButtonCanvasGroup, previousButtonCanvasGroup, pageCountCanvasGroup
            };
            await FadeJournalEntryUIAsync(canvasGroups, targetOpacity, duration);

            // Fade-out moves the page while invisible; fade-in only restores button state.
            if (isFadeOut)
            {
                currentPage += direction == PageChangeDirection.Forward ? 1 : -1;
                journalSectionText.pageToDisplay = currentPage;
                UpdateCurrentPageCounter();
            }
            else
            {
                UpdatePageButtonInteractivity();
            }
        }

        private async UniTask FadeJournalEntryUIAsync(List<CanvasGroup> canvasGroups, float targetOpacity, float duration)
        {
            // Nothing happens for an empty list.
            if (canvasGroups == null || canvasGroups.Count == 0)
            {
                return;
            }

            // Starting alphas are captured so each group lerps from where it was.
            float[] startOpacities = new float[canvasGroups.Count];

            for (int i = 0; i < canvasGroups.Count; i++)
            {
                startOpacities[i] = canvasGroups[i].alpha;
            }

            // A zero or negative duration sets the target at once.
            if (duration <= 0f)
            {
                foreach (CanvasGroup cg in canvasGroups)
                {
                    cg.alpha = targetOpacity;
                }

                return;
            }

            // Duration 0.4 at rate 6 gives floor(2.4)=2 steps of 0.2 s, with alpha at t=0.5 and
            // then 1.0.
            int steps = Mathf.Max(2, Mathf.FloorToInt(duration * pageTurningFadeSampleRate));
            float stepDuration = duration / steps;

            for (int i = 1; i <= steps; i++)
            {
                var t = (float)i / steps;
                for (int j = 0; j < canvasGroups.Count; j++)
                {
                    CanvasGroup canvasGroup = canvasGroups[j];
                    if (canvasGroup) canvasGroup.alpha = Mathf.Lerp(startOpacities[j], targetOpacity, t);
                }

                // Alpha is set before each wait, so the target is reached before the last delay;
                // the delay uses scaled frame time.
                await UniTask.Delay(TimeSpan.FromSeconds(stepDuration), DelayType.DeltaTime,
                    PlayerLoopTiming.Update);
            }

            // Reapplies the target to groups still alive; destroyed groups are skipped by Unity's
            // null check.
            foreach (CanvasGroup cg in canvasGroups.Where(cg => cg))
            {
                cg.alpha = targetOpacity;
            }
        }

        private async UniTask WaitForAnimationComplete(string animationName, CancellationToken cancellationToken)
        {
            var completionSource = new UniTaskCompletionSource();

            // Events for other animation names are ignored; the handler unsubscribes itself on a
            // match.
            void OnComplete(string completedAnimationName)
            {
                if (completedAnimationName != animationName)
                {
                    return;
                }

                PageAnimationStateBehaviour.OnAnimationComplete -= OnComplete;
                completionSource.TrySetResult();
            }

            // Subscribed on a static event, so the handler must be removed on every exit path.
            PageAnimationStateBehaviour.OnAnimationComplete += OnComplete;

            try
            {
                await completionSource.Task.AttachExternalCancellation(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Removes the handler and rethrows so the turn method's catch sees the
                // cancellation.
                PageAnimationStateBehaviour.OnAnimationComplete -= OnComplete;
                throw;
            }
        }

        private void UpdateCurrentPageCounter()
        {
            // Page 2 of 5 reads "2/5".
            pageCountText.text = $"{currentPage}/{currentEntryTotalPages}";
        }

        #endregion

        private async UniTask CheckUnlockAllChronologEntriesAchievement()
        {
            // The Guppy journal is not part of this achievement.
            ChronologUser[] users =
                { ChronologUser.Halibut, ChronologUser.Maximus, ChronologUser.Admin };
            foreach (ChronologUser user in users)
            {
                DEChronologEntries userEntries = await FileIO.ReadChronologEntriesForUserAsync(user);

                // An unreadable file or a missing list ends the check without unlocking.
                if (userEntries?.fileList == null)
                {
                    return;
                }

                // Entries with a null filepath or a "fake_entry" path are skipped; any remaining
                // entry with null content means not everything has been read.
                bool anyNullContentEntries = userEntries.fileList
                    .Where(entry => entry.filepath != null && !entry.filepath.Contains("fake_entry")) // ignore fake entries
                    .Any(entry => entry.content == null); // check if any entry has null content
                
                if (anyNullContentEntries)
                {
                    return;
                }
            }

            // Reached only after all three users' files pass.
            SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.ReadAllChronologs);
        }

        private static bool AreEntryConditionsMet(DEChronologEntry entry)
        {
            // Entries without conditions are always shown; the rest are decided by the shared
            // condition evaluator.
            return entry.triggerConditions == null || entry.triggerConditions.Count == 0 ||
                   DesktopExplorerUtils.EvaluateConditionsForChronologEntry(entry);
        }

        private async UniTask<DEChronologEntry> LocalizeChronologEntry(DEChronologEntry entry)
        {
            // Entries without a key keep their stored content.
            if (entry.contentLocKey.IsNullOrWhitespace())
            {
                return entry;
            }

            string localized = await LocalizationUtils.GetSoftwareLocalizedString(ChronologLocalizationTable, entry.contentLocKey, null);

            if (!localized.IsNullOrWhitespace())
            {
                // Mutates the object it is given: on success the key is cleared and content
                // replaced, so a second pass over the same object returns it unchanged.
                entry.contentLocKey = null;
                entry.content = localized;
            }
            else
            {
                // A missing translation keeps the existing content.
                Debug.LogWarning($"LocKey: {entry.contentLocKey} not found in Table: {ChronologLocalizationTable}");
            }

            return entry;
        }

        private ChronologUser GetChronologUser(DEUser user)
        {
            // Groups the desktop users: the G-prefixed users, SafeMode and Guppy share the Guppy
            // journal, and unknown values fall back to Halibut.
            switch (user)
            {
                case DEUser.NotSet:
                case DEUser.Halibut:
                case DEUser.ShowcaseDemoUser:
                case DEUser.PromoUser:
                    return ChronologUser.Halibut;
                case DEUser.Maximus:
                    return ChronologUser.Maximus;
                case DEUser.Admin:
                    return ChronologUser.Admin;
                case DEUser.GHalibut:
                case DEUser.GMaximus:
                case DEUser.GAdmin:
                case DEUser.SafeMode:
                case DEUser.Guppy:
                    return ChronologUser.Guppy;
                default:
                    return ChronologUser.Halibut;
            }
        }

        public async void ReceiveMessage(DECutsceneEvent deEvent)
        {
            // When a cutscene finishes, the current tab is selected again through the tab group.
            if (deEvent.EventType == DECutsceneEventType.CutsceneFinished)
            {
                TabButtonController targetTabButton = currentlySelectedTab.TabButton;

                await tabGroupController.OnTabSelected(targetTabButton);
            }
        }
    }
}
