/*
 * Describes operating-system-level happenings such as file opens, renames, reloads, window spawns
 * and clock changes as DEOSEvent objects with get-only properties. Every constructor funnels into
 * one private full constructor that fills all twelve properties, so whatever a caller does not
 * supply falls back to Unknown, null, DateTime.MinValue, false or the default path. The nested
 * Sender is the usual entry point: each helper picks the event type and payload, builds the event
 * and posts it through the single DEOSObserver instance. Events are told apart by OSEventType and,
 * for reload and regeneration events, also by FileOperationType.
 */
using System;
using System.Collections.Generic;
using Models;
using Program;
using UnityEngine.UI;
using Windows;

namespace Event {
    public class DEOSEvent : DEEvent{
        /// <summary>
        /// Each helper fixes the event type and which payload properties get filled, so calling
        /// code need not pick constructor arguments.
        /// </summary>
        public static class Sender {
            public static void SendFileOpenedEvent(DEFileData fileData) {
                // Observers receive FileOpened before the track trigger event is sent, and this is
                // the only helper that sends two events.
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileOpened, fileData));
                DETrackTriggerEvent.Sender.SendTrackTriggerEvent();
            }
            
            /// <summary>
            /// This helper and the others that pass only an event type carry no payload: FileData
            /// is null, DateTime is DateTime.MinValue and both flags are false.
            /// </summary>
            public static void SendProgressEvaluationEvent() {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ProgressEval));
            }
            
            public static void SendStartCountdown() {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.StartCountDown));
            }
            
            public static void SendScreenSaverActivated() {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ScreenSaverActivated));
            }
            
            public static void SendOSBootstrappedEvent() {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.OSBootstrapped));
            }
            
            /// <summary>
            /// Uses the same payload shape as SendFileOpenedEvent but a different event type, and
            /// it sends no track trigger.
            /// </summary>
            public static void SendFileClickedEvent(DEFileData fileData) {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ClickedOnFile, fileData));
            }
            
            public static void SendClickedOnPizarroLightbulbEvent() {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ClickedOnPizarroLightbulb));
            }

            public static void SendDidRejectPizarroDialogueEvent() {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.RejectedPizarroDialogue));
            }
            
            /// <summary>
            /// The only helper that fills WindowController and SoftwareType; when no software type
            /// is given, the event reports DESoftwareType.Unknown.
            /// </summary>
            public static void SendWindowSpawnedEvent(WindowController windowController, DESoftwareType softwareType = DESoftwareType.Unknown) {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.WindowSpawned, softwareType, null, null, null, DEOSFileOperationType.Unknown, windowController, DateTime.MinValue));
            }

            /// <summary>
            /// Carries only the renamed file, so OriginalFileData stays null.
            /// </summary>
            public static void SendFileRenamedEvent(DEFileData fileData) {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileRenamed, DESoftwareType.Unknown, fileData, null, null, DEOSFileOperationType.Unknown, windowController: null, dateTime: DateTime.MinValue));
            }
            
            /// <summary>
            /// The new copy goes into FileData and the source file into OriginalFileData, and no
            /// other helper sets OriginalFileData.
            /// </summary>
            public static void SendFileDuplicatedEvent(DEFileData newFile, DEFileData originalDuplicatedFile) {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileDuplicated, DESoftwareType.Unknown, newFile, originalDuplicatedFile, null, DEOSFileOperationType.Unknown, windowController: null, dateTime: DateTime.MinValue));
            }
            
            public static void SendStorytellerTypewriterFinished(DEFileData fileData) {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.StorytellerTypewriterFinished, DESoftwareType.Unknown, fileData, null, null, DEOSFileOperationType.Unknown, windowController: null, dateTime: DateTime.MinValue));
            }
            
            /// <summary>
            /// The only helper that passes a caller-supplied time; every other helper leaves
            /// DateTime at DateTime.MinValue.
            /// </summary>
            public static void SendTimeChangedEvent(DateTime dateTime) {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.TimeChanged, DESoftwareType.Unknown, null, null, filesFlattened: null, operationType: DEOSFileOperationType.Unknown, windowController: null, dateTime: dateTime));
            }
            
            public static void SendClosedDateTimeEvent() {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.ClosedDateTime, DESoftwareType.Unknown, null, null, null, DEOSFileOperationType.Unknown, windowController: null, dateTime: DateTime.MinValue));
            }

            public static void SendVisitedWebsiteEvent() {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.WebsiteVisited, DESoftwareType.Unknown, null, null, null, DEOSFileOperationType.Unknown, windowController: null, dateTime: DateTime.MinValue));
            }

            /// <summary>
            /// Reports a file system reload with the given operation, passing FromWastebin through
            /// while TriggeredByAction is fixed to false.
            /// </summary>
            public static void SendFileSystemReloadWithOperationType(DEOSFileOperationType operationType, DEFileData fileData, bool fromWastebin) {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileSystemReload, operationType, fileData, fromWastebin: fromWastebin, triggeredByAction: false));
            }
            
            /// <summary>
            /// Sent as FileSystemReload with operation FileUpdated, so a listener that filters on
            /// FileSystemReload alone also receives updates; this is the only helper that can set
            /// TriggeredByAction to true.
            /// </summary>
            public static void SendFileUpdatedEvent(DEFileData data, bool triggeredByAction) {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileSystemReload, DEOSFileOperationType.FileUpdated, data, fromWastebin: false, triggeredByAction: triggeredByAction));
            }
            
            public static void SendDesktopWallpaperChanged() {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.WallpaperChanged, DESoftwareType.Unknown, null, null, null, DEOSFileOperationType.Unknown, windowController: null, dateTime: DateTime.MinValue));
            }
            
            /// <summary>
            /// The only helper that sets Filepath; every other event keeps the constructor default.
            /// </summary>
            public static void SendRecentlyAddedFileEvent(string filepath) {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.RecentlyAddedFile, DESoftwareType.Unknown, null, null, null, DEOSFileOperationType.Unknown, windowController: null, dateTime: DateTime.MinValue, filepath: filepath));
            }

            public static void SendSessionFinishedLoadingEvent() {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.SessionFinishedLoading, DESoftwareType.Unknown, null, null, null, DEOSFileOperationType.Unknown, windowController: null, dateTime: DateTime.MinValue));
            }
            
            /// <summary>
            /// Leaves FileData null; the overload below sends the same event and operation but
            /// carries the regenerated file.
            /// </summary>
            public static void SendFileRegeneratedEvent() {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileRegenerated, DEOSFileOperationType.FileRegenerated, null, fromWastebin: false, triggeredByAction: false));
            }

            public static void SendCutsceneCompleted() {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.CutsceneCompleted));
            }

            public static void SendFileRegeneratedEvent(DEFileData fileData) {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileRegenerated, DEOSFileOperationType.FileRegenerated, fileData, fromWastebin: false, triggeredByAction: false));
            }

            /// <summary>
            /// Shares OSEventType FileRegenerated with both SendFileRegeneratedEvent overloads, so
            /// only FileOperationType, here FileFinishRegenerating, distinguishes this event from
            /// them.
            /// </summary>
            public static void SendFinishRegeneratingFile(DEFileData fileData) {
                DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileRegenerated, DEOSFileOperationType.FileFinishRegenerating, fileData, fromWastebin: false, triggeredByAction: false));
            }
        }

        /// <summary>
        /// Each short constructor forwards to the full constructor, filling every parameter it does
        /// not take with Unknown, null or DateTime.MinValue.
        /// </summary>
        public DEOSEvent(DEOSEventType osEventType) : this(osEventType, DESoftwareType.Unknown, null, null, null, DEOSFileOperationType.Unknown, null, DateTime.MinValue) { }
        /// <summary>
        /// The only constructor that sets ClickedObject.
        /// </summary>
        public DEOSEvent(DEOSEventType osEventType, Selectable clickedObject) : this(osEventType, DESoftwareType.Unknown, null, null, null, DEOSFileOperationType.Unknown, null, DateTime.MinValue, clickedObject) { }
        public DEOSEvent(DEOSEventType osEventType, DEOSFileOperationType operationType) : this(osEventType, DESoftwareType.Unknown, null, null, null, operationType, null, DateTime.MinValue) { }
        public DEOSEvent(DEOSEventType osEventType, DEOSFileOperationType operationType, DEFileData fileData) : this(osEventType, DESoftwareType.Unknown, fileData, null, null, operationType, null, DateTime.MinValue) { }
        /// <summary>
        /// Private and used by the reload, update and regeneration helpers, it is the only short
        /// overload that can set FromWastebin and TriggeredByAction, which the public overloads
        /// leave false.
        /// </summary>
        private DEOSEvent(DEOSEventType osEventType, DEOSFileOperationType operationType, DEFileData fileData, bool fromWastebin, bool triggeredByAction) : this(osEventType, DESoftwareType.Unknown, fileData, null, null, operationType, null, DateTime.MinValue, fromWastebin:fromWastebin, triggeredByAction: triggeredByAction) { }
        
        public DEOSEvent(DEOSEventType osEventType, DESoftwareType softwareType) : this(osEventType, softwareType, null, null, null, DEOSFileOperationType.Unknown, null, DateTime.MinValue) { }
        public DEOSEvent(DEOSEventType osEventType, DEFileData fileData) : this(osEventType, DESoftwareType.Unknown, fileData, null, null, DEOSFileOperationType.Unknown, null, DateTime.MinValue) { }
        /// <summary>
        /// Stores the caller's list itself rather than a copy, so later changes to that list show
        /// through FilesFlattened.
        /// </summary>
        public DEOSEvent(DEOSEventType osEventType, List<DEFileData> filesFlattened) : this(osEventType, DESoftwareType.Unknown, null, null, filesFlattened, DEOSFileOperationType.Unknown, null, DateTime.MinValue) { }
        /// <summary>
        /// Having no access modifier makes this private, so outside code builds events only through
        /// the public overloads or Sender. Its optional trailing parameters let a caller name just
        /// the ones it needs, as SendRecentlyAddedFileEvent does with filepath.
        /// </summary>
        DEOSEvent(DEOSEventType osEventType, DESoftwareType softwareType, DEFileData fileData, DEFileData originalFileData, List<DEFileData> filesFlattened, DEOSFileOperationType operationType, WindowController windowController, DateTime dateTime, Selectable clickedObject = null, bool fromWastebin = false, bool triggeredByAction = false, string filepath = "") {
            OSEventType = osEventType;
            SoftwareType = softwareType;
            FileData = fileData;
            OriginalFileData = originalFileData;
            FilesFlattened = filesFlattened;
            FileOperationType = operationType;
            WindowController = windowController;
            DateTime = dateTime;
            ClickedObject = clickedObject;
            FromWastebin = fromWastebin;
            TriggeredByAction = triggeredByAction;
            Filepath = filepath;
        }
        
        /// <summary>
        /// Set once in the constructor and never reassigned, although the list that FilesFlattened
        /// points to can still be changed by whoever holds it.
        /// </summary>
        public DEOSEventType OSEventType {get;}
        public DESoftwareType SoftwareType {get;}
        public DEFileData FileData { get; }
        public DEFileData OriginalFileData { get; }
        public List<DEFileData> FilesFlattened { get; }
        public DEOSFileOperationType FileOperationType { get; }
        public WindowController WindowController { get; }
        public Selectable ClickedObject { get; }
        public DateTime DateTime { get; }
        public bool FromWastebin { get; }
        public bool TriggeredByAction { get; }
        public string Filepath { get; }
    }
}
