/*
 * Holds the achievement names as compile-time string constants, so callers refer to a field rather
 * than a typed literal. Being const, the values are copied into every assembly that uses them.
 */
namespace Steam
{
    /// <summary> Steam achievement API names. </summary>
    public static class SteamAchievementsConstants
    {
        /// <summary>
        /// Each value repeats its field name character for character, so a lookup by the field and
        /// one by the same literal give the same string.
        /// </summary>
        public const string ArmyOfPawns = "ArmyOfPawns";
        public const string CanIPetThatDog = "CanIPetThatDog";
        public const string CaveBeaten = "CaveBeaten";
        public const string ChangeWallpaperId = "ChangeWallpaperId";
        public const string CleanReptileTank = "CleanReptileTank";
        public const string CreateNotePageId = "CreateNotePageId";
        public const string CreateSketchyId = "CreateSketchyId";
        public const string DesktopExplorerBeaten = "DesktopExplorerBeaten";
        public const string DrawOnMural = "DrawOnMural";
        public const string ExampleFileOnDE = "ExampleFileOnDE";
        public const string GetAllItemsInTheArcade = "GetAllItemsInTheArcade";
        public const string GuppyBeaten = "GuppyBeaten";
        public const string KojamiCodeOnTitleScreen = "KojamiCodeOnTitleScreen";
        public const string MallFirstFloorBeaten = "MallFirstFloorBeaten";
        public const string MallSecondFloorBeaten = "MallSecondFloorBeaten";
        public const string ReadAllChronologs = "ReadAllChronologs";
        public const string SecurityGuardMannequin = "SecurityGuardMannequin";
        public const string TempleBeaten = "TempleBeaten";
        public const string TimeInScreenSavers = "TimeInScreenSavers";
        public const string TowerBeaten = "TowerBeaten";
        public const string TryToUninstallPizarro = "TryToUninstallPizarro";
        public const string VisitAllWebsites = "VisitAllWebsites";
    }
}
