/*
 * Runs a 3x3 sliding-tile puzzle window. ConfigureDefaultState reads the cell size, builds the
 * tile objects and scrambles them. Tiles report clicks through OnTileClick, which moves a tile
 * only if it touches the empty cell. The tiles array and emptyPos hold the logical layout, while
 * DOTween animates each tile's anchored position to match it. Theme events recolor the background.
 */
using System.Collections.Generic;
using DG.Tweening;
using SODefinitions.Themes;
using Windows;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Program.Minigames.SlidingTile
{
    public class SlidingTileMiniGameController : SoftwareController, IThemeable,
        Event.IDESubscriber<Event.DEThemeEvent>
    {
        [Header("MiniGame Settings")]
        [SerializeField] private GameObject tilePrefab;
        [SerializeField] private Transform gridParent;
        [SerializeField] private Sprite[] slicedSprites;
        [SerializeField] private float tileMoveDuration = .2f;
        [SerializeField] private int shuffleMoves = 100;
        
        [Header("UI References")]
        [SerializeField] private Image backgroundImage;

        /// <summary>
        /// gridSize also bounds the tile loop, so slicedSprites needs at least gridSize*gridSize
        /// sprites.
        /// </summary>
        private int gridSize = 3;
        private ThemeHandler themeHandler;
        /// <summary>
        /// The array is indexed [x, y], that is [column, row]. After the first move, the empty
        /// cell's slot holds null.
        /// </summary>
        private SlidingTileController[,] tiles;
        private Vector2Int emptyPos;
        private float tileSize;
        
        public override void ConfigureDefaultState()
        {
            WindowController = GetComponent<WindowController>();
            // tileSize must be read before InitGrid, because GetTilePosition uses it to place
            // every tile.
            tileSize = gridParent.GetComponent<GridLayoutGroup>().cellSize.x;

            InitGrid();
            ShuffleTiles();
            WindowController.FocusWindow(false);
        }

        /// <summary>
        /// Relies on WindowController already having been assigned, as ConfigureDefaultState does.
        /// </summary>
        private void Start()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();

            WindowController.FinalizeFirstTimeSpawning();
        }

        public void ReceiveMessage(Event.DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(DETheme deTheme)
        {
            backgroundImage.color = deTheme.DefaultBg;
        }

        private void InitGrid()
        {
            tiles = new SlidingTileController[gridSize, gridSize];

            // Tiles are created row by row, so indexes 0 to 8 give sprites and labels 1 to 9 in
            // reading order.
            int index = 0;
            for (int row = 0; row < gridSize; row++)
            {
                for (int col = 0; col < gridSize; col++)
                {
                    GameObject tile = Instantiate(tilePrefab, gridParent);
                    RectTransform rectTransform = tile.GetComponent<RectTransform>();
                    rectTransform.sizeDelta = new Vector2(tileSize, tileSize);

                    rectTransform.anchoredPosition = GetTilePosition(col, row);

                    var tileScript = tile.GetComponent<SlidingTileController>();
                    tileScript.Init(this, slicedSprites[index], new Vector2Int(col, row), index + 1);
                    tiles[col, row] = tileScript;

                    index++;
                }
            }

            // The bottom-right tile stays in the array but is made fully transparent so that it
            // acts as the hole.
            emptyPos = new Vector2Int(gridSize - 1, gridSize - 1);
            tiles[emptyPos.x, emptyPos.y].GetComponent<Image>().color = new Color(0, 0, 0, 0);
        }

        private Vector2 GetTilePosition(int x, int y)
        {
            // Rows grow downward: with a tileSize of 100, cell (2, 1) sits at (200, -100).
            return new Vector2(x * tileSize, -y * tileSize);
        }

        public void OnTileClick(int x, int y)
        {
            if (IsAdjacentToEmpty(x, y))
            {
                SwapWithEmpty(x, y);
            }
        }

        private bool IsAdjacentToEmpty(int x, int y)
        {
            // Checks for a Manhattan distance of exactly one. With the hole at (2, 2), clicking
            // (2, 1) gives 0 + 1 and moves the tile, while clicking (1, 1) gives 2 and is ignored.
            return Mathf.Abs(x - emptyPos.x) + Mathf.Abs(y - emptyPos.y) == 1;
        }

        private void SwapWithEmpty(int x, int y)
        {
            var tile = tiles[x, y];
            
            // The tween moves only the visual. The array update below takes effect at once, so
            // further clicks see the new layout before the animation ends.
            tile.GetComponent<RectTransform>()
                .DOAnchorPos(GetTilePosition(emptyPos.x, emptyPos.y), tileMoveDuration);

            // The moved tile takes the hole's slot and its old slot becomes the new hole. Its
            // stored position is updated so that its next click reports the right cell.
            tiles[emptyPos.x, emptyPos.y] = tile;
            tiles[x, y] = null;
            tile.UpdatePosition(emptyPos);

            emptyPos = new Vector2Int(x, y);
        }

        private void ShuffleTiles()
        {
            // Shuffling with random legal moves from the solved layout keeps the puzzle solvable.
            // Each move also starts a tween.
            for (int i = 0; i < shuffleMoves; i++)
            {
                var validMoves = GetMovableTiles();
                Vector2Int move = validMoves[Random.Range(0, validMoves.Count)];
                SwapWithEmpty(move.x, move.y);
            }
        }
        
        private List<Vector2Int> GetMovableTiles()
        {
            var movable = new List<Vector2Int>();
            Vector2Int[] directions = { Vector2Int.up, Vector2Int.down, Vector2Int.left, Vector2Int.right };

            foreach (var dir in directions)
            {
                // The candidates are the in-bounds cells next to the hole: at most four, and at
                // least two on a grid of size two or more.
                Vector2Int target = emptyPos + dir;
                if (target.x >= 0 && target.x < gridSize && target.y >= 0 && target.y < gridSize && tiles[target.x, target.y] != null)
                {
                    movable.Add(target);
                }
            }
            return movable;
        }

        private List<Vector2Int> GetValidMoves()
        {
            var neighbors = new List<Vector2Int>();
            Vector2Int[] directions =
            {
                new Vector2Int(1, 0),
                new Vector2Int(-1, 0),
                new Vector2Int(0, 1),
                new Vector2Int(0, -1)
            };

            foreach (var dir in directions)
            {
                Vector2Int target = emptyPos + dir;
                if (target.x >= 0 && target.x < gridSize && target.y >= 0 && target.y < gridSize && tiles[target.x, target.y] != null)
                {
                    neighbors.Add(target);
                }
            }
            return neighbors;
        }

        private void TestShuffleTiles()
        {
            ShuffleTiles();
        }
    }
}
