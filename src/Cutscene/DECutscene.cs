/*
 * Identifies each cutscene, with None at value 0 as the value of any unset field. The rest number
 * upward in declaration order, so inserting a member mid-list shifts every later value.
 */
namespace Cutscene
{
    public enum DECutscene
    {
        None,
        MaxGuppyElevatorInterlude,
        HalibutGuppyIntro,
        HalibutGuppyInterlude,
        TowerGuppyChronolog,
        GuppyEpilogueChrono,
        GuppyEighthChronoEntry,
        TowerF7ChronoInterlude,
        HalibutCaveEnd,
        MaxGuppyIntro,
        MaxDEInstalled,
        AdminDEInstalled,
        HalibutDESIShowcase,
        HalibutDEInstalled,
        HalibutTempleExit,
        HalibutEndGuppyEntry,
        SafeModeHalibut,
        SafeModeAdmin,
        MaxGuppyEnd,
    }
}
