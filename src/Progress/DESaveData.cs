/*
 * In-memory save state with typed values: puzzle progress and timings, installed software,
 * unlocked cursors, user and permission, password question indices, per-user per-chapter key-value
 * persistence, and per-user available and seen Pizarro dialogues.
 */
using System;
using System.Collections.Generic;
using Desktop;
using Program;
using Program.Pizarro;
using Progress.Puzzles;

namespace Progress {
    public class DESaveData {
        public DEPuzzleId currentPuzzleHintID;
        /// <summary>
        /// dateTimeOffset is a TimeSpan, an offset rather than a point in time.
        /// </summary>
        public TimeSpan dateTimeOffset;
        public DEUser lastLoginUser;
        public DEPermissionLevel permissionLevel;
        public IEnumerable<DEPuzzleId> puzzlesCleared;
        public IEnumerable<DEPuzzleId> pausedPuzzles;
        public IEnumerable<DESoftwareType> softwareInstalled;
        public IEnumerable<DEPuzzleId> startedPuzzles;
        public Dictionary<DEPuzzleId, float> timeElapsedByPuzzledId;
        public IEnumerable<DECursor> unlockedCursors;
        public int maxPasswordQuestionIndex;
        public int adminPasswordQuestionIndex;
        public DateTime sessionStartTimestamp;
        /// <summary>
        /// Nested by user, then chapter, then a string key mapping to an arbitrary value.
        /// </summary>
        public Dictionary<DEUser, Dictionary<DEChapter, Dictionary<string, object>>> chapterPersistence;
        public Dictionary<DEUser, List<DEPizarroTalkToMeDialogue>> availableTalkToMeDialogues;
        public Dictionary<DEUser, List<string>> seenTalkToMeDialogues;
        public Dictionary<DEUser, List<DEPizarroSystemTipDialogue>> availableSystemTipDialogues;
        public Dictionary<DEUser, List<string>> seenSystemTipDialogues;
    }
}
