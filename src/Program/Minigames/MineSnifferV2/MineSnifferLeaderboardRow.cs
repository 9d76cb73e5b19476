/*
 * Fills one leaderboard row. Positions 1 to 5 use numbered sprites, and the extra player row uses
 * an X for a win or an explosion for a loss. Current-session rows show the marker icon, and a lost
 * result shows XXX in red in place of a time.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Program.Minigames.MineSnifferV2 
{
    public class MineSnifferLeaderboardRow : MonoBehaviour 
    {
        [Header("References")]
        [SerializeField] private UnityEngine.UI.Image myScoreIcon;
        [SerializeField] private UnityEngine.UI.Image positionIcon;
        [SerializeField] private TextMeshProUGUI scoreText;
        [SerializeField] private TextMeshProUGUI nameText;
        
        [Header("Icons")]
        [SerializeField] private Sprite[] numberSprites;
        [SerializeField] private Sprite xIcon;
        [SerializeField] private Sprite explosionIcon;

        private readonly Color playerColor = new Color32(238,214,0,255);
        private readonly Color loseColor = new Color32(255,0,0,255);
        private readonly Color defaultTextColor = Color.white;

        public void Setup(int position, string playerName, int score, bool isCurrentSession, bool didWin) 
        {
            if (position <= 5) {
                // numberSprites needs at least five entries, because position 5 reads index 4.
                positionIcon.sprite = numberSprites[position-1];
            } else {
                positionIcon.sprite = didWin ? xIcon : explosionIcon;
            }
            nameText.text = playerName;
            // Yellow only for a current-session row named MAX, which matches the game logic's
            // player name; every other row is white.
            nameText.color = isCurrentSession 
                ? playerName == "MAX" ? playerColor : defaultTextColor
                : defaultTextColor;
            
            if (!didWin && isCurrentSession) {
                scoreText.text = "XXX";
                scoreText.color = loseColor;
            } else {
                // Padded to four digits, e.g. 37 becomes 0037.
                scoreText.text = score.ToString("D4");
                scoreText.color = defaultTextColor;
            }
            
            myScoreIcon.enabled = isCurrentSession;
        }
    }
}
