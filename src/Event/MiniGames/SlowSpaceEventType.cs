/*
 * Slow Space minigame events: game over and ticket updates.
 */
namespace Event.MiniGames
{
    public enum SlowSpaceEventType
    {
        GameOver,
        UpdateTickets,
    }
}
