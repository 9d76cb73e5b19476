/*
 * Pet store animals numbered 0–3; Snake is the zero default.
 */
using Program.NextRooms;

namespace Program.NextRooms.InteractableObjects.PetStore
{
    public enum PetStoreAnimal
    {
        Snake = 0,
        Chameleon = 1,
        Tortoise = 2,
        BarbedDragon = 3
    }
}
