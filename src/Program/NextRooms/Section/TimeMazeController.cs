/*
 * Runs a maze of repeated rooms in which each exit's direction depends on a clock hour. Trigger
 * zones report the direction they currently stand for, the controller appends it to a dash-joined
 * path, and it compares that path with the set of correct paths. An exact match loads the scene
 * mapped to the path. A prefix match sends the player into a fresh room under a different random
 * hour. Anything else either leaves to the hallway or resets the maze and plays a fall. The chosen
 * hour rotates the zones' directions and is pushed to the game clock, which is restored to its
 * default when the controller is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Audio;
using Cysharp.Threading.Tasks;
using DEInput;
using Event;
using Event.NextRooms;
using Program.Mall;
using Program.NextRooms.Player;
using Program.NextRooms.Scene;
using Progress;
using Progress.SaveData;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using Random = System.Random;

namespace Program.NextRooms.Section
{
    public class TimeMazeController : SerializedMonoBehaviour
    {
        #region Serialized Variables

        /// <summary>
        /// Dash-joined direction names; a path counts as finished when it equals an entry and as
        /// still on track when it is a prefix of one.
        /// </summary>
        [SerializeField] private HashSet<string> correctPaths;

        /// <summary>
        /// Keys must match the full paths in correctPaths, because reaching a path indexes this
        /// dictionary directly.
        /// </summary>
        [OdinSerialize] private Dictionary<string, OS.DEScene> pathToScene;

        [SerializeField] private Transform southEntranceSpawnPoint;

        [SerializeField] private Transform wrongPathTransform;

        [SerializeField] private Transform southEntranceEndWalkingPoint;

        [SerializeField] private GameObject exitRoomVolume;

        [SerializeField] private PlayerMovementController playerMovementController;

        [SerializeField] private NextRoomsCharacterAnimationController playerAnimationController;

        [SerializeField] private GameObject initialRoomCosmetics;

        /// <summary>
        /// Order matters: zone i receives element i of the chosen HourShifts list.
        /// </summary>
        [SerializeField] private List<TimeMazeTriggerZone> triggerZones;

        #endregion

        private PlayerControls mallControls;
        private bool isInitialRoom;

        private string currentPath;
        private Random random;

        private int currentHour;
        private int currentMinute;

        private const string pathDelimiter = "-";

        private NextRoomWindowController nextRoomWindowController;

        #region MazeConfiguration

        /// <summary>
        /// Each list is a rotation of the same four directions, one per trigger zone; under hour 3
        /// the first zone reports West and the second reports South.
        /// </summary>
        private readonly Dictionary<int, List<TimeMazeDirection>> HourShifts = new()
        {
            {12, new List<TimeMazeDirection> {TimeMazeDirection.North, TimeMazeDirection.West, TimeMazeDirection.South, TimeMazeDirection.East}},
            {3, new List<TimeMazeDirection> {TimeMazeDirection.West, TimeMazeDirection.South, TimeMazeDirection.East, TimeMazeDirection.North}},
            {9, new List<TimeMazeDirection> {TimeMazeDirection.East, TimeMazeDirection.North, TimeMazeDirection.West, TimeMazeDirection.South}},
            {6, new List<TimeMazeDirection> {TimeMazeDirection.South, TimeMazeDirection.East, TimeMazeDirection.North, TimeMazeDirection.West}},
        };

        /// <summary>
        /// Minute shown on the clock for each hour; choosing 9 sets the time to 9:15.
        /// </summary>
        private readonly Dictionary<int, int> HourToMinutes = new Dictionary<int, int>
        {
            {12, 30},
            {9, 15},
            {6, 0},
            {3, 45}
        };

        #endregion

        #region UnityMethods

        private void Awake()
        {
            nextRoomWindowController = FindObjectOfType<NextRoomWindowController>();

            random = new Random();
            // Without an InputController a private PlayerControls is created and enabled, so the
            // stand-up handlers still receive input.
            if (!InputController.Instance)
            {
                mallControls = new PlayerControls();
                mallControls.Enable();
            }
            else
            {
                mallControls = InputController.Instance.PlayerControls;
            }

            // If the player hasn't cleared the puzzle, remove this correct path and its path definition
            if (!SaveDataManager.Instance.IsPuzzleCleared(Progress.Puzzles.DEPuzzleId.BrokenCircuitsA))
            {
                // Removing the path from both collections keeps them in step, so that path neither
                // completes nor needs a scene until the puzzle is cleared.
                pathToScene.Remove("East-South-East-North-East-South");
                correctPaths.Remove("East-South-East-North-East-South");
            }
        }

        private void Start()
        {
            InitializeTimeMaze();
            NextRoomsPersistenceRepository.Instance.AddVisitedSection(DENextRoomSection.TimeMaze);
        }

        private void OnDestroy()
        {
            // Returns the game clock to its default time when this object goes away.
            DETimeSettingsEvent.Sender.SendTimeSettingsEvent(DETimeSettingsType.RestoreDefaultDateTime, default, true);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Resets the maze to its entry state: first room, empty path, clock at 12:30 on the saved
        /// date, and the 12 o'clock direction layout; it is also called after a wrong turn.
        /// </summary>
        private void InitializeTimeMaze()
        {
            isInitialRoom = true;
            initialRoomCosmetics.SetActive(isInitialRoom);
            currentPath = "";
            
            // Freeze clock
            DETimeSettingsEvent.Sender.SendTimeSettingsEvent(DETimeSettingsType.DisableTimeInteractions, default, false);
            
            currentHour = 12;
            currentMinute = 30;
            var dateTime = SaveDataManager.Instance.GetCurrentDateTime();
            var newDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, currentHour, currentMinute, dateTime.Second);
            ShiftTriggerZones(HourShifts[currentHour]); // Set default maze 
            DETimeSettingsEvent.Sender.SendTimeSettingsEvent(DETimeSettingsType.SetDateTime, newDateTime, true);
        }

        private void RandomizeTimeMaze()
        {
            var currentDateTime = SaveDataManager.Instance.GetCurrentDateTime();

            // Prepare list of hours excluding the current one
            var availableHours = HourShifts.Keys.Where(hour => hour != currentHour).ToList();

            int newHour;
            if (availableHours.Count > 0)
            {
                // Select a random hour from the available list
                var randomIndex = random.Next(availableHours.Count);
                newHour = availableHours[randomIndex];
            }
            else
            {
                // In case there's only one hour in the dictionary, allow it to be chosen, even if it's the same.
                var randomIndex = random.Next(HourShifts.Count);
                newHour = HourShifts.Keys.ToList()[randomIndex];
            }
            
            Debug.Log($"NewHour: Selected {newHour} (previous was {currentHour})");
            
            // Lookup the corresponding minute
            var newMinute = HourToMinutes[newHour];
            
            // Update currentHour and currentMinute
            currentHour = newHour;
            currentMinute = newMinute;
            
            // Update Maze Configuration
            ShiftTriggerZones(HourShifts[newHour]);

            // Send the new time (preserving the original date)
            var newDateTime = new DateTime(
                currentDateTime.Year,
                currentDateTime.Month,
                currentDateTime.Day,
                newHour,
                newMinute,
                currentDateTime.Second
            );

            DETimeSettingsEvent.Sender.SendTimeSettingsEvent(DETimeSettingsType.SetDateTime, newDateTime, true);
        }

        /// <summary>
        /// Each direction list has four entries, so triggerZones must hold no more than four zones
        /// or the indexing throws.
        /// </summary>
        private void ShiftTriggerZones(List<TimeMazeDirection> newDirections)
        {
            for (var i = 0; i < triggerZones.Count; i++)
            {
                var triggerzone = triggerZones[i];
                var direction = newDirections[i];
                triggerzone.SetMazeDirection(direction);
            }
        }

        /// <summary>
        /// Prefix test: the path's segments must equal the first segments of some correct path; for
        /// example, North-West matches North-West-South but not North-South.
        /// </summary>
        private bool IsThereAValidPath(string path)
        {
            if (string.IsNullOrEmpty(path) || correctPaths == null || correctPaths.Count == 0)
                return false;

            // Empty segments are dropped, so a doubled dash does not create a blank step.
            var pathSegments = path.Split(pathDelimiter, StringSplitOptions.RemoveEmptyEntries);
            if (pathSegments.Length == 0)
                return false;

            int currentPathSegments = pathSegments.Length;

            foreach (var validPath in correctPaths)
            {
                if (string.IsNullOrEmpty(validPath)) continue;

                var validSegments = validPath.Split(pathDelimiter, StringSplitOptions.RemoveEmptyEntries);

                // The valid path must have at least as many segments as 'path'
                // and its first segments must match those of 'path'
                if (validSegments.Length >= currentPathSegments && pathSegments.Length >= currentPathSegments)
                {
                    bool match = true;
                    for (int i = 0; i <= currentPathSegments - 1; i++)
                    {
                        if (validSegments[i] != pathSegments[i])
                        {
                            match = false;
                        }
                    }

                    if (match)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exact test: the whole path must equal a correct path segment by segment; unlike the
        /// prefix test, empty segments are kept here.
        /// </summary>
        private bool HasReachEndOfPath(string path)
        {
            var pathSegments = path.Split(pathDelimiter);
            int numberOfInputSegments = pathSegments.Length;

            foreach (var validPath in correctPaths)
            {
                var validSegments = validPath.Split(pathDelimiter);

                // Check that validPath has exactly the same number of segments
                // and that all segments match
                if (validSegments.Length == numberOfInputSegments &&
                    validSegments.SequenceEqual(pathSegments))
                {
                    return true;
                }
            }
            
            return false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Called by a trigger zone with the zone's fixed initialDirection and its current
        /// direction; cts is the zone's token source and is cancelled and disposed inside the
        /// transition callback.
        /// </summary>
        public async UniTask EnterTimeMazeRoom(TimeMazeDirection initialDirection,TimeMazeDirection newDirection, CancellationTokenSource cts)
        {
            // Enum names are appended, so entering North and then West gives the path North-West.
            currentPath = currentPath.IsNullOrWhitespace() ? $"{newDirection}" : $"{currentPath}{pathDelimiter}{newDirection}";
            Debug.Log("CurrentPath: " + currentPath);
            // The exact check comes first, so a completed path loads its scene even though it also
            // passes the prefix test.
            if (HasReachEndOfPath(path: currentPath))
            {
                // Unfreeze clock
                DETimeSettingsEvent.Sender.SendTimeSettingsEvent(DETimeSettingsType.RestoreDefaultDateTime, default, true);
                var targetScene = pathToScene[currentPath];
                DEMallEvent.Sender.SendNextRoomSceneLoadedEvent("TimeMaze", targetScene);
            }
            else if (IsThereAValidPath(path: currentPath))
            {
                // Leaving the first room clears isInitialRoom, which hides its cosmetics on the
                // next reset and disables the south-door exit below.
                isInitialRoom = false;
                RandomizeTimeMaze();
                // The callback runs inside the transition, stopping the zone's walk before
                // teleporting the player to the south spawn; EnterRoom then walks them in and
                // turns the exit volume back on.
                await nextRoomWindowController.TriggerTransitionAnimation(() =>
                {
                    cts.Cancel();
                    cts.Dispose();
                    return ResetPlayerPosition();
                });
                await EnterRoom();
            }
            else
            {
                // Walking back out the south side of the first room leaves to the hallway instead
                // of counting as a wrong turn.
                if (initialDirection == TimeMazeDirection.South && isInitialRoom)
                {
                    // Unfreeze clock
                    DETimeSettingsEvent.Sender.SendTimeSettingsEvent(DETimeSettingsType.RestoreDefaultDateTime, default, true);
                    DEMallEvent.Sender.SendNextRoomSceneLoadedEvent("TimeMaze", OS.DEScene.NextRoomHallway, "TimeMaze");
                    return;
                }

                // A wrong turn resets the path, hour and zone layout before dropping the player at
                // wrongPathTransform.
                await nextRoomWindowController.TriggerTransitionAnimation(() =>
                {
                    cts.Cancel();
                    cts.Dispose();
                    InitializeTimeMaze();
                    return ResetAfterTakingWrongPath();
                });
               
            }
        }

        #endregion

        #region Private Async

        private async UniTask ResetPlayerPosition()
        {
            // The exit volume stays off while the player is repositioned; EnterRoom turns it back
            // on after the walk-in.
            exitRoomVolume?.SetActive(false);
            initialRoomCosmetics.SetActive(isInitialRoom);
            playerMovementController.DisablePlayerManualMovement();
            playerMovementController.TeleportTo(southEntranceSpawnPoint);
            await UniTask.Yield();
        }

        /// <summary>
        /// Movement stays disabled after the fall until the player presses a move or interact
        /// input, which the handlers subscribed at the end pick up.
        /// </summary>
        private async UniTask ResetAfterTakingWrongPath()
        {
            initialRoomCosmetics.SetActive(isInitialRoom);
            playerMovementController.DisablePlayerManualMovement();
            playerMovementController.TeleportTo(wrongPathTransform);
            playerAnimationController.PlayAnimation(DENextRoomsPlayerAnimation.FallDown);
            await UniTask.Delay(TimeSpan.FromSeconds(0.3f));
            Audio.AudioController.PlayOneShot(FMODEvents.Instance.nr_TimeMazeWrongPath);
            mallControls.MallPlayer.PlayerMovement.performed+= AttemptToStandup;
            mallControls.MallPlayer.Interact.performed+= AttemptToStandup;
        }

        /// <summary>
        /// Unsubscribes both handlers on the first input, so one fall leads to exactly one
        /// stand-up.
        /// </summary>
        private async void AttemptToStandup(InputAction.CallbackContext obj)
        {
            playerMovementController.DisablePlayerManualMovement();
            mallControls.MallPlayer.PlayerMovement.performed-= AttemptToStandup;
            mallControls.MallPlayer.Interact.performed-= AttemptToStandup;
            await MakePlayerStandup();
        }
        
        private async UniTask MakePlayerStandup()
        {
            playerAnimationController.PlayAnimation(DENextRoomsPlayerAnimation.StandUp);
            // Manual movement returns only after the 1.8 second stand-up delay.
            await UniTask.Delay(TimeSpan.FromSeconds(1.8f));
            playerMovementController.EnablePlayerManualMovement();
        } 

        private async UniTask EnterRoom()
        {
            playerMovementController.DisablePlayerManualMovement();
            await playerMovementController.MoveToLocation(southEntranceEndWalkingPoint.position);
            exitRoomVolume?.SetActive(true);
            playerMovementController.EnablePlayerManualMovement();
        }

        #endregion
    }
}
