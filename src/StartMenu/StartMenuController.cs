/*
 * Runs the start menu panel. It wires the fixed buttons and inspector-assigned program rows to
 * open software, and adds rows to the programs submenu based on saved installed software and the
 * current user. Row checks run once in Start and again on every ProgramInstalled OS event;
 * currentPrograms and pendingPrograms keep each software type from being added twice. Opening
 * software spawns a window asynchronously, configures and focuses it, then dismisses the menu. Log
 * off and shut down save the session, clear the current user while remembering it as last login,
 * and load another scene; showcase builds only show a warning. The theme colors the background and
 * divider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using DEInput;
using UnityEngine;
using Utils;
using Windows;
using Event;
using Progress;
using OS;
using OS.Daemon;
using Program;
using Sirenix.OdinInspector;
using SODefinitions;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SODefinitions.Themes;
using Progress.SaveData.Tower;
using TMPro;

namespace StartMenu
{
    public class StartMenuController : SerializedMonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>, IDESubscriber<DEOSEvent>
    {
       [SerializeField]
        private Image backgroundImage;
        
        [SerializeField]
        private Image dividerImage;

        [SerializeField]
        private Button shutDownButton;
      
        [SerializeField]
        private Button logOffButton;
        
        [SerializeField]
        private Button settingsButton;

        [SerializeField]
        private Button chronologButton;
        
        [SerializeField]
        private Button documentsButton;
        
        [SerializeField]
        private StartMenuRowController programsDrawerController;

        /// <summary>
        /// Button and software pairs set in the inspector. Start assigns this same list object to
        /// currentPrograms, so rows added at runtime are appended to it.
        /// </summary>
        [SerializeField]
        private List<(Button, DESoftwareType)> defaultProgramRows;
        
        [SerializeField]
        private GameObject programsDrawer;
        
        [SerializeField]
        private VerticalLayoutGroup programsSubmenuLayout;
        
        /// <summary>
        /// Types whose row creation has begun. currentPrograms only gets its entry after the
        /// localization await, so this set is what blocks a second concurrent AddProgramRow for the
        /// same type. Entries are never removed.
        /// </summary>
        private readonly HashSet<DESoftwareType> pendingPrograms = new();
        
        [SerializeField]
        private List<StartMenuSoftwareSO> unlockableStartMenuRows;

        [SerializeField]
        private GameObject listMenuRowPrefab;

        [SerializeField]
        private TMP_Text verticalBarText;

        private ThemeHandler themeHandler;

        private string currentUserText; 
        
        private List<(Button, DESoftwareType)> currentPrograms;

        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();

            // Subscribed to OS events from Awake until OnDestroy.
            DEOSObserver.Instance.AddSubscriber(this);
        }

        private async void Start()
        {
            // The drawer stays hidden until the programs row's enter action shows it.
            programsDrawer.gameObject.SetActive(false);
            currentPrograms = defaultProgramRows;

            // Only inspector rows get click listeners here; added rows get theirs through the
            // event built in AddProgramRow.
            foreach (var programRow in currentPrograms)
            {
                programRow.Item1.onClick.AddListener(() =>
                {
                    OpenSoftware(programRow.Item2);
                });
            }

            // The fixed buttons below are wired only after this check has finished.
            await CheckForInstalledSoftware();

            shutDownButton.onClick.AddListener(ShutDown);
            logOffButton.onClick.AddListener(LogOff);
            settingsButton.onClick.AddListener(() => OpenSoftware(DESoftwareType.Settings, settingsButton.gameObject));
            chronologButton.onClick.AddListener(CheckChronologForCutscenes);
            documentsButton.onClick.AddListener(() => OpenSoftware(DESoftwareType.FileExplorer, documentsButton.gameObject));

            programsDrawerController.SetEnterAction(() => programsDrawer.SetActive(true));
            programsDrawerController.SetExitAction(() => programsDrawer.SetActive(false));
        }

        public void PreConfigUserText(string userText)
        {
            verticalBarText.text = userText;
        }

        public async void ReceiveMessage(DEOSEvent osEvent)
        {
            // Other OS event types are ignored.
            if (osEvent.OSEventType == DEOSEventType.ProgramInstalled)
            {
                await CheckForInstalledSoftware();
            }
        }

        private async UniTask CheckForInstalledSoftware()
        {
            var installedSoftware = SaveDataManager.Instance.GetSoftwareInstalled();
            
            // ColorLens needs only to be installed. Terminal depends only on the user, not on
            // installation. SlowSpace and MineSniffer need CopperBox installed and one of three
            // listed users.
            if(installedSoftware.Contains(DESoftwareType.ColorLens))
            {
                await AddProgramRow(DESoftwareType.ColorLens);
            }

            var currentUser = SaveDataManager.Instance.GetCurrentUser();
            if (currentUser == DEUser.ShowcaseDemoUser || currentUser == DEUser.Admin)
            {
                await AddProgramRow(DESoftwareType.Terminal);
            }

            if (SaveDataManager.Instance.GetSoftwareInstalled().Contains(DESoftwareType.CopperBox))
            {
                currentUser = SaveDataManager.Instance.GetCurrentUser();
                if (currentUser == DEUser.Admin || currentUser == DEUser.Maximus || currentUser == DEUser.Halibut)
                {
                    await AddProgramRow(DESoftwareType.SlowSpace);
                    await AddProgramRow(DESoftwareType.MineSniffer);
                }
            }
        }

        private async UniTask AddProgramRow(DESoftwareType software)
        {
            // A type already in the list, including inspector rows, is skipped.
            if (currentPrograms.Any(p => p.Item2 == software))
                return;
    
            // HashSet.Add returns false when the type is already pending.
            if (!pendingPrograms.Add(software))
                return;
    
            // First throws InvalidOperationException if no unlockable row entry has this type.
            var softwareSO = unlockableStartMenuRows.First(x => x.Type == software);
            var programSubmenuRow = Instantiate(listMenuRowPrefab, programsSubmenuLayout.transform);
            var programListRowController = programSubmenuRow.GetComponent<ListMenuRowController>();
            var pointerHandler = programSubmenuRow.GetComponent<ChildPointerHandler>();
            pointerHandler.parentController = programsDrawerController;
            var openSoftwareEvent = new UnityEvent();
            openSoftwareEvent.AddListener(() => OpenSoftware(software));
            // The row already exists in the layout during this await, but it is not yet in
            // currentPrograms.
            var text = await LocalizationUtils.GetLocalizedSoftwareString(softwareSO.TitleLocKey);
            programListRowController.SetupListMenuButton(text, openSoftwareEvent, false, softwareSO.IconSprite, null);
            var programButton = programSubmenuRow.GetComponent<Button>();
            currentPrograms.Add((programButton, software));
        }

        private void OnDestroy()
        {
            DEOSObserver.Instance.DeleteSubscriber(this);
            themeHandler.Cleanup();
        }

        public void Dismiss()
        {
            // The drawer is closed with the menu so that it starts hidden the next time the menu
            // opens.
            programsDrawer.SetActive(false);
            gameObject.SetActive(false);
        }

        private void LogOff()
        {
            // Showcase builds never log off; they only warn and close the menu.
            if (BuildType.IsShowcase)
            {
                DENotificationEvent.Sender.SendWarning(
                    "DemoLogoutTitle",
                    "DemoLogoutBody",
                    WindowSpawningType.Centered,
                    Vector2.zero,
                    false
                );
                InputController.Instance.DismissStartMenu();
                return;
            }

            // While the Guppy chapter is enabled, logging off is refused with a warning.
            if (GuppyPersistenceRepository.Instance.GetGuppyChapterEnabled())
            {
                DENotificationEvent.Sender.SendWarning(
                    "GenericAlertTitle",
                    "GuppyLogOffNotAllowedBody",
                    WindowSpawningType.Centered,
                    Vector2.zero,
                    false
                );
                
                InputController.Instance.DismissStartMenu();
                
                return;
            }

            SessionController.Instance.WriteSession();
            AudioController.Instance.HandleUserLogOff(DEUser.NotSet);
            DaemonSystemDataController.CaptureIncrementData(DEDaemonMetric.TimesLoggedOff);
            // The LogOff event is broadcast while the current user is still set; the user is
            // cleared below.
            DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.LogOff, DEOSFileOperationType.Unknown));

            // The user is read before clearing so it can be stored as the last login.
            var oldUser = SaveDataManager.Instance.GetCurrentUser();
            SaveDataManager.Instance.SetCurrentUser(DEUser.NotSet);
            SaveDataManager.Instance.SetLastLoginUser(oldUser);
            AudioController.PlayOneShot(FMODEvents.Instance.nextOsLogOff);
            DESceneUtils.LoadScene(DEScene.Login);
        }

        public void ShutDown()
        {
            if (BuildType.IsShowcase)
            {
                DENotificationEvent.Sender.SendWarning(
                    "DemoLogoutTitle", 
                    "DemoLogoutBody", 
                    WindowSpawningType.Centered,
                    Vector2.zero,
                    false
                );
                InputController.Instance.DismissStartMenu();
                return;
            }

            // The menu closes before the confirmation appears; the actual shutdown happens only if
            // ConfirmShutDown is invoked through the notification action.
            InputController.Instance.DismissStartMenu();
            
            DENotificationEvent.Sender.SendConfirmAction(
                "ShutdownAlertTitle", 
                "ShutdownAlertBody", 
                Desktop.AlertSprite.Shutdown,
                new NotificationAction(ConfirmShutDown)
            );
        }

        private void CheckChronologForCutscenes()
        {
            // When a chronolog cutscene is available, the software is not opened from here; the
            // menu is dismissed either way.
            if (!SaveDataManager.Instance.CheckIfAvailableChronologCutscene())
            {
                OpenSoftware(DESoftwareType.Chronolog, chronologButton.gameObject);
            }
            
            InputController.Instance.DismissStartMenu();
        }

        private async void OpenSoftware(DESoftwareType software, GameObject rowControllerObject = null)
        {
            // Settings opens centered; every other type spawns from the start menu's origin.
            var windowSpawningType = software == DESoftwareType.Settings 
                ? WindowSpawningType.Centered
                : WindowSpawningType.StartMenuOrigin;
    
            var recipe = new WindowRecipe(software, software.DefaultFilepath(), windowSpawningType);
            var windowObject = await WindowSpawnerController.SpawnWindow(recipe);
    
            var windowController = windowObject.GetComponent<WindowController>();
            var softwareController = windowObject.GetComponent<SoftwareController>();
            softwareController?.ConfigureDefaultState();
            
            windowController.SetSoftwareController(softwareController);
            windowController.FocusWindow();
            
            // Only the settings, documents and chronolog buttons pass their object, and each must
            // carry a StartMenuRowController.
            if (rowControllerObject)
            {
                rowControllerObject.GetComponent<StartMenuRowController>().OnRowClicked();
            }

            InputController.Instance.DismissStartMenu();
        }
        
        /// <summary>
        /// Unlike log off, this stops all sound, sends no LogOff event and loads the title screen
        /// instead of the login scene.
        /// </summary>
        private void ConfirmShutDown()
        {
            SessionController.Instance.WriteSession();
            AudioController.Instance.StopAllSound();

            var oldUser = SaveDataManager.Instance.GetCurrentUser();
            SaveDataManager.Instance.SetCurrentUser(DEUser.NotSet);
            SaveDataManager.Instance.SetLastLoginUser(oldUser);
            DESceneUtils.LoadScene(DEScene.TitleScreen);
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {           
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            backgroundImage.color = deTheme.DefaultBg;
            dividerImage.color = deTheme.SecondarySeparator;
        }
    }
}
