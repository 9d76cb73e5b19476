/*
 * Mannequin headwear options; None is zero, so unset means no headwear.
 */
namespace Program.NextRooms.InteractableObjects.SecondFloor.PhotoLab
{
    public enum MannequinHeadWear
    {
        None = 0,
        Headphones = 1,
        Hat = 2,
        Wig = 3,
        Glasses = 4,
        PoliceCap = 5
    }
}
