/*
 * A mall-scene message sent to DEMallObserver.Instance; the constructor is private, so Sender is
 * the only way to build one. Each Sender method sets a MallEventType and fills only the properties
 * that type uses. The rest keep defaults such as null, DEScene.IntroSequence, DERoomie.None and
 * DENextRoomSection.None, so a handler has to choose which properties to read by Type.
 * Conversation events copy ConversationId from the dialogue's dialogueId. Several events put a
 * fixed label or an empty string in InteractableID instead of an interactable id.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using Cysharp.Threading.Tasks;
using Models.NextRooms;
using OS;
using Program.NextRooms.Roomies;
using Program.NextRooms.Scene;


namespace Event.NextRooms
{
    public class DEMallEvent : DEEvent
    {
        
        public string InteractableID { get; private set; }
        public MallEventType Type { get; private set; }
        /// <summary>
        /// Pairs of a text id and its placeholder arguments. This stays null unless
        /// SendConversationEvent or FinishConversation is given replacements.
        /// </summary>
        public List<(string textId, IList<object> args)> Replacements { get; private set; }
        public MallConversationEndCallback MallConversationEndCallback { get; private set; }
        public ICinemachineCamera ActiveCamera { get; private set; }
        public CinemachineBrain CinemachineBrain { get; private set; }
        /// <summary>
        /// Defaults to DEScene.IntroSequence. Only SendNextRoomSceneLoadedEvent passes a
        /// caller-chosen scene.
        /// </summary>
        public DEScene MallScene { get; private set; }
        public DENextRoomSection NextRoomSection { get; private set; }
        public string MallSceneSpawnPoint { get; private set; }
        public DERoomie Roomie { get; private set; }
        public string ConversationId { get; private set; }
        public bool UseLoadingScreen { get; private set; }
        public bool IsNotification { get; private set; }
        public DENextRoomsDialogue NextRoomsDialogue { get; private set; }
        /// <summary>
        /// Actions keyed by dialogue. These come only from SendConversationEvent and
        /// FinishConversation.
        /// </summary>
        public Dictionary<DENextRoomsDialogue, Action> DialogueBindings { get; private set; }
        /// <summary>
        /// ReEnableMovement defaults to true and SetNavigationButtonVisibility defaults to false in
        /// the constructor, but SendEndConversationEvent defaults the latter to true.
        /// </summary>
        public bool ReEnableMovement { get; private set; }
        public bool SetNavigationButtonVisibility { get; private set; }
        /// <summary>
        /// Some parameter names differ from the properties they fill: cameraBrain fills
        /// CinemachineBrain, callback fills MallConversationEndCallback, and mallSceneSpawningPoint
        /// fills MallSceneSpawnPoint.
        /// </summary>
        private DEMallEvent(MallEventType type, string interactableID, List<(string textId, IList<object> args)> replacements = null, ICinemachineCamera activeCamera = null, 
            CinemachineBrain cameraBrain = null, DENextRoomsDialogue nextRoomsDialogue = null, Dictionary<DENextRoomsDialogue, Action> dialogueBindings = null,
            MallConversationEndCallback callback = null, DEScene mallScene = DEScene.IntroSequence, string mallSceneSpawningPoint = null, DERoomie roomie = DERoomie.None,
            DENextRoomSection nextRoomSection = DENextRoomSection.None, string conversationId = null, bool useLoadingScreen = false, bool isNotification = false, bool reEnableMovement = true, bool setNavigationButtonVisibility = false)
        {
            Type = type;
            InteractableID = interactableID;
            Replacements = replacements;
            MallConversationEndCallback = callback;
            ActiveCamera = activeCamera;
            CinemachineBrain = cameraBrain;
            MallScene = mallScene;
            NextRoomsDialogue = nextRoomsDialogue;
            MallSceneSpawnPoint = mallSceneSpawningPoint;
            DialogueBindings = dialogueBindings;
            Roomie = roomie;
            ConversationId = conversationId;
            NextRoomSection = nextRoomSection;
            UseLoadingScreen = useLoadingScreen;
            IsNotification = isNotification;
            ReEnableMovement = reEnableMovement;
            SetNavigationButtonVisibility = setNavigationButtonVisibility;
        }

        public static class Sender
        {
            public static void SendInteractionEvent(string interactableID)
            {
                DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.Interaction, interactableID));
            }
            
            public static void SendNextRoomSceneLoadedEvent(string interactableID, DEScene nextRoomsScene, string mallSceneSpawningPoint = null, bool useLoadingScreen = false)
            {
                DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.SceneLoaded, interactableID, mallScene: nextRoomsScene, mallSceneSpawningPoint: mallSceneSpawningPoint, useLoadingScreen:useLoadingScreen));
            }
            
            public static void SendNextRoomUnlockRoomieEvent(DERoomie roomie)
            {
                // Stores the literal "UnlockRoomie" as InteractableID rather than an interactable
                // id.
                DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.UnlockRoomie, "UnlockRoomie", roomie: roomie));
            }
            
            public static void SendNextRoomAddVisitedSection(DENextRoomSection nextRoomSection)
            {
                // Stores the literal "NextRoomSectionVisited" as InteractableID, alongside the
                // visited section.
                DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.NextRoomSectionVisited, "NextRoomSectionVisited", nextRoomSection:nextRoomSection));
            }
            
            /// <summary>
            /// Passes null by position for the camera and brain to reach the dialogue and bindings
            /// slots. ConversationId is read from nextRoomsDialogue.dialogueId. InteractableID
            /// defaults to an empty string.
            /// </summary>
            public static void SendConversationEvent(DENextRoomsDialogue nextRoomsDialogue, Dictionary<DENextRoomsDialogue, Action> dialogueBindings = null, 
                List<(string textId, IList<object> args)> replacements = null, MallConversationEndCallback endConversationCallback = null, bool isNotification = false, string interactableID = "", DERoomie roomie = DERoomie.None)
                => DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.StartConversation, interactableID, replacements, null, null, nextRoomsDialogue, dialogueBindings, endConversationCallback, roomie: roomie, conversationId: nextRoomsDialogue.dialogueId, isNotification: isNotification));

            public static void SendCameraSwitchEvent(ICinemachineCamera camera, CinemachineBrain cinemachineBrain)
            {
                // Positional call: an empty interactable id, null replacements, then the camera
                // and the brain.
                DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.CameraSwitch, "", null, camera, cinemachineBrain));
            }

            public static void SendEndConversationEvent(bool reEnableMovement = true, bool setNavigationButtonVisibility = true)
            {
                // Both flags are forwarded, so by default movement is re-enabled and the
                // navigation button visibility flag is true.
                DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.EndConversation, "", reEnableMovement: reEnableMovement, setNavigationButtonVisibility: setNavigationButtonVisibility ));
            }

            public static void SendSetNavigationButtonVisibilityEvent(bool setNavigationButtonVisibility)
            {
                DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.SetNavigationButtonVisibility, "", setNavigationButtonVisibility: setNavigationButtonVisibility));
            }

            public static void SendUnlockedFloorNavigationEvent()
            {
                DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.UnlockedFloorNavigation, ""));
            }

            public static void SendHasLoggedInEvent()
            {
                DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.HasLoggedIn, ""));
            }

            public static void UnlockConversation(DERoomie roomie, string conversationId, MallConversationEndCallback endConversationCallback = null)
            {
                // Carries the end callback without any dialogue object. Passing
                // mallSceneSpawningPoint as null only repeats the default.
                DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.UnlockConversation, "",  mallSceneSpawningPoint:null, roomie:roomie, conversationId:conversationId , callback: endConversationCallback ));
            }
            
            public static void FinishConversation(DERoomie roomie, DENextRoomsDialogue nextRoomsDialogue, Dictionary<DENextRoomsDialogue, Action> dialogueBindings = null, List<(string textId, IList<object> args)> replacements = null)
            {
                // Mirrors SendConversationEvent with type FinishConversation. It has no end
                // callback, notification flag or caller-supplied interactable id.
                DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.FinishConversation, "", replacements, nextRoomsDialogue: nextRoomsDialogue, dialogueBindings: dialogueBindings,roomie:roomie, conversationId: nextRoomsDialogue.dialogueId));
            }
            
            public static void SendNextRoomFinishLoadingScene(DENextRoomSection nextRoomSection)
            {
                DEMallObserver.Instance.SendMessage(new DEMallEvent(MallEventType.FinishLoadingScene, "", nextRoomSection:nextRoomSection));
            }
        }
    }
}
