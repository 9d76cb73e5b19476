/*
 * Broken circuit variants A and B; A is the default.
 */
namespace Program.NextRooms.InteractableObjects.General
{
    public enum DEBrokenCircuits
    {
        BrokenCircuitsA = 0,
        BrokenCircuitsB = 1,
    }
}
