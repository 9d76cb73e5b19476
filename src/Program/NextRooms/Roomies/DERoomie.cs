/*
 * Roomie ids; None sits at 4, so default zero is CJ, not None.
 */
namespace Program.NextRooms.Roomies
{
    public enum DERoomie
    {
        CJ = 0,
        DJSwab = 1,
        Kamarena = 2,
        Hazel = 3,
        None = 4,
        Max = 5,
        Yuggoth = 6,
        Strgrm = 7,
        Femur = 8,
        Nicole = 9,
        ThisButNotLore = 10,
    }
}
