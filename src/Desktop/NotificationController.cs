/*
 * Turns two kinds of observer events into on-screen notifications: dialog windows for
 * DENotificationEvent and small spawned system notification objects for DESysNotificationEvent.
 * Awake creates the tracking dictionaries and subscribes to both observers, Start finds the tagged
 * layout transform that system notifications are parented under, and OnDestroy unsubscribes again.
 * Dialog events are localized first and then checked against singleInstanceNotifications, so a
 * repeat with the same type and title key shakes the open window instead of spawning another; each
 * dialog's dismiss callback later frees that key. System notifications are built from a per-type
 * template dictionary, and persistent ones are stored by id so a later dismiss event can find and
 * close them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Audio;
using Event;
using Models;
using OS;
using OS.Notifications;
using Program;
using Progress;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Utils;
using Windows;
using Object = UnityEngine.Object;

namespace Desktop
{
    /// <summary>
    /// Implements a synchronous subscriber for dialog events and an asynchronous one for system
    /// notification events, so the two ReceiveMessage overloads below are chosen by event type.
    /// </summary>
    public class NotificationController : SceneBootstrappable,IDEAsyncSubscriber<DESysNotificationEvent>, IDESubscriber<DENotificationEvent>
    {
        /// <summary>
        /// Icons handed to the dialogs; warningSprite also serves as the fallback for unknown
        /// AlertSprite values in the confirm dialog.
        /// </summary>
        [SerializeField] private Sprite shutdownSprite;
        [SerializeField] private Sprite warningSprite;
        [SerializeField] private Sprite infoSprite;

        /// <summary>
        /// Addressable prefab for one system notification; SpawnSystemNotification loads and
        /// instantiates it once per event.
        /// </summary>
        [SerializeField] private AssetReferenceT<GameObject>
            sysNotificationRef;

        /// <summary>
        /// Template per system notification type, supplying animator, icon and colors; a type with
        /// no entry is logged as an error and nothing is shown. Unity's own serializer cannot store
        /// a Dictionary, hence the Odin attribute.
        /// </summary>
        [SerializeField, OdinSerialize] private Dictionary<DESystemNotificationType, SystemNotificationSO>
            systemNotifications;

        /// <summary>
        /// Joins the event type and the title string id into the single-instance key, e.g. type
        /// Warning with title id "disk_full" gives "Warning~disk_full".
        /// </summary>
        private const string InstanceKeyDelimiter = "~";

        //these 2 dictionaries will contain single instance notifications and persistent notifications as well as track any active ones
        //single instance notifications are only allowed to have 1 instance alive at a time. to determine duplicates, the 2 key values are used.
        //sending a notification with the same type and with the same notification description will call it a duplicate notification.
        //persistent notifications get stored and allow for eventual removal by the system app controller.
        private Dictionary<string, WindowController> singleInstanceNotifications;
        /// <summary>
        /// Keyed by the event's NotificationId; a second persistent notification with the same id
        /// replaces the stored controller.
        /// </summary>
        private Dictionary<string, SystemNotificationController> persistentSysNotifications;

        //transform of the SystemNotificationLayout object that system notifications spawn into
        private Transform systemNotificationTransform;

        /// <summary>
        /// Only the Login and Desktop scenes bootstrap this controller; Initialize has no async
        /// work.
        /// </summary>
        public override DESceneType[] GetTargetScenes()
        {
            return new[] { DESceneType.Login, DESceneType.Desktop };
        }

        public override UniTask Initialize()
        {
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Shared across scenes so Awake can tell whether another controller already exists.
        /// </summary>
        private static NotificationController instance;

        private void Awake()
        {

            //clean instancing
            if (instance != null&& instance != this)
            {
                // Unity defers Destroy to the end of the frame, so a duplicate still runs the rest
                // of Awake; its OnDestroy then removes it from both observers.
                Destroy(gameObject);
            }
            else
            {
                instance = this;
            }

            // Created before subscribing so that any event delivered afterwards finds both
            // dictionaries ready.
            singleInstanceNotifications = new Dictionary<string, WindowController>();
            persistentSysNotifications = new Dictionary<string, SystemNotificationController>();

            //subscribe to event system
            DENotificationObserver.Instance.AddSubscriber(this);
            DESystemNotificationObserver.Instance.AddSubscriber(this);
        }

        private void Start()
        {
            //grab the SystemNotificationLayout transform from the scene
            GameObject sysNotifLayoutObject = GameObject.FindWithTag("SystemNotificationLayout");
            // When no object carries the tag, systemNotificationTransform stays null and new
            // system notifications are instantiated with that null parent.
            if (sysNotifLayoutObject != null)
            {
                systemNotificationTransform = sysNotifLayoutObject.GetComponent<Transform>();
            }
            else
            {
                Debug.LogError("NotificationController: SystemNotificationLayout not found");
            }
        }

        private void OnDestroy()
        {
            //unsubscribe
            DENotificationObserver.Instance.DeleteSubscriber(this);
            DESystemNotificationObserver.Instance.DeleteSubscriber(this);
        }

        //handlers for the different observer events

        private async Task<GameObject> SpawnSystemNotification()
        {
            // The prefab is loaded through Addressables on every call; the await suspends until
            // loading finishes before instantiating under the layout transform.
            var operation = Addressables.LoadAssetAsync<GameObject>(sysNotificationRef);

            GameObject windowPrefab = await operation.Task;
            return Instantiate(windowPrefab, systemNotificationTransform);
        }

        /// <summary>
        /// Declared async void, so callers such as SpawnNotification cannot await it and it returns
        /// to them at its first await. An empty title id falls back to the event type's name, e.g.
        /// an Info event with title id "" is titled "Info".
        /// </summary>
        public async void ReceiveMessage(DENotificationEvent notificationEvent)
        {
            //spawn any alert panel and assign its title and text then send to show alert panel
            //can only have 1 open at a time

            //perform an await on the title and description to have them be submitted. if blank just pull the preset enum you gave for the  notif
            string alertTitle = notificationEvent.AlertTitleStringId != ""
                ? await LocalizationUtils.GetLocalizedNotificationString(notificationEvent.AlertTitleStringId,
                    notificationEvent.AlertTitleArguments)
                : notificationEvent.NotificationEventType.ToString();

            // The description is always looked up, even when its id is empty, unlike the title
            // above.
            string alertDescription = await LocalizationUtils.GetLocalizedNotificationString(
                notificationEvent.AlertDescriptionStringId,
                notificationEvent.AlertDescriptionArguments);

            //for single instance notifications we use the string table key for the notif title and string type for the key
            //this is to allow multiple notifications of the same type to appear at once while disallowing notifications
            //of the same type having the same title 
            string notificationInstanceKey = $"{notificationEvent.NotificationEventType}{InstanceKeyDelimiter}{notificationEvent.AlertTitleStringId}";

            //if a single instance notification with this key is already open, focus it instead of spawning another
            if (notificationEvent.IsSingleInstance &&
                singleInstanceNotifications.TryGetValue(notificationInstanceKey, out var singletonWindow))
            {
                //shake and focus singleton notif
                singletonWindow.FocusWindow(false);
                // Plays the warning sound at volume 0.1; the strings just localized are discarded
                // and the open window keeps its old text.
                AudioController.PlayOneShot(FMODEvents.Instance.alertWarning, 0.1f);
                singletonWindow.ShakeWindow();
                // Nothing is spawned and the dictionary is left unchanged for a duplicate.
                return;
            }

            // Declared outside the switch because several cases assign them.
            WindowController window;
            WarningDialogController warningController;
            // A type not listed in these cases spawns nothing and registers no key.
            switch (notificationEvent.NotificationEventType)
            {
                // Warning and Info share one path and both show warningSprite.
                case DENotificationEventType.Warning:
                case DENotificationEventType.Info:
                    //non blocking alert panel with default ok button
                    DESoftwareType softwareType = notificationEvent.IsSingleInstance
                        ? DESoftwareType.WarningDialogSingleton
                        : DESoftwareType.WarningDialog;

                    // Only this branch honours the event's custom spawning type and offset; the
                    // blocking branches below always spawn centered with a zero offset.
                    WindowSpawningType customSpawningType = notificationEvent.CustomSpawningType;
                    Vector2 customSpawningOffset = notificationEvent.CustomSpawningOffset;
                    window = await WindowSpawnerController.SpawnWindow(new WindowRecipe(softwareType, notificationEvent.AlertTitleStringId, 
                        customSpawningType, customSpawningOffset, Vector2.zero, TaskbarTabType.User));
                    warningController = window.GetComponent<WarningDialogController>();
                    warningController.SetupWarningDialog(alertTitle, alertDescription, warningSprite);
                    window.SetupAndFocusWindow(alertTitle, DESoftwareType.WarningDialog, notificationEvent.AlertTitleStringId);

                    // Registering the key, telling the dialog its key and wiring OnDismiss go
                    // together: without the listener the key would remain after the window closed
                    // and every later identical event would try to focus that closed window.
                    if (notificationEvent.IsSingleInstance)
                    {
                        // The indexer overwrites rather than throws, since two identical events
                        // that both passed the check before either spawn finished reach this line
                        // with the same key.
                        singleInstanceNotifications[notificationInstanceKey] = window;
                        warningController.SetSingleInstanceKey(notificationInstanceKey);
                        warningController.OnDismiss.AddListener(OnNotificationDismissed);
                    }

                    break;
                // Used when every other control is unavailable to the user; spawned centered with
                // an empty title id and true as the last recipe argument.
                case DENotificationEventType.BlockingWarning:
                    //spawn the blocking alert panel. this is used for when the user loses access to all other buttons apart from an ok button
                    softwareType = DESoftwareType.BlockingWarningDialog;
                    window = await WindowSpawnerController.SpawnWindow(new WindowRecipe(softwareType,  "",
                        WindowSpawningType.Centered, Vector2.zero, Vector2.zero, TaskbarTabType.User, true));
                    warningController = window.GetComponent<WarningDialogController>();
                    warningController.SetupWarningDialog(alertTitle, alertDescription, warningSprite);
                    window.SetupAndFocusWindow(alertTitle, DESoftwareType.WarningDialog);

                    if (notificationEvent.IsSingleInstance)
                    {
                        singleInstanceNotifications[notificationInstanceKey] = window;
                        warningController.SetSingleInstanceKey(notificationInstanceKey);
                        warningController.OnDismiss.AddListener(OnNotificationDismissed);
                    }

                    break;
                // The input dialog gets the event's listener and the description; the title only
                // reaches the window frame through SetupAndFocusWindow.
                case DENotificationEventType.BlockingInput:
                    //spawn the blocking input panel. prompts user to input a username when creating a new user
                    softwareType = DESoftwareType.InputDialog;
                    window = await WindowSpawnerController.SpawnWindow(new WindowRecipe(softwareType,  "",
                        WindowSpawningType.Centered, Vector2.zero, Vector2.zero, TaskbarTabType.User, true));
                    var inputDialogController = window.GetComponent<InputDialogController>();
                    inputDialogController.InitializeAsUsernameDialog(notificationEvent.InputDialogListener, alertDescription);
                    window.SetupAndFocusWindow(alertTitle, DESoftwareType.InputDialog);
                    if (notificationEvent.IsSingleInstance)
                    {
                        singleInstanceNotifications[notificationInstanceKey] = window;
                        inputDialogController.SetSingleInstanceKey(notificationInstanceKey);
                        inputDialogController.OnDismiss.AddListener(OnNotificationDismissed);
                    }

                    break;
                // Two-button dialog whose buttons run the event's confirm and decline callbacks.
                case DENotificationEventType.ConfirmAction:
                    //spawn the 2 option alert panel. prompt user with a yes or no
                    softwareType = DESoftwareType.TwoButtonDialog;
                    var confirmWindow = await WindowSpawnerController.SpawnWindow(new WindowRecipe(softwareType, "",
                        WindowSpawningType.Centered, Vector2.zero, Vector2.zero, TaskbarTabType.User, true));

                    // Binds the event's Invoke method into a plain Action; a missing callback is
                    // passed on as null.
                    Action confirmAction = null;
                    if (notificationEvent.ConfirmAction != null)
                    {
                        confirmAction = notificationEvent.ConfirmAction.Invoke;
                    }

                    Action declineAction = null;
                    if (notificationEvent.DeclineAction != null)
                    {
                        declineAction = notificationEvent.DeclineAction.Invoke;
                    }

                    // Button labels stay null when their string id is null, empty or whitespace,
                    // and that null is handed to the dialog setup.
                    string confirmButtonText = null;
                    if (!notificationEvent.ConfirmButtonStringId.IsNullOrWhitespace())
                    {
                        confirmButtonText = await LocalizationUtils.GetLocalizedNotificationString(notificationEvent.ConfirmButtonStringId);
                    }

                    string declineButtonText = null;
                    if (!notificationEvent.DeclineButtonStringId.IsNullOrWhitespace())
                    {
                        declineButtonText = await LocalizationUtils.GetLocalizedNotificationString(notificationEvent.DeclineButtonStringId);
                    }


                    // Chooses the dialog icon, e.g. AlertSprite.Info shows infoSprite, while any
                    // value not listed falls back to warningSprite.
                    Sprite chosenSprite = notificationEvent.AlertSprite switch
                    {
                        AlertSprite.Shutdown => shutdownSprite,
                        AlertSprite.Warning => warningSprite,
                        AlertSprite.Info => infoSprite,
                        _ => warningSprite
                    };
                    
                    // Fully qualified because the controller type sits in the
                    // Windows.Notifications namespace.
                    var twoButtonDialogController = confirmWindow.GetComponent<Windows.Notifications.TwoButtonDialogController>();
                    twoButtonDialogController.SetupTwoButtonDialog(alertTitle, alertDescription,
                        confirmButtonText, declineButtonText, chosenSprite, confirmAction, declineAction);
                    if (notificationEvent.IsSingleInstance)
                    {
                        singleInstanceNotifications[notificationInstanceKey] = confirmWindow;
                        twoButtonDialogController.SetSingleInstanceKey(notificationInstanceKey);
                        twoButtonDialogController.OnDismiss.AddListener(OnNotificationDismissed);
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns a UniTask so the observer can await it, unlike the async void dialog overload.
        /// </summary>
        public async UniTask ReceiveMessage(DESysNotificationEvent sysNotificationEvent)
        {
            switch (sysNotificationEvent.EventType)
            {
                case DESystemNotificationEventType.SendNotification:
                    //check if we have a sys notification type stored
                    if (systemNotifications.TryGetValue(sysNotificationEvent.NotificationType, out var notificationTemplate))
                    {
                        // Localizes the description id with its arguments before anything is
                        // spawned.
                        string sysNotifText =
                            await LocalizationUtils.GetLocalizedNotificationString(sysNotificationEvent
                                .NotificationDescriptionStringId, sysNotificationEvent.AlertDescriptionArguments);
                        
                        
                        //for click action if any
                        Action clickCallbackAction = null;
                        // Only two notification types get a click action; every other type passes
                        // null.
                        if (sysNotificationEvent.NotificationType == DESystemNotificationType.WebsurferCacheUpdated)
                        {
                            // An async lambda assigned to Action runs as async void, so the click
                            // returns before the browser finishes opening.
                            clickCallbackAction = async () =>
                            {
                                WindowRecipe recipe = new WindowRecipe(DESoftwareType.Browser, "");
                                DEBrowser browser = new DEBrowser();
                                await browser.OpenFileAction(recipe);
                            };
                        }
                        else if (sysNotificationEvent.NotificationType == DESystemNotificationType.NewChronologEntry)
                        {
                            clickCallbackAction = async () =>
                            {
                                //Ensure Cutscene doesn't play when starting chronolog
                                if (!SaveDataManager.Instance.CheckIfAvailableChronologCutscene())
                                {
                                    string filePath = DESoftwareType.Chronolog.DefaultFilepath();
                                    var window = await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.Chronolog, filePath));
                                    SoftwareController softwareController = window.GetComponent<SoftwareController>();
                                    // ConfigureDefaultState runs only when the spawned window
                                    // carries a SoftwareController.
                                    softwareController?.ConfigureDefaultState();
                                }
                            };
                        }

                        // Spawning waits for the Addressables load, so the notification appears
                        // after both localization and loading have finished.
                        GameObject spawnedSysNotif = await SpawnSystemNotification();
                        SystemNotificationController systemNotificationController =
                            spawnedSysNotif.GetComponent<SystemNotificationController>();
                        systemNotificationController.ConfigureSystemNotification(
                            sysNotifText,
                            sysNotificationEvent.NotificationType,
                            notificationTemplate.NotificationAnimator,
                            notificationTemplate.NotificationIcon,
                            notificationTemplate.BackgroundColor,
                            notificationTemplate.UpperBorderColor,
                            notificationTemplate.LowerBorderColor,
                            sysNotificationEvent.IsPersistent,
                            sysNotificationEvent.IsAudioMuted,
                            clickCallbackAction);
                        // Non-persistent notifications are not stored, so a later dismiss event
                        // cannot find them.
                        if (sysNotificationEvent.IsPersistent)
                        {
                            persistentSysNotifications[sysNotificationEvent.NotificationId] =
                                systemNotificationController;
                        }
                    }
                    else
                    {
                        Debug.LogError(
                            $"No template found for System notification of type: {sysNotificationEvent.NotificationType}");
                    }

                    break;
                case DESystemNotificationEventType.DismissPersistentNotification:
                    // Looks up by DismissalNotificationId, which must match the NotificationId
                    // used when the notification was sent; an unknown id only logs an error.
                    if (persistentSysNotifications.TryGetValue(sysNotificationEvent.DismissalNotificationId,
                            out var notification))
                    {
                        notification.DismissSysNotification();
                    }
                    else
                    {
                        Debug.LogError("No persistent notification found for key: " +
                                       sysNotificationEvent.DismissalNotificationId);
                    }

                    break;
            }
        }

        //callback for when we get a notification dismissed or closed
        private void OnNotificationDismissed(string singletonKey)
        {
            singleInstanceNotifications.Remove(singletonKey);
        }

        /// <summary>
        /// Makes each test text distinct: the first call sends "test 1", the next "test 2", and so
        /// on.
        /// </summary>
        private int testCounter = 1;
        public void SpawnTestSysNotif(DESystemNotificationType notificationEventType)
        {
            // Goes through the event sender rather than calling ReceiveMessage directly, so it
            // follows the normal observer path.
            DESysNotificationEvent.Sender.SendSystemNotification(notificationEventType,$"test {testCounter}", true, null);
            testCounter++;
        }

        public void SpawnNotification(DENotificationEventType notificationEventType, bool isSingleInstance)
        {
            // Calls the dialog handler directly with an empty title id, so the title falls back to
            // the type name and the key becomes e.g. "Warning~"; repeated single-instance tests of
            // one type therefore collide.
            ReceiveMessage(new DENotificationEvent(notificationEventType, "", "test description", null,null, isSingleInstance));
        }
    }
}
