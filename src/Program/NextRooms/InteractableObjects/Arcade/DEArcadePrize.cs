/*
 * Arcade prize kinds numbered 0–4; Polaroid is the default.
 */
namespace Program.NextRooms.InteractableObjects.Arcade
{
    public enum DEArcadePrize
    {
        Polaroid = 0,
        Chronolog = 1,
        StickyHand = 2,
        StickerPack = 3,
        TheCopperBox = 4
    }
}
