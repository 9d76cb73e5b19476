/*
 * Packages one notification or dialog request as an object and passes it to
 * DENotificationObserver.Instance.SendMessage through the nested Sender helpers. Each Sender
 * method fixes a DENotificationEventType: info, warning, blocking warning, blocking input, confirm
 * action, or warning with description arguments. It sets only the fields that kind uses and leaves
 * the rest at the constructor defaults. Every field is public and writable, so any code holding
 * the event can change it after construction. Each Sender call builds the event and hands it
 * straight to SendMessage, with no checks on the ids or callbacks.
 */
using System;
using System.Collections.Generic;
using Desktop;
using Program;
using UnityEngine;
using Windows;
using Object = UnityEngine.Object;


namespace Event
{
    public class DENotificationEvent : DEEvent
    {
 
        /// <summary>
        /// Callbacks for the confirm and decline choices. Only SendConfirmAction sets them; every
        /// other Sender leaves both null.
        /// </summary>
        public NotificationAction ConfirmAction;
        public NotificationAction DeclineAction;
        /// <summary>
        /// Window placement, defaulting to Centered with a zero offset, since default(Vector2) is
        /// (0,0). Only SendInfoAlert, SendWarning and SendWarningWithDescriptionPlaceholderArgs
        /// pass caller values through.
        /// </summary>
        public WindowSpawningType CustomSpawningType;
        public Vector2 CustomSpawningOffset;

        public string AlertDescriptionStringId;
        /// <summary>
        /// Placeholder arguments for the title and description strings. No Sender fills
        /// AlertTitleArguments, and only SendWarningWithDescriptionPlaceholderArgs fills
        /// AlertDescriptionArguments, so both are null otherwise.
        /// </summary>
        public IList<object> AlertTitleArguments;
        public DENotificationEventType NotificationEventType;
        public string AlertTitleStringId;
        public IList<object> AlertDescriptionArguments;
        /// <summary>
        /// Listener for a BlockingInput dialog, set only by SendBlockingInputDialog.
        /// </summary>
        public IDialogListener InputDialogListener;
        public bool IsSingleInstance;
        /// <summary>
        /// Button label string ids. They stay null unless SendConfirmAction is given them.
        /// </summary>
        public string ConfirmButtonStringId;
        public string DeclineButtonStringId;
        /// <summary>
        /// The constructor defaults this to AlertSprite.Warning. Only SendConfirmAction passes a
        /// caller-chosen sprite.
        /// </summary>
        public AlertSprite AlertSprite;

        /// <summary>
        /// Only the type, title id and description id are required; every other parameter has a
        /// default, so Sender methods can set just what their kind needs with named arguments. The
        /// description arguments parameter is named alertDescArguments, not
        /// alertDescriptionArguments.
        /// </summary>
        public DENotificationEvent(DENotificationEventType notificationEventType, string alertTitleStringId,
            string alertDescriptionStringId, string confirmButtonStringId = null, string declineButtonStringId = null,
            bool isSingleInstance = false, WindowSpawningType customSpawningType = WindowSpawningType.Centered, Vector2 customSpawningOffset = default(Vector2),  IList<object> alertTitleArguments = null, IList<object> alertDescArguments = null,
            NotificationAction confirmCallback = null, NotificationAction declineCallback = null, IDialogListener dialogListener = null, AlertSprite alertSprite = Desktop.AlertSprite.Warning) 
        {
            NotificationEventType = notificationEventType;
            AlertTitleStringId = alertTitleStringId;
            AlertDescriptionStringId = alertDescriptionStringId;
            AlertTitleArguments = alertTitleArguments;
            AlertDescriptionArguments = alertDescArguments;
            ConfirmAction = confirmCallback;
            DeclineAction = declineCallback;
            InputDialogListener = dialogListener;
            IsSingleInstance = isSingleInstance;
            DeclineButtonStringId = declineButtonStringId;
            ConfirmButtonStringId = confirmButtonStringId;
            CustomSpawningType = customSpawningType;
            CustomSpawningOffset = customSpawningOffset;
            AlertSprite = alertSprite;

        }

        /// <summary>
        /// Static entry points that build and send events. Callers use these rather than
        /// constructing DENotificationEvent and calling the observer themselves.
        /// </summary>
        public static class Sender
        {
            public static void SendInfoAlert(string alertTitleId, string alertDescriptionId, WindowSpawningType customSpawningType = WindowSpawningType.Centered, Vector2 customSpawningOffset = new Vector2(), bool isSingleInstance = false)
            {
                DENotificationObserver.Instance.SendMessage(new DENotificationEvent(DENotificationEventType.Info, alertTitleId, alertDescriptionId, isSingleInstance: isSingleInstance, customSpawningType: customSpawningType,  customSpawningOffset: customSpawningOffset));
            }

            public static void SendWarning(string alertTitleId, string alertDescriptionId, WindowSpawningType customSpawningType = WindowSpawningType.Centered, Vector2 customSpawningOffset = new Vector2(), bool isSingleInstance = false)
            {
                DENotificationObserver.Instance.SendMessage(new DENotificationEvent(DENotificationEventType.Warning, alertTitleId, alertDescriptionId, isSingleInstance: isSingleInstance, customSpawningType: customSpawningType, customSpawningOffset: customSpawningOffset));
            }

            public static void SendBlockingWarning(string alertTitleId, string alertDescriptionId, bool isSingleInstance = false)
            {
                // Uses the default Centered placement and zero offset, with no way to override
                // them.
                DENotificationObserver.Instance.SendMessage(new DENotificationEvent(DENotificationEventType.BlockingWarning, alertTitleId, alertDescriptionId, isSingleInstance: isSingleInstance));
            }

            public static void SendBlockingInputDialog(string dialogTitleId, string dialogDescriptionId, IDialogListener dialogListener, bool isSingleInstance = false)
            {
                // Carries the dialog listener, so a null listener produces a BlockingInput event
                // with InputDialogListener null.
                DENotificationObserver.Instance.SendMessage(new DENotificationEvent(DENotificationEventType.BlockingInput, dialogTitleId, dialogDescriptionId, isSingleInstance: isSingleInstance, dialogListener: dialogListener));
            }

            public static void SendConfirmAction(string alertTitleId, string alertDescriptionId, AlertSprite alertSprite, NotificationAction confirmCallback, NotificationAction declineCallback = null, string confirmButtonStringId = null, string declineButtonStringId = null, bool isSingleInstance = false)
            {
                // The button ids and isSingleInstance are passed by position before the named
                // arguments begin, so their order must keep matching the constructor's parameter
                // list.
                DENotificationObserver.Instance.SendMessage(new DENotificationEvent(DENotificationEventType.ConfirmAction, alertTitleId, alertDescriptionId, confirmButtonStringId, declineButtonStringId, isSingleInstance, alertSprite: alertSprite, confirmCallback: confirmCallback, declineCallback: declineCallback ));  
            }
            /// <summary>
            /// Same as SendWarning, but it also forwards descriptionArgs as the description's
            /// placeholder arguments.
            /// </summary>
            public static void SendWarningWithDescriptionPlaceholderArgs(string alertTitleId, string alertDescriptionId, IList<object> descriptionArgs, WindowSpawningType customSpawningType = WindowSpawningType.Centered, Vector2 customSpawningOffset = new Vector2(), bool isSingleInstance = false)
            {
                DENotificationObserver.Instance.SendMessage(new DENotificationEvent(DENotificationEventType.Warning, alertTitleId, alertDescriptionId, isSingleInstance: isSingleInstance,
                    customSpawningType: customSpawningType, customSpawningOffset: customSpawningOffset, alertDescArguments: descriptionArgs)); 
            }
        }
    }
}
