/*
 * Binds one sliding-puzzle tile button to its puzzle controller. It shows the tile's sprite and
 * start number, and on a click it reports the tile's current grid cell.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Sprite = UnityEngine.Sprite;

namespace Program.Minigames.SlidingTile
{
    public class SlidingTileController : MonoBehaviour
    {
        [SerializeField] private TMP_Text positionLabel;
        [SerializeField] private Image image;
        
        private Vector2Int gridPos;
        private SlidingTileMiniGameController puzzle;

        /// <summary>
        /// Each call adds another click listener to the Button. posIndex is used only as the label
        /// text, while pos is the cell reported on click.
        /// </summary>
        public void Init(SlidingTileMiniGameController puzzleManager, Sprite sprite, Vector2Int pos, int posIndex)
        {
            puzzle = puzzleManager;
            gridPos = pos;
            var button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);

            positionLabel.text = posIndex.ToString();
            image.sprite = sprite;
        }
        
        public void UpdateSprite(Sprite sprite)
        {
            image.sprite = sprite;
        }

        /// <summary>
        /// The controller calls this after moving the tile, which keeps the coordinates that
        /// OnClick sends in step with the grid.
        /// </summary>
        public void UpdatePosition(Vector2Int pos)
        {
            gridPos = pos;
        }

        private void OnClick()
        {
            if (puzzle != null)
            {
                puzzle.OnTileClick(gridPos.x, gridPos.y);
            }
        }
    }
}
