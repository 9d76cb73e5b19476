/*
 * Displays and routes input for one Mine Sniffer grid cell. Clicks are forwarded with the cell's
 * stored coordinates to MineSnifferGameLogic, which calls back into ToggleFlag and Reveal. IsMine
 * and AdjacentMines are set from outside, and every state change ends in UpdateVisuals, which
 * picks the single sprite shown by iconImage.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Program.Minigames.MineSnifferV2
{
    public class MineSnifferCellV2 : MonoBehaviour, IPointerClickHandler
    {
        [Header("References")] 
        [SerializeField] private Image iconImage;

        [Header("State Sprites")]
        [SerializeField] private Sprite revealedSprite;
        [SerializeField] private Sprite mineSprite;
        [SerializeField] private Sprite flagSprite;
        [SerializeField] private Sprite explodeSprite;
        [SerializeField] private Sprite secretFoundSprite;

        [Header("Number Sprites")]
        [Tooltip("Assign sprites for numbers 1 through 8 in order")]
        [SerializeField] private Sprite[] numberSprites;

        private int xPos;
        private int yPos;
        private MineSnifferGameLogic gameLogic;

        public bool IsMine { get; set; }
        public int AdjacentMines { get; set; }
        public bool IsRevealed { get; private set; }
        public bool IsFlagged { get; private set; }
        private bool IsSecret { get; set; }
        private bool IsExplosion { get; set; }

        /// <summary>
        /// Resets the per-round flags and redraws the cell as hidden. IsMine and AdjacentMines are
        /// left untouched, so the caller must set those separately.
        /// </summary>
        public void Initialize(int x, int y, MineSnifferGameLogic game)
        {
            xPos = x;
            yPos = y;
            gameLogic = game;
            IsExplosion = false;
            IsRevealed = false;
            IsFlagged = false;
            IsSecret = false;
            UpdateVisuals();
        }
        
        /// <summary>
        /// Left clicks go to OnCellClick and right clicks go to OnCellRightClick. Any other button
        /// does nothing.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            switch (eventData.button)
            {
                case PointerEventData.InputButton.Left:
                    gameLogic.OnCellClick(xPos, yPos);
                    break;
                case PointerEventData.InputButton.Right:
                    gameLogic.OnCellRightClick(xPos, yPos);
                    break;
            }
        }

        /// <summary>
        /// Returns the new flag state. A false result means either that the cell was already
        /// revealed or that the flag was just removed.
        /// </summary>
        public bool ToggleFlag()
        {
            if (IsRevealed) return false;
            IsFlagged = !IsFlagged;
            UpdateVisuals();
            return IsFlagged;
        }

        public void Reveal(bool isExplosion = false, bool isSecret = false)
        {
            // Only the first reveal counts, so later calls cannot change the explosion or secret
            // look.
            if (IsRevealed) return;

            IsRevealed = true;
            IsExplosion = isExplosion;
            IsSecret = isSecret;

            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            // A hidden cell shows either the flag sprite or nothing at all. The flag is ignored
            // once the cell is revealed.
            if (!IsRevealed)
            {
                iconImage.enabled = IsFlagged;
                if (IsFlagged)
                {
                    iconImage.sprite = flagSprite;
                }

                return;
            }

            iconImage.enabled = true;

            // After a reveal, the sprite is chosen in this order: secret, explosion, mine, number,
            // then plain revealed.
            if (IsSecret)
            {
                iconImage.sprite = secretFoundSprite;
                return;
            }
            
            if (IsExplosion)
            {
                iconImage.sprite = explodeSprite;
                return;
            }

            if (IsMine)
            {
                iconImage.sprite = mineSprite;
                return;
            }

            // An AdjacentMines value of 3 uses numberSprites[2]. Zero, or a count beyond the
            // assigned sprites, falls through to the plain revealed sprite.
            if (AdjacentMines > 0 && AdjacentMines <= numberSprites.Length)
            {
                iconImage.sprite = numberSprites[AdjacentMines - 1];
                return;
            }

            iconImage.sprite = revealedSprite;
        }
    }
}
