/*
 * Mannequin clothing colors; None is zero, so unset means no clothing color.
 */
namespace Program.NextRooms.InteractableObjects.SecondFloor.PhotoLab
{
    public enum MannequinClothingColor
    {
        None = 0,
        Purple = 1,
        Red = 2,
        Blue = 3,
        Green = 4,
        Orange = 5
    }
}
