/*
 * Runs an in-game web browser window whose pages are prefabs looked up by exact address string in
 * a dictionary built per user in Awake. Address-bar submits, the submit button, home, history,
 * refresh and DidNavigate all end in ChangeWebpage. It formats the address through the toolbar,
 * picks the mapped prefab or the no-internet page, swaps the instantiated page under the content
 * area, stores the formatted address and broadcasts a navigation event. Actions that start a new
 * navigation capture the previous address first and pass it to the navigation controller
 * afterwards. Visit checks merge the visited addresses saved by four persistence repositories.
 */
using Cysharp.Threading.Tasks;
using Event;
using Event.WebSurfer;
using Progress;
using Progress.SaveData;
using Progress.SaveData.WebSurfer;
using Progress.SaveData.Tower;
using SODefinitions.Themes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Steam;
using Utils;
using Windows;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Program.WebSurfer
{
    /// <summary>
    /// Browser window controller: owns the address-to-prefab map, the current address and the page
    /// instance under contentArea, and reports navigation to NavigationController and to the
    /// toolbar address bar.
    /// </summary>
    public class WebSurferController : SoftwareController, IToolbarContainer, INavigationWindow, IThemeable,
        IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private Button backButton;
        [SerializeField] private Button forwardButton;
        [SerializeField] private Button submitButton;
        [SerializeField] private Button historyButton;
        [SerializeField] private CanvasGroup toolbarCanvasGroup;
        [SerializeField] private CanvasGroup menuBarCanvasGroup;
        [SerializeField] private Image webSurferWellLowerBorderColor;
        [SerializeField] private Scrollbar verticalScrollbar;
        [SerializeField] private GameObject websurferNoInternetSection;
        [SerializeField] private ScrollRect websiteScrollRect;
        [SerializeField] private RectTransform contentArea;
        [SerializeField] private NavigationController navigationController;
        [SerializeField] private Image webpageBackground;
        [SerializeField] private RectTransform refreshRectTransform;
        /// <summary>
        /// Bounds, as percentages of the webpage background height, for the random height of the
        /// brief refresh overlay; for example 40 and 80 on a 500-pixel background give a height
        /// between 200 and 400 pixels.
        /// </summary>
        [SerializeField] private float minLoadingHeightPercentage = 40f;
        [SerializeField] private float maxLoadingHeightPercentage = 80f;
        [SerializeField] private ToolbarAddressController toolbarAddressBar;
        [SerializeField] private bool isFSSEnabled;
        [FormerlySerializedAs("defaultWebPage")]
        [SerializeField] public GameObject storytellerWebpage;
        [SerializeField] private GameObject noInternetWebPage;

        [SerializeField] private GameObject helpUsFindWebpage;
        [SerializeField] private GameObject cmaaWebpage;

        [SerializeField] private GameObject fridgeMagnetsMaxPostPathWebpage;
        [SerializeField] private GameObject panopticonJournalWebpage;
        [SerializeField] private GameObject historyWebpage;

        [SerializeField] private GameObject fridgeMagnetsQuizPathWebpage;

        [SerializeField] private GameObject gameBagelsWormholeWebpage;
        [SerializeField] private GameObject gameBagelsLostInTimeWebpage;
        [SerializeField] private GameObject gameBagelsHazelWebpage;

        [SerializeField] private GameObject maxineChatWebpage;

        [SerializeField] private GameObject chainmailerInboxAdminWebpage;
        [SerializeField] private GameObject chainmailerInboxMaxWebpage;
        [SerializeField] private GameObject chainmailerInboxHalibutWebpage;
        [SerializeField] private GameObject chainmailerAdminChr92Webpage;
        [SerializeField] private GameObject chainmailerAdminChr91Webpage;
        [SerializeField] private GameObject chainmailerAdminStp24Webpage;


        [SerializeField] private GameObject fiddlerHalibut;
        [SerializeField] private GameObject fiddlerMax;
        [SerializeField] private GameObject fiddlerAdmin;

        [SerializeField] private GameObject panopticonJournalSpiral;
        [SerializeField] private GameObject panopticonJournalEmmett;

        [SerializeField] private GameObject questchartHalToLeila;
        [SerializeField] private GameObject questchartHalToCmaa;
        [SerializeField] private GameObject questchartMaxToReno;
        [SerializeField] private GameObject questchartMaxToBridge;

        [SerializeField] private GameObject dweebnationYourAnswers;
        [SerializeField] private GameObject dweebnationQuestionNextRooms;
        [SerializeField] private GameObject dweebnationQuestionChronolog;

        [SerializeField] private GameObject nextRoomsManualQuickGuide;
        [SerializeField] private GameObject nextRoomsManualControls;
        [SerializeField] private GameObject nextRoomsManualMenuBar;
        [SerializeField] private GameObject nextRoomsManualRoomies;
        [SerializeField] private GameObject nextRoomsManualOffline;

        public bool IsToolbarVisible { get; set; } = true;

        private TMP_InputField addressInputField;
        /// <summary>
        /// Holds the formatted address returned by the toolbar, not the raw typed text, so refresh
        /// and the previous-address captures reuse the formatted form.
        /// </summary>
        private string currentWebsite;
        [FormerlySerializedAs("defaultWebpage")]
        [SerializeField] private string defaultWebAddress = "http://storytellerplus.com/about";
        /// <summary>
        /// Keys are matched with the default string comparer, so an address must equal a key
        /// exactly, including case and scheme.
        /// </summary>
        private Dictionary<string, GameObject> websiteToAddressDict;
        /// <summary>
        /// The one child of contentArea that SetWebpage keeps when clearing the old page.
        /// </summary>
        private readonly string loadingUiName = "LoadingUI";
        /// <summary>
        /// One generator per window, created in Awake and used only for the refresh overlay height.
        /// </summary>
        private System.Random random;
        private Button refreshButton;
        private const string WebsiteLookupMissLogPrefix = "[WebSurfer] Website lookup miss.";
        
        private ThemeHandler themeHandler;
        /// <summary>
        /// The order matters: the default address must be chosen before SetUpAddressBar writes it
        /// into the input field, and the dictionary must exist before any navigation looks pages
        /// up.
        /// </summary>
        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
            TryGetComponent(out WindowController);

            random = new System.Random();

            // Any user value outside these eight throws, which stops Awake before navigation, the
            // dictionary and the address bar are set up.
            defaultWebAddress = SaveDataManager.Instance.GetCurrentUser() switch
            {
                DEUser.Halibut or DEUser.GHalibut => "http://storytellerplus.com/about",
                DEUser.Maximus or DEUser.GMaximus => "http://thefiddler.com",
                DEUser.Admin or DEUser.GAdmin => "http://storytellerplus.com/about",
                DEUser.Guppy => "http://storytellerplus.com/about",
                _ => throw new ArgumentOutOfRangeException()
            };
            
            navigationController.InitializeNavigation(this);

            // The dictionary switch covers only Halibut, Maximus, Admin and Guppy, and reads the
            // user from the active scene instead of from SaveDataManager.
            SetUpWebsiteDictionary();
            // Sets the address text and currentWebsite to the default address without loading a
            // page; the first page is loaded later through a navigation call.
            SetUpAddressBar();
        }

        private void Start()
        {
            backButton.onClick.AddListener(navigationController.DidPressBackNavigationButton);
            forwardButton.onClick.AddListener(navigationController.DidPressForwardNavigationButton);
            submitButton.onClick.AddListener(DidPressSubmitButton);
            historyButton.onClick.AddListener(GoToHistoryAction);

            // Guppy's window hides the no-internet section.
            if (SaveDataManager.Instance.GetCurrentUser() == DEUser.Guppy)
            {
                websurferNoInternetSection.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public string GetCurrentLocation()
        {
            return currentWebsite;
        }

        /// <summary>
        /// The peek destination is ignored; the navigation controller decides the target, and the
        /// returned task is already complete.
        /// </summary>
        public UniTask BackButtonClick(string peekDestination)
        {
            navigationController.PerformBackNavigation();

            return UniTask.CompletedTask;
        }

        public UniTask ForwardButtonClick(string peekDestination)
        {
            navigationController.PerformForwardNavigation();

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// The page change happens first, then the achievement check, which reads saved visit
        /// history, then the window's first-spawn finalization.
        /// </summary>
        public UniTask DidNavigate(string destination)
        {
            ChangeWebpage(destination);
            
            // The unlocked check runs first, so the full four-repository scan is skipped once the
            // achievement is held.
            if (!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.VisitAllWebsites) &&
                HasVisitedAllWebsites())
            {
                SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.VisitAllWebsites);
            }
            
            WindowController.FinalizeFirstTimeSpawning();
            return UniTask.CompletedTask;
        }

        public UniTask UpButtonClick()
        {
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Waits until the window menus exist before toggling, so calls made during startup are
        /// applied once menus are ready; navigation types other than Back and Forward are ignored.
        /// </summary>
        public async void ToggleNavigationMenuState(NavigationType navType, bool isEnabled)
        {
            await WindowController.AreMenusReady;
            
            switch (navType)
            {
                case NavigationType.Back:
                    WindowController.SetSubmenuActionState("WS_Back", isEnabled);
                    break;
                case NavigationType.Forward:
                    WindowController.SetSubmenuActionState("WS_Forward", isEnabled);
                    break;
            }
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            webSurferWellLowerBorderColor.color = deTheme.Tertiary;
        }

        public void DidFinishToolbarSetup()
        {
        }

        /// <summary>
        /// Registers BrowserSubmit on the input field's submit event, so pressing enter and the
        /// submit button share one path.
        /// </summary>
        private void SetUpAddressBar()
        {
            addressInputField = toolbarAddressBar.addressBarInput;
            addressInputField.onSubmit.AddListener(BrowserSubmit);
            addressInputField.text = defaultWebAddress;
            currentWebsite = defaultWebAddress;
        }

        /// <summary>
        /// Reloads currentWebsite, which is already formatted, so the toolbar receives its own
        /// output back.
        /// </summary>
        public void BrowserRefresh()
        {
            ChangeWebpage(currentWebsite);
        }

        /// <summary>
        /// The previous address must be read before ChangeWebpage overwrites currentWebsite; the
        /// navigation controller is told about it after the new page is in place.
        /// </summary>
        public void BrowserSubmit(string input)
        {
            var previousWebsite = currentWebsite;

            ChangeWebpage(input);
            
            navigationController.DidNavigateFrom(previousWebsite);
        }

        public void DidPressSubmitButton()
        {
            BrowserSubmit(addressInputField.text);
        }

        public void ChangeWebsiteBackgroundColor(Color color)
        {
            webpageBackground.color = color;
            webpageBackground.sprite = null;
        }

        /// <summary>
        /// Sets color to white so the tiled sprite is not tinted by a color set earlier through
        /// ChangeWebsiteBackgroundColor.
        /// </summary>
        public void ChangeWebsiteBackgroundTiling(Sprite sprite)
        {
            webpageBackground.sprite = sprite;
            webpageBackground.color = Color.white;
            webpageBackground.type = Image.Type.Tiled;
            webpageBackground.pixelsPerUnitMultiplier = 100f; // Fixes art looking stretched out
        }

        /// <summary>
        /// Formats the address exactly as ChangeWebpage does but asks the toolbar not to change the
        /// visible address text, then reports whether the result maps to any page other than the
        /// no-internet page.
        /// </summary>
        public bool IsValidWebsite(string webpage)
        {
            // The history page itself is formatted with addToHistory false.
            var addToHistory = webpage != "webSurfer://history";
            var webUrl =  toolbarAddressBar.SetWebsiteAddressText(webpage, addToHistory, skipSetAddressBarText:true);
            return websiteToAddressDict.GetValueOrDefault(webUrl, noInternetWebPage) != noInternetWebPage;
        }

        /// <summary>
        /// Central navigation step: every page load goes through here, and only addresses found in
        /// the dictionary are added to navigation history.
        /// </summary>
        private void ChangeWebpage(string webpage)
        {
            var addToHistory = webpage != "webSurfer://history";
            var webUrl =  toolbarAddressBar.SetWebsiteAddressText(webpage, addToHistory);
            // Resets the scrollbar before the new page is built, so the new page does not keep the
            // previous page's scroll offset.
            verticalScrollbar.value = 1f;
            // Any address missing from the dictionary, including an empty one, falls back to the
            // no-internet page.
            var webToUse = websiteToAddressDict.GetValueOrDefault(webUrl, noInternetWebPage);
            if (webToUse != noInternetWebPage)
            {
                navigationController.AddToHistory(webUrl);
            } 
            else
            {
                // A miss still shows the no-internet page and still updates currentWebsite below,
                // so a refresh repeats the same miss.
                LogWebsiteLookupMiss(webpage, webUrl);
            }

            SetWebpage(webToUse);

            // Stored after SetWebpage, so code run during the new page's Initialize still sees the
            // previous address here.
            currentWebsite = webUrl;

            AudioController.PlayOneShot(FMODEvents.Instance.webSurferNavigate, 0.1f);
            
            // The event carries the raw input, not the formatted address stored above.
            DEWebSurferEvent.Sender.SendDidNavigateToUrlEvent(webpage);
        }

        /// <summary>
        /// Logs a warning with the formatted address, the raw input and each character as a
        /// hexadecimal code point, so lookalike or invisible characters in a failed lookup can be
        /// seen.
        /// </summary>
        private static void LogWebsiteLookupMiss(string rawInput, string formattedWebUrl)
        {
            // Empty input and the literal "noInternet" are expected misses and are not logged.
            if (string.IsNullOrEmpty(rawInput) || rawInput == "noInternet")
            {
                return;
            }

            // Each character is a UTF-16 code unit printed as four hex digits; for example "ab"
            // becomes "U+0061 U+0062".
            var codePoints = string.Join(" ", rawInput.Select(character => $"U+{(int)character:X4}"));
            Debug.LogWarning($"{WebsiteLookupMissLogPrefix} Formatted: '{formattedWebUrl}' | Raw: '{rawInput}' | CodePoints: {codePoints}");
        }

        /// <summary>
        /// Replaces the page under contentArea with a fresh instance of the given prefab, keeping
        /// only the LoadingUI child.
        /// </summary>
        private void SetWebpage(GameObject website)
        {
            // Destroy any extraneous website UIs
            foreach (Transform child in contentArea)
            {
                // Destroy takes effect at the end of the frame, so old pages are still children
                // while the new instance is added during this call.
                if (child.name != loadingUiName)
                {
                    Destroy(child.gameObject);
                }
            }

            // Put new site UI into container
            var currentWebsite =
                Instantiate(website, contentArea)
                    .GetComponent<WebsiteController>();

            // The overlay coroutine starts before Initialize, so it covers the page while the page
            // sets itself up.
            StartCoroutine(RefreshWebsiteAnimation());

            // The prefab must have a WebsiteController on its root object, or GetComponent returns
            // null and this call throws; the local variable shadows the currentWebsite field and
            // does not change it.
            currentWebsite.Initialize(this);
        }

        /// <summary>
        /// Brief refresh flash: sizes the overlay to a random height, shows it for 0.1 seconds of
        /// scaled time, then hides it.
        /// </summary>
        private IEnumerator RefreshWebsiteAnimation()
        {
            var backgroundRect = webpageBackground.rectTransform;

            // Uses the background's current rect height, so the overlay scales with the window
            // size.
            var targetHeight = GetRandomRefreshHeight(backgroundRect.rect.height);
            refreshRectTransform.sizeDelta = new Vector2(refreshRectTransform.sizeDelta.x, targetHeight);

            // Moving it to the last sibling draws it above the other children of its parent,
            // including a just-instantiated page if they share a parent.
            refreshRectTransform.transform.SetAsLastSibling();
            refreshRectTransform.gameObject.SetActive(true);

            yield return new WaitForSeconds(0.1f);

            refreshRectTransform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Linear interpolation between the two percentage bounds; with availableSpace 300, 40 and
        /// 80 give 120 and 240, and NextDouble in [0, 1) yields a height from 120 up to but not
        /// including 240.
        /// </summary>
        private float GetRandomRefreshHeight(float availableSpace)
        {
            var minPixelHeight = minLoadingHeightPercentage * availableSpace / 100f;
            var maxPixelHeight = maxLoadingHeightPercentage * availableSpace / 100f;

            return (float)(random.NextDouble() * (maxPixelHeight - minPixelHeight)) + minPixelHeight;
        }

        /// <summary>
        /// Builds the address map for the active scene's user; the same GameObject fields are
        /// shared between users, and the history address appears in all four maps.
        /// </summary>
        private void SetUpWebsiteDictionary()
        {
            // Read separately from SaveDataManager's user, which Awake uses to choose the default
            // address.
            var activeCharacter = Utils.DesktopExplorerUtils.GetCurrentUserForActiveScene();

            switch (activeCharacter)
            {
                case DEUser.Halibut:
                    websiteToAddressDict = new Dictionary<string, GameObject>
                    {
                        ["http://storytellerplus.com/about"] = storytellerWebpage,
                        ["http://helpusfind.com/021299mfs"] = helpUsFindWebpage,
                        ["http://cmaa.com/mainpage"] = cmaaWebpage,
                        ["http://panopticonjournal.com/061497-wa"] = panopticonJournalWebpage,
                        ["webSurfer://history"] = historyWebpage,
                        ["http://chainmailer.com/h4libut/inbox"] = chainmailerInboxHalibutWebpage,
                        ["http://thefiddler.com"] = fiddlerHalibut,
                        ["http://panopticonjournal.com/092197-wa"] = panopticonJournalEmmett,
                        ["http://questchart.com/directions/home-leilashouse"] = questchartHalToLeila,
                        ["http://questchart.com/directions/compoundroute-home-cmaa"] = questchartHalToCmaa
                    };
                    break;
                case DEUser.Maximus:
                    websiteToAddressDict = new Dictionary<string, GameObject>
                    {
                        ["http://fridgemagnets.com/posts/m4x1mus/06-07-96"] = fridgeMagnetsMaxPostPathWebpage,
                        ["http://fridgemagnets.com/posts/k4m4r3n4/10-17-96"] = fridgeMagnetsQuizPathWebpage,
                        ["http://gamebagels.com/guides/hazel82/point-system-theory"] = gameBagelsWormholeWebpage,
                        ["http://gamebagels.com/guides/hazel82/maze-secret-path"] = gameBagelsLostInTimeWebpage,
                        ["http://gamebagels.com/users/hazel82"] = gameBagelsHazelWebpage,
                        ["webSurfer://history"] = historyWebpage,
                        ["http://chainmailer.com/m4x1mus/inbox/page2"] = chainmailerInboxMaxWebpage,
                        ["http://thefiddler.com"] = fiddlerMax,
                        ["http://questchart.com/directions/home-renodt"] = questchartMaxToReno,
                        ["http://questchart.com/directions/home-divisionterrace"] = questchartMaxToBridge,
                        ["http://nextrooms.com/online-manual/quick-guide"] = nextRoomsManualQuickGuide,
                        ["http://nextrooms.com/online-manual/controls"] = nextRoomsManualControls,
                        ["http://nextrooms.com/online-manual/menu-bar"] = nextRoomsManualMenuBar,
                        ["http://nextrooms.com/online-manual/adding-roomies"] = nextRoomsManualRoomies,
                        ["http://nextrooms.com/online-manual/offline-mode"] = nextRoomsManualOffline
                    };
                    break;
                case DEUser.Admin:
                    websiteToAddressDict = new Dictionary<string, GameObject>
                    {
                        ["http://storytellerplus.com/about"] = storytellerWebpage,
                        ["webSurfer://history"] = historyWebpage,
                        ["http://chainmailer.com/esounder/inbox"] = chainmailerInboxAdminWebpage,
                        ["http://chainmailer.com/esounder/inbox/message/252"] = chainmailerAdminChr91Webpage,
                        ["http://chainmailer.com/esounder/inbox/message/254"] = chainmailerAdminChr92Webpage,
                        ["http://chainmailer.com/esounder/inbox/message/253"] = chainmailerAdminStp24Webpage,
                        ["http://thefiddler.com"] = fiddlerAdmin,
                        ["http://panopticonjournal.com/110696-ca"] = panopticonJournalSpiral,
                        ["http://dweebnation.com/youranswers"] = dweebnationYourAnswers,
                        ["http://dweebnation.com/question/restoring-a-corrupted-chronolog-file"] = dweebnationQuestionChronolog,
                        ["http://dweebnation.com/question/how-to-get-location-from-nextrooms-account"] = dweebnationQuestionNextRooms
                    };
                    break;
                case DEUser.Guppy:
                    websiteToAddressDict = new Dictionary<string, GameObject>
                    {
                        ["http://storytellerplus.com/about"] = storytellerWebpage,
                        ["webSurfer://history"] = historyWebpage,
                        ["http://nextsocial.com/chats/id/m4xl0v3l4c3"] = maxineChatWebpage
                    };
                    break;
                // Any other user, including the G variants accepted in Awake, throws here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void ConfigureDefaultState() {}

        /// <summary>
        /// Opens a second browser window, copies this window's software file onto it if one is set,
        /// gives it a localized title, then navigates it to this window's default address.
        /// </summary>
        public async void FileNewBrowserAction()
        {
            var newBrowserWindow = await WindowSpawnerController.SpawnWindow(new WindowRecipe(
                softwareType: DESoftwareType.Browser,
                filepath: "",
                spawningType: WindowSpawningType.OSDriven
            ));
            // The spawned Browser window is expected to carry a WebSurferController on the same
            // object; if it does not, the following calls on browserController throw.
            var browserController = newBrowserWindow.gameObject.GetComponent<WebSurferController>();
            if (SoftwareFile.HasValue)
            {
                browserController.ConfigureSoftwareFile(SoftwareFile.Value);
            }

            var windowTitle =
                await LocalizationUtils.GetLocalizedFileNamesString("filename_core_webSurfer", null);

            newBrowserWindow.SetupAndFocusWindow(windowTitle, DESoftwareType.Browser, "soft_WebSurfer");
            
            // DidNavigate loads the page in the new window and then runs its achievement check and
            // first-spawn finalization.
            await browserController.DidNavigate(defaultWebAddress);
        }

        public void FileRefreshAction()
        {
            BrowserRefresh();
        }

        public void GoBackAction()
        {
            navigationController.DidPressBackNavigationButton();
        }

        public void GoForwardAction()
        {
            navigationController.DidPressForwardNavigationButton();
        }

        /// <summary>
        /// Same capture-then-report pattern as BrowserSubmit, using the per-user default address as
        /// the homepage.
        /// </summary>
        public void GoToHomepageAction()
        {
            var previousWebsite = currentWebsite;

            ChangeWebpage(defaultWebAddress);

            navigationController.DidNavigateFrom(previousWebsite);
        }

        /// <summary>
        /// The history address maps to the history page in every user's dictionary.
        /// </summary>
        private void GoToHistoryAction()
        {
            var previousWebsite = currentWebsite;

            ChangeWebpage("webSurfer://history");

            navigationController.DidNavigateFrom(previousWebsite);
        }

        /// <summary>
        /// Merges visited addresses from the four persistence repositories and requires every entry
        /// of WebSurferAddresses.AllWebsiteAddresses to appear; if that list is empty, All returns
        /// true.
        /// </summary>
        public bool HasVisitedAllWebsites()
        {
            var allVisitedWebsites = new HashSet<string>();

            // Only entries whose hasBeenVisited flag is set count; a recorded but unvisited
            // address is ignored.
            allVisitedWebsites.UnionWith(CavePersistenceRepository.Instance.GetWebSurferHistory().Where(e => e.Value.hasBeenVisited).Select(e => e.Key));
            allVisitedWebsites.UnionWith(NextRoomsPersistenceRepository.Instance.GetWebSurferHistory().Where(e => e.Value.hasBeenVisited).Select(e => e.Key));
            allVisitedWebsites.UnionWith(TowerPersistenceRepository.Instance.GetWebSurferHistory().Where(e => e.Value.hasBeenVisited).Select(e => e.Key));
            allVisitedWebsites.UnionWith(GuppyPersistenceRepository.Instance.GetWebSurferHistory().Where(e => e.Value.hasBeenVisited).Select(e => e.Key));

            return WebSurferAddresses.AllWebsiteAddresses.All(websiteAddress =>
                allVisitedWebsites.Contains(websiteAddress));
        }

        /// <summary>
        /// Formats the input the way ChangeWebpage does, without changing the address bar text, so
        /// raw and formatted inputs are compared against the stored keys in the same form.
        /// </summary>
        public bool HasVisitedWebsite(string websiteAddress)
        {
            var addToHistory = websiteAddress != "webSurfer://history";
            var webUrl =  toolbarAddressBar.SetWebsiteAddressText(websiteAddress, addToHistory, skipSetAddressBarText:true);
            
            var allVisitedWebsites = new HashSet<string>();

            allVisitedWebsites.UnionWith(CavePersistenceRepository.Instance.GetWebSurferHistory()
                .Where(e => e.Value.hasBeenVisited)
                .Select(e => e.Key));

            allVisitedWebsites.UnionWith(NextRoomsPersistenceRepository.Instance.GetWebSurferHistory()
                .Where(e => e.Value.hasBeenVisited)
                .Select(e => e.Key));

            allVisitedWebsites.UnionWith(TowerPersistenceRepository.Instance.GetWebSurferHistory()
                .Where(e => e.Value.hasBeenVisited)
                .Select(e => e.Key));

            allVisitedWebsites.UnionWith(GuppyPersistenceRepository.Instance.GetWebSurferHistory()
                .Where(e => e.Value.hasBeenVisited)
                .Select(e => e.Key));

            // The comparison is exact, so it succeeds only if the stored key matches the formatted
            // address character for character.
            return allVisitedWebsites.Contains(webUrl);
        }

        /// <summary>
        /// Only turns off interaction on the toolbar and menu bar; the page content under
        /// contentArea is left as it is.
        /// </summary>
        public void DisableAllUI()
        {
            toolbarCanvasGroup.interactable = false;
            menuBarCanvasGroup.interactable = false;
        }
    }
}
