/*
 * Serialized form of the save state: it mirrors DESaveData but holds puzzle ids, user, permission
 * level, installed software and cursors as strings, and adds currentScreenSaver. Time elapsed,
 * session start and the Pizarro dialogue maps keep their typed shape.
 */
using System;
using System.Collections.Generic;
using Files;
using Files.Converter;
using Newtonsoft.Json;
using Program;
using Program.Pizarro;
using Progress.Puzzles;

namespace Progress {
    public class DESerializableSaveData {
        public string currentPuzzleHintID;
        public TimeSpan dateTimeOffset;
        public string lastLoginUser;
        public string permissionLevel;
        public string currentScreenSaver;
        public IEnumerable<string> puzzlesCleared;
        public IEnumerable<string> pausedPuzzles;
        public IEnumerable<string> softwareInstalled;
        public IEnumerable<string> startedPuzzles;
        public int maxPasswordQuestionIndex;
        public int adminPasswordQuestionIndex;
        public IEnumerable<string> unlockedCursors;
        public Dictionary<DEPuzzleId, float> timeElapsedByPuzzledId;
        public DateTime sessionStartTimestamp;
        public Dictionary<DEUser, List<DEPizarroTalkToMeDialogue>> availableTalkToMeDialogues;
        public Dictionary<DEUser, List<string>> seenTalkToMeDialogues;
        public Dictionary<DEUser, List<DEPizarroSystemTipDialogue>> availableSystemTipDialogues;
        public Dictionary<DEUser, List<string>> seenSystemTipDialogues;

        /// <summary>
        /// Newtonsoft.Json reads and writes this nested user, chapter and key map through
        /// DEChapterPersistenceConverter instead of its default handling; the innermost values are
        /// typed only as object.
        /// </summary>
        [JsonConverter(typeof(DEChapterPersistenceConverter))]
        public Dictionary<DEUser, Dictionary<DEChapter, Dictionary<string, object>>> chapterPersistence;
    }
}
