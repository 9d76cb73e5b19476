/*
 * Builds Pizarro dialogue requests and publishes them through the DEPizarroObserver instance. Each
 * Sender method picks an event type and routes its arguments through one of the private
 * constructor overloads, all of which end in the ten-argument constructor that assigns every
 * field. Subscribers read those fields for which dialogue to show, its animation and mode, where
 * its window spawns and with what offset, and whether it can be skipped or replied to.
 */
using Program;
using Windows;

namespace Event
{
    public class DEPizarroEvent : DEEvent
    {
        public string DialogueId;
        public DEPizarroEventType EventType;
        public bool IsUnskippable;
        public bool IsSystemTip;
        public DEPizarroAnimation PizarroAnimation;
        public DEPizarroMode PizarroMode;
        public WindowSpawningType WindowSpawningType;
        public UnityEngine.Vector2 ScreenPositionOffset;
        public bool DisableReplyButton;
        public bool ShouldSpawnCopy;

        /// <summary>
        /// Chosen whenever a call passes exactly type, id and animation: C# prefers this overload
        /// over the next one because it needs no defaulted parameters. So SendDebugMessageEvent and
        /// SendDebugTriggerAnimation get WindowPositionConstants.PizarroDefaultPos as their offset,
        /// while the simple and blocking senders get a zero vector.
        /// </summary>
        private DEPizarroEvent(DEPizarroEventType type, string dialogueId, DEPizarroAnimation animation = DEPizarroAnimation.None)
            : this(type, dialogueId, animation, DEPizarroMode.Default, WindowSpawningType.BottomRight, Windows.WindowPositionConstants.PizarroDefaultPos, false, false, false,false) { }

        /// <summary>
        /// Serves the simple and blocking message senders; the offset defaults to a zero vector and
        /// IsUnskippable is always false on this path.
        /// </summary>
        private DEPizarroEvent(DEPizarroEventType type, string dialogueId, DEPizarroAnimation animation = DEPizarroAnimation.None, WindowSpawningType windowSpawningType = WindowSpawningType.BottomRight, UnityEngine.Vector2 screenPositionOffset = new UnityEngine.Vector2(), bool isSystemTip = false, bool shouldSpawnCopy = false)
            : this(type, dialogueId, animation, DEPizarroMode.Default, windowSpawningType, screenPositionOffset, false, isSystemTip, false,shouldSpawnCopy) { }


        /// <summary>
        /// With no caller-supplied dialogue, the event falls back to the generic hint pushback id,
        /// spawned bottom right with a zero offset.
        /// </summary>
        private DEPizarroEvent(DEPizarroEventType type)
           : this(type, StringConstants.PizarroConstants.GenericHintPushback, DEPizarroAnimation.None, DEPizarroMode.Default, WindowSpawningType.BottomRight, new UnityEngine.Vector2(), false) { }

         private DEPizarroEvent(DEPizarroEventType type, string dialogueId, WindowSpawningType windowSpawningType, UnityEngine.Vector2 screenPosition, bool isUnskippable, DEPizarroAnimation animation = DEPizarroAnimation.None, DEPizarroMode mode = DEPizarroMode.Default)
            : this(type, dialogueId, animation, mode, windowSpawningType, screenPosition, isUnskippable) { }

        /// <summary>
        /// The only constructor that writes fields; every other overload chains here, so a new
        /// field must be added here and threaded through each chain, or it keeps its default value.
        /// </summary>
        private DEPizarroEvent(DEPizarroEventType type, string dialogueId, DEPizarroAnimation animation, DEPizarroMode pizarroMode,
            WindowSpawningType windowSpawningType, UnityEngine.Vector2 screenPosition, bool isUnskippable, bool isSystemTip = false, bool disableReplyButton = false, bool shouldSpawnCopy = false)
        {
            EventType = type;
            DialogueId = dialogueId;
            PizarroAnimation = animation;
            PizarroMode = pizarroMode;
            WindowSpawningType = windowSpawningType;
            ScreenPositionOffset = screenPosition;
            IsUnskippable = isUnskippable;
            IsSystemTip = isSystemTip;
            DisableReplyButton = disableReplyButton;
            ShouldSpawnCopy = shouldSpawnCopy;
        }

        //Sender object class - use this class to notify all subscribers about a new received signal.
        //To use, call DEPizarroEvent.Sender.NotifyNameOfSignalReceived
        public static class Sender
        {
            public static void SendSimpleMessageEvent(string dialogueId, DEPizarroAnimation animation, bool isSystemTip = false)
            {
                // Six arguments ending in a bool resolve to the second overload, where that bool
                // lands in isSystemTip.
                DEPizarroObserver.Instance.SendMessage(new DEPizarroEvent(DEPizarroEventType.SimpleMessage, dialogueId, animation, WindowSpawningType.BottomRight, new UnityEngine.Vector2(), isSystemTip));
            }

            public static void SendSimpleMessageEventWithCustomPosition(string dialogueId, DEPizarroAnimation animation, WindowSpawningType windowSpawningType, UnityEngine.Vector2 screenPositionOffset)
            {
                DEPizarroObserver.Instance.SendMessage(new DEPizarroEvent(DEPizarroEventType.SimpleMessage, dialogueId, animation, windowSpawningType, screenPositionOffset, false));
            }

            public static void SendBlockingMessageEvent(string dialogueId, DEPizarroAnimation animation, bool shouldSpawnCopy = false)
            {
                DEPizarroObserver.Instance.SendMessage(new DEPizarroEvent(DEPizarroEventType.BlockingMessage, dialogueId, animation,WindowSpawningType.BottomRight, new UnityEngine.Vector2(), false, shouldSpawnCopy));
            }

            /// <summary>
            /// This overload cannot pass an offset, so the chosen spawn type is used with a zero
            /// offset and no copy.
            /// </summary>
            public static void SendBlockingMessageEvent(string dialogueId, DEPizarroAnimation animation, WindowSpawningType customSpawnType)
            {
                DEPizarroObserver.Instance.SendMessage(new DEPizarroEvent(DEPizarroEventType.BlockingMessage, dialogueId, animation, customSpawnType));
            }
            
            public static void SendDebugMessageEvent(string message, DEPizarroAnimation animation)
            {
                DEPizarroObserver.Instance.SendMessage(new DEPizarroEvent(DEPizarroEventType.DebugMessage, message, animation));
            }
            
            public static void SendTriggerAvailablePizarroMessage()
            {
                DEPizarroObserver.Instance.SendMessage(new DEPizarroEvent(DEPizarroEventType.TriggerAvailablePizarroMessage));
            }

            /// <summary>
            /// The only sender that can set the mode, make the message unskippable or disable the
            /// reply button; it never marks the message as a system tip.
            /// </summary>
            public static void SendCutsceneMessageEvent(string dialogueId, WindowSpawningType windowSpawningType, UnityEngine.Vector2 screenPosition, DEPizarroAnimation animation, DEPizarroMode mode, bool isUnskippable, bool disableReplyButton, bool shouldSpawnCopy = false)
            {
                DEPizarroObserver.Instance.SendMessage(new DEPizarroEvent(DEPizarroEventType.CutsceneMessage, dialogueId, animation, mode, windowSpawningType, screenPosition, isUnskippable, false, disableReplyButton,shouldSpawnCopy));
            }

            public static void SendDebugTriggerAnimation(DEPizarroAnimation animation)
            {
                // Carries an empty dialogue id; only the animation is supplied.
                DEPizarroObserver.Instance.SendMessage(new DEPizarroEvent(DEPizarroEventType.DebugTriggerAnimation, "",animation));
            }
        }
    }
}
