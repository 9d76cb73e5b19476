/*
 * Links puzzle ids to the folder path strings they belong to and answers lookups in both
 * directions. SetupMapper fills one shared static dictionary keyed by puzzle id, and must run
 * before either lookup because until then the dictionary is null. Because several ids share one
 * path, a path lookup returns a list while an id lookup returns one path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Progress.Puzzles
{
    public static class FilePathToPuzzleIdMapper
    {
        /// <summary>
        /// Keyed by puzzle id despite the field name, with the path as the value, which is what
        /// lets many ids share one path.
        /// </summary>
        static Dictionary<DEPuzzleId, string> filepathToPuzzleIdMap;

        public static void SetupMapper()
        {
            // A new dictionary is created here, so calling SetupMapper again starts over instead
            // of adding to earlier entries.
            filepathToPuzzleIdMap = new Dictionary<DEPuzzleId, string>();

            // Halibut's cave
            AddMapping("desktopExplorer/prologue.folder", DEPuzzleId.P0Prologue);
            AddMapping("prologue/puzzle1.folder", DEPuzzleId.P1Inanna);
            AddMapping("puzzle1/puzzle2.folder", DEPuzzleId.P2Elephant);
            AddMapping("puzzle2/puzzle3.folder", DEPuzzleId.P3FakeWall);
            AddMapping("puzzle3/puzzle4.folder", DEPuzzleId.P4Portonus);
            AddMapping("puzzle4/puzzle5.folder", DEPuzzleId.P5CreatedBy);
            AddMapping("puzzle5/puzzle6.folder", DEPuzzleId.P6FleetingFace);
            AddMapping("puzzle6/puzzle7.folder", DEPuzzleId.P7Sanctum);
            AddMapping("puzzle7/puzzle8.folder", DEPuzzleId.P8DeadEnd);
            // All five Hanoi steps share this path, so TryGetPuzzleId on it returns five ids.
            AddMapping("puzzle1/puzzle9.folder", DEPuzzleId.P9HanoiStep1);
            AddMapping("puzzle1/puzzle9.folder", DEPuzzleId.P9HanoiStep2);
            AddMapping("puzzle1/puzzle9.folder", DEPuzzleId.P9HanoiStep3);
            AddMapping("puzzle1/puzzle9.folder", DEPuzzleId.P9HanoiStep4);
            AddMapping("puzzle1/puzzle9.folder", DEPuzzleId.P9HanoiStep5);
            AddMapping("desktopExplorer/templeIntro.folder", DEPuzzleId.PXTempleIntro);

            // The Temple
            AddMapping("templeIntro/podiumChamber.folder", DEPuzzleId.PXPodium);
            AddMapping("desktopExplorer/outside.folder", DEPuzzleId.PXPodiumEnd);

            AddMapping("podiumChamber/puzzleA1.folder", DEPuzzleId.A1Scales);
            AddMapping("puzzleA1/puzzleA2.folder", DEPuzzleId.A2Spells);

            AddMapping("podiumChamber/puzzleT1.folder", DEPuzzleId.T1HallOfMirrorsFirstMaze);
            AddMapping("podiumChamber/puzzleT1.folder", DEPuzzleId.T1HallOfMirrorsSecondMaze);
            AddMapping("podiumChamber/puzzleT1.folder", DEPuzzleId.T1HallOfMirrorsStep3);
            AddMapping("puzzleT1/puzzleT2.folder", DEPuzzleId.T2Hourglass);
            AddMapping("puzzleT2/puzzleT_lockbox.folder", DEPuzzleId.T3TimeTravelStone);

            AddMapping("podiumChamber/puzzleR1.folder", DEPuzzleId.R1SortBy);
            AddMapping("puzzleR1/puzzleR2.folder", DEPuzzleId.R2AboutZeroStep);
            AddMapping("puzzleR1/puzzleR2.folder", DEPuzzleId.R2AboutFirstStep);
            AddMapping("puzzleR1/puzzleR2.folder", DEPuzzleId.R2AboutSecondStep);
            AddMapping("puzzleR1/puzzleR2.folder", DEPuzzleId.R2AboutThirdStep);
            AddMapping("puzzleR1/puzzleR2.folder", DEPuzzleId.R2AboutLastStep);

            // Tower
            AddMapping("tutorial2/puzzle1.folder", DEPuzzleId.PR1);
            // The same path is mapped to P2Elephant above, so looking it up returns both
            // P2Elephant and PR2.
            AddMapping("puzzle1/puzzle2.folder", DEPuzzleId.PR2);
            AddMapping("puzzle2/puzzle3.folder", DEPuzzleId.PR3);

            AddMapping("desktopExplorer/tutorial.folder", DEPuzzleId.PRT1);
            AddMapping("tutorial/tutorial2.folder", DEPuzzleId.PRT2);
        }

        static void AddMapping(string filepath, DEPuzzleId puzzleId)
        {
            // Indexer assignment rather than Add, so mapping an id a second time overwrites its
            // path instead of throwing; the later call wins.
            filepathToPuzzleIdMap[puzzleId] = filepath;
        }

        public static List<DEPuzzleId> TryGetPuzzleId(string filepath)
        {
            // The path is the value, so this scans every pair; an unmatched path yields an empty
            // list, not null.
            return filepathToPuzzleIdMap.Where(pair => pair.Value == filepath)
                .Select(pair => pair.Key)
                .ToList();
        }

        public static String GetFilepathByPuzzleId(DEPuzzleId puzzleId)
        {
            // TryGetValue leaves the out value null for an unknown id, so callers get null rather
            // than an exception.
            filepathToPuzzleIdMap.TryGetValue(puzzleId, out string filepath);
            return filepath;
        }
    }
}
