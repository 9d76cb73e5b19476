/*
 * A SlowSpace message sent to DESlowSpaceObserver.Instance. It holds an event type plus the score
 * and ticket count of the last round, all fixed at construction.
 */
using Event;
using Event.MiniGames;

namespace Event.MiniGames
{
    public class DESlowSpaceEvent : DEEvent
    {

        public SlowSpaceEventType SlowSpaceEventType { get; private set; }
        public int LastRoundScore { get; private set; }
        public int LastRoundTickets { get; private set; }
        
        
        /// <summary>
        /// Score and tickets default to 0.
        /// </summary>
        public DESlowSpaceEvent(SlowSpaceEventType slowSpaceEventType, int lastRoundScore= 0, int lastRoundTickets = 0)
        {
            SlowSpaceEventType = slowSpaceEventType;
            LastRoundScore = lastRoundScore;
            LastRoundTickets = lastRoundTickets;
        }

        public static class Sender
        {
            public static void SendGameOver(int lastRoundScore, int lastRoundTickets)
            {
                DESlowSpaceObserver.Instance.SendMessage(new DESlowSpaceEvent(SlowSpaceEventType.GameOver, lastRoundScore, lastRoundTickets));
            }
            
            public static void SendUpdateTickets(int lastRoundTickets)
            {
                // Passes only tickets by name, so an UpdateTickets event always carries a
                // LastRoundScore of 0.
                DESlowSpaceObserver.Instance.SendMessage(new DESlowSpaceEvent(SlowSpaceEventType.UpdateTickets, lastRoundTickets: lastRoundTickets));
            }
        }

    }
}
