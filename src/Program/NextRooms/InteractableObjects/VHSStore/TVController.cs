/*
 * Drives the video store TV. While BrokenCircuitsA is cleared, it loops a default slideshow on a
 * private copy of the screen material and plays white noise; otherwise the screen is hidden.
 * Interacting searches the inventory folder for a known VHS file name and offers to insert the
 * movie found. Inserting replaces the slideshow with that movie's frames and asks the mall window
 * to play the movie's track. movieInInventory passes the found movie from InteractAction to
 * InsertMovie, and playMovieCoroutineRef ensures a running slideshow is stopped before another
 * starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Audio;
using Files;
using FMOD.Studio;
using Models;
using Models.NextRooms;
using Program.Mall;
using Program.NextRooms.Player;
using Progress;
using Progress.Puzzles;
using UnityEngine;
using Utils;
using Event.NextRooms;
using Windows;
using Sirenix.Serialization;
using Cysharp.Threading.Tasks;
using Debug = UnityEngine.Debug;

namespace Program.NextRooms.InteractableObjects.VHSStore
{
    public class TVController : NextRoomsInteractable
    {
        #region Editables

        /// <summary>
        /// URP-style base texture property, set on each slide change.
        /// </summary>
        private static readonly int MainTex = Shader.PropertyToID("_BaseMap");

        /// <summary>
        /// Frames looped whenever no movie is playing.
        /// </summary>
        [SerializeField] private List<Sprite> defaultMoviePath;
        [SerializeField] private Renderer vhsScreenRenderer;
        [SerializeField] private Material vhsScreenMaterial;
        /// <summary>
        /// Odin-serialized because Unity's own serializer cannot store a Dictionary. It needs an
        /// entry for every movie in movieFilePaths, or InsertMovie fails on lookup.
        /// </summary>
        [OdinSerialize] private Dictionary<DENextRoomVhsMovie, List<Sprite>> movieImages;
        /// <summary>
        /// Maps inventory file names to movies; GetMovieFromInventory returns the first match it
        /// meets while enumerating, so only one movie is ever picked.
        /// </summary>
        public static Dictionary<string, DENextRoomVhsMovie> movieFilePaths = new Dictionary<string, DENextRoomVhsMovie>
        {
            { "Rod&Reel", DENextRoomVhsMovie.BassMasters },
            { "SlasherFest", DENextRoomVhsMovie.SlasherFest },
            { "DreamInGouache", DENextRoomVhsMovie.ClosetPop },
            { "GenericMovieCase_1", DENextRoomVhsMovie.BlueberrySummer },
            { "GenericMovieCase_2", DENextRoomVhsMovie.AppleSpring },
            { "GenericMovieCase_3", DENextRoomVhsMovie.WinterMelon }
        };
       
        [SerializeField] private string lightsOffDialogueId = "VhsTVLightsOff";
        [SerializeField] private string watchingMovieDialogueId = "VhsTVWatchingMovie";
        [SerializeField] private string movieInsertDialogueId = "VhsTVWithMovie";
        [SerializeField] private string watchingSpecialMovieDialogueId = "VhsTV_WatchingSpecialMovie";
        [SerializeField] private string specialMovieInsertMovieDialogueId = "VhsTV_WithSpecialMovie";
        /// <summary>
        /// Seconds each slide stays on screen.
        /// </summary>
        [SerializeField] private float timeBetweenSlides = 2;

        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();

        /// <summary>
        /// Localized and filled into the insert and watching dialogues.
        /// </summary>
        public static Dictionary<DENextRoomVhsMovie, string> insertMovieLocKeys = new Dictionary<DENextRoomVhsMovie, string>
        {
            { DENextRoomVhsMovie.BassMasters, "MovieName_Rod" },
            { DENextRoomVhsMovie.SlasherFest, "MovieName_Slasher" },
            { DENextRoomVhsMovie.ClosetPop, "MovieName_Closet" },
            { DENextRoomVhsMovie.BlueberrySummer, "MovieName_Unmarked1" },
            { DENextRoomVhsMovie.AppleSpring, "MovieName_Unmarked2" },
            { DENextRoomVhsMovie.WinterMelon, "MovieName_Unmarked3" }
        };
        
        /// <summary>
        /// Soundtrack requested from the mall window when the movie is inserted.
        /// </summary>
        public static Dictionary<DENextRoomVhsMovie, DETrackId> movieOsts = new Dictionary<DENextRoomVhsMovie, DETrackId>
        {
            { DENextRoomVhsMovie.BassMasters, DETrackId.RodAndReel },
            { DENextRoomVhsMovie.SlasherFest, DETrackId.SlasherFest },
            { DENextRoomVhsMovie.ClosetPop, DETrackId.DreamInGauche },
            { DENextRoomVhsMovie.BlueberrySummer, DETrackId.BlueberrySummer },
            { DENextRoomVhsMovie.AppleSpring, DETrackId.AppleSpring },
            { DENextRoomVhsMovie.WinterMelon, DETrackId.WinterMelon }
        };

        private bool areLightsOn;
        private string inventoryDirectoryID = StringConstants.FileSysConstants.Maximus.InventoryFolderId;
        /// <summary>
        /// A per-instance copy, so changing its texture leaves the shared material asset untouched.
        /// </summary>
        private Material activeVhsScreenMaterial;

        /// <summary>
        /// Set by InteractAction and read by InsertMovie; InsertMovie relies on InteractAction
        /// having found a movie first.
        /// </summary>
        private DENextRoomVhsMovie movieInInventory;
        private Coroutine playMovieCoroutineRef;
        private EventInstance vhsAudioWhiteNoiseEventInstance;

        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XVhsStore_TV";

        #endregion
        
        private void Start()
        {
            BindDialogueActions();
        }

        /// <summary>
        /// Stops the looping white noise so it does not outlive the TV.
        /// </summary>
        private void OnDestroy()
        {
            AudioController.Instance.StopOneShotEvent(vhsAudioWhiteNoiseEventInstance);
        }

        public override void Initialize()
        {
            base.Initialize();
            
            areLightsOn = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.BrokenCircuitsA);

            activeVhsScreenMaterial = new Material(vhsScreenMaterial);
            vhsScreenRenderer.material = activeVhsScreenMaterial;
            // The screen is hidden and its texture cleared when the lights are off.
            vhsScreenRenderer.enabled = areLightsOn;

            if (!areLightsOn)
            {
                vhsScreenRenderer.material.SetTexture(MainTex, null);
                return;
            }

            playMovieCoroutineRef = StartCoroutine(PlayVhsMovie(defaultMoviePath));
        }

        /// <summary>
        /// White noise starts only once the scene is fully loaded, and only when the lights are on.
        /// </summary>
        public override void OnSceneFullyLoaded()
        {
            base.OnSceneFullyLoaded();
            if (areLightsOn)
            {
                vhsAudioWhiteNoiseEventInstance = AudioController.PlayNextRooms3DAudioEvent(FMODEvents.Instance.nr_tvWhiteNoise, transform);
            }
        }
        
        private void BindDialogueActions()
        {
            var insert = InteractableDialogues.GetDialogueById("VhsTv_Insert");
            dialogueActions.Add(insert, InsertMovie);
            
            var dismiss = InteractableDialogues.GetDialogueById("LeaveTV");
            dialogueActions.Add(dismiss, DismissTV);
        }

        /// <summary>
        /// Dismisses whether or not an interaction is running.
        /// </summary>
        public override void OnNextRoomsMinimized()
        {
            DismissTV();
        }

        public void DismissTV()
        {
            DismissInteractable();
        }

        /// <summary>
        /// Reverts to the idle state: stops the movie slideshow, sets the mall track to None, and
        /// restarts the default frames.
        /// </summary>
        public void StopPlayingMovieFromTV()
        {
            if (playMovieCoroutineRef != null)
            {
                StopCoroutine(playMovieCoroutineRef);
                playMovieCoroutineRef = null;
            }

            var mallWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            NextRoomWindowController nextRoomWindowController = mallWindow.GetComponent<NextRoomWindowController>();
            
            if (nextRoomWindowController)
            {
                nextRoomWindowController.UpdateAndPlayNewSoftwareTrack(DETrackId.None);
            }
            playMovieCoroutineRef = StartCoroutine(PlayVhsMovie(defaultMoviePath));
        }
        
        /// <summary>
        /// Lights off gives the lights-off dialogue. With no movie file, the without-movie dialogue
        /// is shown. Otherwise the insert prompt is shown with the movie name filled in, and
        /// unmarked movies use the special dialogue IDs.
        /// </summary>
        public override async void InteractAction()
        {
            // Interact action will always call parent init
            base.InteractAction();

            if (!areLightsOn)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(lightsOffDialogueId), dialogueActions);
                return;
            }

            // Awaited, so movieInInventory is set before the insert option can be offered.
            movieInInventory = await GetMovieFromInventory();
            
            if (movieInInventory == DENextRoomVhsMovie.None)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById("VhsTVWithoutMovie"), dialogueActions);
                return;
            }
            
            bool isUnmarkedMovie = IsUnmarkedMovie(movieInInventory);
            var movieNameLocKey = await LocalizationUtils.GetLocalizedNextRoomsString(insertMovieLocKeys[movieInInventory]);
            List<(string dialogueID, IList<object> replacements)> replacements = new()
            {
                (isUnmarkedMovie ? "VhsTV_WithSpecialMovie" : "VhsTV_WithMovie", new object[] { movieNameLocKey})
            };
            
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(isUnmarkedMovie ? specialMovieInsertMovieDialogueId : movieInsertDialogueId), dialogueActions, replacements);
        }

        /// <summary>
        /// Checks each known file name in the inventory folder one after another and returns the
        /// first that exists, or None when none do.
        /// </summary>
        private async UniTask<DENextRoomVhsMovie> GetMovieFromInventory()
        {
            foreach (var (filePath, movieId) in movieFilePaths)
            {
                var fileExists = await FileIO.IsFileOnDirectory(inventoryDirectoryID, filePath, DEUser.NotSet);
                if (fileExists)
                {
                    return movieId;
                }
            }

            return DENextRoomVhsMovie.None;
        }
        
        /// <summary>
        /// Runs from the "VhsTv_Insert" option. It replaces any running slideshow, plays the insert
        /// sound, starts the movie frames, switches the soundtrack, and then announces the movie.
        /// </summary>
        private async void InsertMovie()
        {
            if (playMovieCoroutineRef != null)
            {
                StopCoroutine(playMovieCoroutineRef);
                playMovieCoroutineRef = null;
            }
            
            AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_VhsInsert, transform);
            var movieSprite = movieImages[movieInInventory];
            playMovieCoroutineRef = StartCoroutine(PlayVhsMovie(movieSprite));
            
            var mallWindow = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall);
            NextRoomWindowController nextRoomWindowController = mallWindow.GetComponent<NextRoomWindowController>();
            var movieTrackId = movieOsts[movieInInventory];

            if (nextRoomWindowController)
            {
                nextRoomWindowController.UpdateAndPlayNewSoftwareTrack(movieTrackId);
            }
            
            bool isUnmarkedMovie = IsUnmarkedMovie(movieInInventory);
            var movieNameLocKey = await LocalizationUtils.GetLocalizedNextRoomsString(insertMovieLocKeys[movieInInventory]);
            List<(string dialogueID, IList<object> replacements)> replacements = new()
            {
                (isUnmarkedMovie ? "VhsTV_WatchingSpecialMovie" : "VhsTV_WatchingMovie", new object[] { movieNameLocKey})
            };
            
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(isUnmarkedMovie ? watchingSpecialMovieDialogueId : watchingMovieDialogueId), dialogueActions, replacements);
        }

        /// <summary>
        /// Loops forever, cycling frames; for example, 3 sprites show indexes 0, 1, 2, 0, and so
        /// on, each for timeBetweenSlides seconds. An empty list ends at once and leaves the
        /// current texture unchanged.
        /// </summary>
        private IEnumerator PlayVhsMovie(List<Sprite> movieSprites)
        {
            if (!movieSprites.Any()) yield break;
            
            var timeInBetween = new WaitForSeconds(timeBetweenSlides);
            var index = 0;
            while (true)
            {
                // Renderer.material is the copy assigned in Initialize, so only this TV changes.
                vhsScreenRenderer.material.SetTexture(MainTex, movieSprites[index].texture);
                index = (index + 1) % movieSprites.Count;
                yield return timeInBetween;
            }
        }

        /// <summary>
        /// The three generic cases count as unmarked and get the special dialogues.
        /// </summary>
        private bool IsUnmarkedMovie(DENextRoomVhsMovie movie)
        {
            return movie == DENextRoomVhsMovie.BlueberrySummer || movie == DENextRoomVhsMovie.AppleSpring || movie == DENextRoomVhsMovie.WinterMelon;
        }
    }
}
