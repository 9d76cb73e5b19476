/*
 * Runs the maze screen saver. On activation the player returns to its starting pose, the walls
 * rise over about two seconds, and the player then repeats a fixed loop of forward moves and
 * turns. Being locked in needs the persisted maze flag and the Maximus user. While locked in, the
 * maze plays its music and counts laps, and after timeUntilActivateMovement seconds of circling it
 * hands control back, so the first movement or rotation input stops the loop. Deactivation stops
 * both coroutines, lowers the walls and resets the player before the base class hides everything.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using OS.ScreenSaver.Maze.Interactables;
using OS.ScreenSaver.Maze.Player;
using OS.MusicManagement;
using OS.ScreenSaver;
using Progress.SaveData;
using Steam;
using UnityEngine;
using UnityEngine.InputSystem;

namespace OS._3D.Player
{
    public class MazeScreenSaverController : ScreenSaverController
    {
        [SerializeField] private MazePlayerMovementController playerMovementController;
        
        [SerializeField] private Animator wallsAnimator;

        /// <summary>
        /// The walls rise MazeFillHeight units over MazeFillDuration seconds, measured from their
        /// lowered local position.
        /// </summary>
        private const float MazeFillDuration = 2.0166667f;
        private const float MazeFillHeight = 10f;
        [SerializeField] private GameObject wallsPrefab;
        [SerializeField] private GameObject playerPrefab;
        [SerializeField] private MazeTextController mazeTextController;

        [Header("Player Reset Position")]
        [SerializeField] private Vector3 designedPlayerPosition;
        [SerializeField] private Vector3 designedPlayerRotation;
        private Vector3 _playerInitialPosition;
        private Vector3 _playerInitialRotation;
        /// <summary>
        /// Captured in Awake; each fill starts from it, and deactivation returns the walls to it.
        /// </summary>
        private Vector3 _wallsLoweredLocalPosition;

        [SerializeField] private float timeUntilActivateMovement = 2f;

        private Coroutine _moveInCirclesCoroutineRef;
        private Coroutine _fillMazeCoroutineRef;
        private float _elapsedTime;
        private bool _hasRegisteredInputs;
        private bool _isMovingInCircles;



        private PlayerControls _playerControls;

        private void Awake()
        {
            _playerControls = DEInput.InputController.Instance.PlayerControls;

            if (playerPrefab)
            {
                // When a player object is assigned, its pose at Awake replaces the inspector
                // values of these fields.
                designedPlayerPosition = playerPrefab.transform.position;
                designedPlayerRotation = playerPrefab.transform.eulerAngles;
            }

            if (wallsPrefab)
            {
                _wallsLoweredLocalPosition = wallsPrefab.transform.localPosition;
            }
        }

        private void Start()
        {
            InitializePlayerPositions();
        }

        /// <summary>
        /// Set once the starting pose is recorded; later calls keep the first pose, so every reset
        /// returns to it.
        /// </summary>
        private bool _hasInitializedPositions;

        private void InitializePlayerPositions()
        {
            if (playerPrefab && !_hasInitializedPositions)
            {
                // Both values being zero counts as unset, so the object's current pose is kept
                // instead of moving it.
                if (designedPlayerPosition == Vector3.zero && designedPlayerRotation == Vector3.zero)
                {
                    _playerInitialPosition = playerPrefab.transform.position;
                    _playerInitialRotation = playerPrefab.transform.eulerAngles;
                }
                else
                {
                    _playerInitialPosition = designedPlayerPosition;
                    _playerInitialRotation = designedPlayerRotation;
                    playerPrefab.transform.position = _playerInitialPosition;
                    playerPrefab.transform.eulerAngles = _playerInitialRotation;
                }
                
                _hasInitializedPositions = true;
                Debug.Log($"[MazeScreenSaver] Initialized player position: {_playerInitialPosition}, rotation: {_playerInitialRotation}");
            }
        }

        public override void ActivateScreenSaver()
        {
            base.ActivateScreenSaver();

            // Called here as well as in Start, so a pose is recorded even if activation runs
            // before Start.
            InitializePlayerPositions();
            
            // Cleared so the input hand-off in Update can happen again on this activation.
            _hasRegisteredInputs = false;
            _isMovingInCircles = false;

            if (playerPrefab)
            {
                playerPrefab.transform.position = _playerInitialPosition;
                playerPrefab.transform.eulerAngles = _playerInitialRotation;
                Debug.Log($"[MazeScreenSaver] Reset player to position: {_playerInitialPosition}");
            }

            StartFillMaze();
            
            // Only a locked-in run swaps the desktop music and white noise for the maze track.
            if (IsLockedInScreenSaver()) {
                MusicManager.Instance.ClearDesktopTrack();
                Audio.AudioController.Instance.ToggleWhiteNoiseAmbience(false);
                var musicTrack = Audio.FMODEvents.Instance.GetTrackIdByMusicFilename(StringConstants.BGMTrackConstants.nr_mazeBgm);
                MusicManager.Instance.PlaySoftwareMusicTrack(Program.DESoftwareType.AquariumScreenSaver, musicTrack, StringConstants.BGMTrackConstants.nr_mazeBgm);
            }


        }

        public override void DeactivateScreenSaver()
        {
            // The base call comes last, so time logging and hiding happen after the coroutines are
            // stopped and the scene is reset.
            MusicManager.Instance.StopSoftwareTrack(Program.DESoftwareType.AquariumScreenSaver);

            if (_moveInCirclesCoroutineRef != null)
            {
                StopCoroutine(_moveInCirclesCoroutineRef);
                _moveInCirclesCoroutineRef = null;
            }
            
            if (_fillMazeCoroutineRef != null)
            {
                StopCoroutine(_fillMazeCoroutineRef);
                _fillMazeCoroutineRef = null;
            }

            if (wallsPrefab)
            {
                wallsPrefab.transform.localPosition = _wallsLoweredLocalPosition;
            }

            if (playerPrefab)
            {
                playerPrefab.transform.position = _playerInitialPosition;
                playerPrefab.transform.eulerAngles = _playerInitialRotation;
                Debug.Log($"[MazeScreenSaver] Deactivated - Reset player to: {_playerInitialPosition}");
            }

            base.DeactivateScreenSaver();
        }

        private void Update()
        {
            // Outside the locked-in state, neither the timer nor the input hand-off runs.
            if (!IsLockedInScreenSaver())
            {
                return;
            }

            _elapsedTime += Time.deltaTime;

            // _elapsedTime is reset when circling starts, so with the default of 2 this fires
            // about 2 s after the fill ends.
            if (_isMovingInCircles && !_hasRegisteredInputs && _elapsedTime >= timeUntilActivateMovement)
            {
                Debug.Log("You should be able to break the sequence");
                
                _hasRegisteredInputs = true;
                playerMovementController.SetPlayerCanMove(true);
                playerMovementController.SetPlayerCanRotate(true);
                // Both actions go to the same handler; _hasRegisteredInputs keeps it from being
                // added more than once per activation.
                _playerControls.Gameplay.MazeMovement.performed += StopMovingInCircles;
                _playerControls.Gameplay.MazeRotation.performed += StopMovingInCircles;
            }
        }

        private void StopMovingInCircles(InputAction.CallbackContext context)
        {
            // Acts only while the loop runs, and removes its own subscriptions, so only the first
            // input after the hand-off stops the loop.
            if (_moveInCirclesCoroutineRef != null)
            {
                StopCoroutine(_moveInCirclesCoroutineRef);
                _moveInCirclesCoroutineRef = null;
                _isMovingInCircles = false;
                
                playerMovementController.SetPlayerCanLookAround(true);
                _playerControls.Gameplay.MazeMovement.performed -= StopMovingInCircles;
                _playerControls.Gameplay.MazeRotation.performed -= StopMovingInCircles;
            }
        }

        private void StartFillMaze()
        {
            // A fill that is already running is stopped, so two coroutines never move the walls at
            // once.
            if (_fillMazeCoroutineRef != null)
            {
                StopCoroutine(_fillMazeCoroutineRef);
            }

            _fillMazeCoroutineRef = StartCoroutine(FillMazeCoroutine());
        }

        private IEnumerator FillMazeCoroutine()
        {
            // Without walls, the fill is skipped and circling starts at once.
            if (!wallsPrefab)
            {
                MoveInCircles();
                _fillMazeCoroutineRef = null;
                yield break;
            }

            var wallsTransform = wallsPrefab.transform;
            var startPosition = _wallsLoweredLocalPosition;
            var endPosition = _wallsLoweredLocalPosition + Vector3.up * MazeFillHeight;
            wallsTransform.localPosition = startPosition;
            var elapsed = 0f;

            while (elapsed < MazeFillDuration)
            {
                elapsed += Time.deltaTime;
                // Clamped so the last frame can't overshoot; for example, after about 1.008 s t is
                // 0.5 and the walls are 5 units up.
                var t = Mathf.Clamp01(elapsed / MazeFillDuration);
                wallsTransform.localPosition = Vector3.Lerp(startPosition, endPosition, t);
                yield return null;
            }

            // Snaps to the exact top, starts circling, and clears the reference because this
            // coroutine is ending.
            wallsTransform.localPosition = endPosition;
            MoveInCircles();
            _fillMazeCoroutineRef = null;
        }


        public void MoveInCircles()
        {
            // A loop that is already running is left alone, so repeat calls neither start a second
            // loop nor reset the timer.
            if (_moveInCirclesCoroutineRef != null)
            {
                return;
            }

            _isMovingInCircles = true;
            _elapsedTime = 0;
            _moveInCirclesCoroutineRef = StartCoroutine(MoveInCirclesCoroutine());
        }

        private IEnumerator MoveInCirclesCoroutine()
        {
            // Never ends on its own; only the StopCoroutine calls in StopMovingInCircles or
            // DeactivateScreenSaver end it.
            while (true)
            {
                yield return playerMovementController.MoveForward(20, true, 13f);

                yield return playerMovementController.RotateCharacter(false);

                yield return playerMovementController.MoveForward(30, true, 13f);

                yield return playerMovementController.RotateCharacter(false);

                // Laps are counted only while locked in, and the lap update is not awaited.
                if (IsLockedInScreenSaver())
                {
                    mazeTextController.AddLap().Forget();
                }


            }
        }

        public override bool IsLockedInScreenSaver()
        {
            // Needs both the persisted maze flag and the Maximus user.
            var currentUser = Progress.SaveDataManager.Instance.GetCurrentUser();
            return NextRoomsPersistenceRepository.Instance.IsPlayerLockedInScreenSaverMaze() && currentUser == Progress.DEUser.Maximus;
        }
    }
}
