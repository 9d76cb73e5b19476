/*
 * Desktop wallpaper choices, numbered 0 to 15 by order, so inserting one shifts the value of every
 * later wallpaper.
 */
namespace Settings
{
    public enum DEDesktopWallpaper
    {
        Shells,
        Fishes,
        HalibutSolidPurple,
        MaxLightSolidBlue,
        TheSweaters,
        TPattern,
        nOSSafeMode,
        AdminSpiral,
        AdminSolidSalmon,
        TempleCeiling,
        TemplePathChosen,
        FishermanDesk,
        TheKing,
        Agave,
        StartPhaser,
        Stegosaurus,
    }
}
