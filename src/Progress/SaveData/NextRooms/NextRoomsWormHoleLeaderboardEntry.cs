/*
 * Serializable leaderboard row pairing a gamertag with an integer score, both public fields that
 * the constructor fills.
 */
using SODefinitions;
using UnityEngine;

namespace Progress.SaveData.NextRooms
{
    [System.Serializable]
    public class NextRoomsWormHoleLeaderboardEntry
    {
        public string gamertag;
        public int score;
        
        public NextRoomsWormHoleLeaderboardEntry(string gamertag, int score)
        {
            this.gamertag = gamertag;
            this.score = score;
        }
    }
}
