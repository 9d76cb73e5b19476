/*
 * Moon phases in cyclic order, explicitly numbered 0–7; NewMoon is the default.
 */
namespace Program
{
    public enum DEMoonPhase
    {
        NewMoon = 0,
        WaxingCrescent = 1,
        FirstQuarter = 2,
        WaxingGibbous = 3,
        FullMoon = 4,
        WaningGibbous = 5,
        LastQuarter = 6,
        WaningCrescent = 7
    }
}
