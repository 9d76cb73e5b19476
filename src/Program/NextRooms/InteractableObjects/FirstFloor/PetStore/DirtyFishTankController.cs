/*
 * Runs a dusty fish tank whose dust layer the player wipes off in a Sketchy drawing window. The
 * tank shows that drawing as a texture through a MaterialPropertyBlock on a dust renderer. At
 * Initialize, the saved PNG for the assigned animal's sketch is loaded from the user's folder.
 * While the tank is being cleaned, Sketchy events push raw RGBA pixels that replace the texture
 * live, and each update counts fully transparent pixels to decide whether the cleaning achievement
 * is unlocked. Closing the interaction saves and closes the Sketchy window.
 */
using System;
using System.Collections.Generic;
using Audio;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event;
using Event.NextRooms;
using Files;
using Models.NextRooms;
using Models;
using Progress;
using Program.Mall;
using Program.NextRooms.InteractableObjects.PetStore;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Windows;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using Object = UnityEngine.Object;
using static StringConstants.FileSysConstants;
using Program.Sketchy;
using Steam;
using Unity.Collections;
using Sirenix.Utilities;

namespace Program.NextRooms.InteractableObjects.FirstFloor.PetStore
{
    public class DirtyFishTankController : NextRoomsInteractable, IDESubscriber<DESketchyEvent>
    {
        [SerializeField] private PetStoreAnimal petStoreAnimal;
        
        /// <summary> Specific Dialogues </summary>
        [SerializeField] private string initialDialogueId = "DirtyFishTank_InitialDialogue";
        [SerializeField] private string lightsOffDialogueId = "DirtyFishTank_LightsOff";
        [SerializeField] private string interactingDialogueId = "Generic_Interacting_Option";
        [SerializeField] private bool overrideLightsOff = true;
        
        [SerializeField] private string dirtyFishTankMaterialTextureName;
        [SerializeField] private Renderer dustRenderer;
        
        /// <summary>
        /// Fraction of fully transparent dust pixels needed for the tank to count as clean. For
        /// example, 9,920 clear pixels out of 10,000 gives 0.992, which passes.
        /// </summary>
        private float clearThreshold = 0.992f;
        
        /// <summary>
        /// Each animal picks its own sketch file. Indexing this map with an animal that isn't
        /// listed throws KeyNotFoundException in SyncInteractableImage and ReceiveMessage.
        /// </summary>
        private Dictionary<PetStoreAnimal, string> petStoreAnimalToSketchyFilePath = new()
        {
            {PetStoreAnimal.Snake, "petStore/dirtyFishTank_a.skt"},
            {PetStoreAnimal.Tortoise, "petStore/dirtyFishTank_b.skt"},
        };
        
        private readonly Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();

        /// <summary> Sketchy Window </summary>
        private string sketchyPath;
        /// <summary>
        /// Holds the dust texture override, so the shared material is never changed.
        /// </summary>
        private MaterialPropertyBlock propertyBlock;
        /// <summary>
        /// Owned by this component and destroyed in OnDestroy or when replaced, so old textures
        /// don't pile up.
        /// </summary>
        private Texture2D cachedDustTexture;
        
        protected override NextRoomsInteractableType InteractableType
        {
            get => NextRoomsInteractableType.Directional;
        }

        protected override NextRoomsInteractableAnimationType InteractableAnimationType
        {
            get => NextRoomsInteractableAnimationType.Interact;
        }

        protected override string InteractableID
        {
            get => "XPetStore_DirtyFishTank";
        }
        
        private void Start()
        {
            BindDialogueActions();
        }

        /// <summary>
        /// The property block starts as a copy of the renderer's current overrides, so existing
        /// values survive when the texture is added.
        /// </summary>
        public override async void Initialize()
        {
            base.Initialize();
            propertyBlock = new MaterialPropertyBlock();
            dustRenderer.GetPropertyBlock(propertyBlock);
            await SyncInteractableImage();
        }

        /// <summary>
        /// Subscribed on enable but removed only on destroy, so sketch events still arrive while
        /// the object is disabled.
        /// </summary>
        private void OnEnable()
        {
            DESketchyObserver.Instance.AddSubscriber(this);
        }

        private void OnDestroy()
        {
            DESketchyObserver.Instance.DeleteSubscriber(this);
            if (cachedDustTexture)
            {
                Destroy(cachedDustTexture);
                cachedDustTexture = null;
            }
        }

        /// <summary>
        /// The PNG path is resolved from the sketch file's texturePath under the current user's
        /// folder. It is resolved on the first call, or again when a finished window setup forces
        /// it. If the file is missing, the call quietly leaves the current texture as it is.
        /// </summary>
        private async UniTask SyncInteractableImage(bool isDirtyWindowSetupComplete = false)
        {
            if (sketchyPath.IsNullOrWhitespace() || isDirtyWindowSetupComplete)
            {
                var readFromDiskResult = await FileIO.ReadFileFromFilePath(petStoreAnimalToSketchyFilePath[petStoreAnimal]);
                var sketchy = (DESketchy)readFromDiskResult.data;
                var user = SaveDataManager.Instance.GetCurrentUser();
                sketchyPath = System.IO.Path.Combine(Application.persistentDataPath, GameDataFileSysPath, user.ToString(), SketchyDataPath, sketchy.texturePath + ".png");
            }
            
            if (System.IO.File.Exists(sketchyPath))
            {
                var textureData = System.IO.File.ReadAllBytes(sketchyPath);
                // LoadImage resizes the texture to the decoded image, so these dimensions only
                // matter for the first allocation.
                var textureDimensions = new Vector2(516, 516);

                if (!cachedDustTexture)
                {
                    cachedDustTexture = new Texture2D((int)textureDimensions.x, (int)textureDimensions.y);
                    cachedDustTexture.filterMode = FilterMode.Point;
                }

                // If decoding fails, the error is logged and the renderer keeps its previous
                // texture.
                if (!cachedDustTexture.LoadImage(textureData))
                {
                    Debug.LogError("Failed to load image data into texture.");
                    return;
                }

                propertyBlock.SetTexture(dirtyFishTankMaterialTextureName, cachedDustTexture);
                dustRenderer.SetPropertyBlock(propertyBlock);
            }
        }

        /// <summary>
        /// Uses this tank's own option ids, so Leave goes through DismissDirtyFishTank rather than
        /// plain DismissInteractable.
        /// </summary>
        private void BindDialogueActions()
        {
            DENextRoomsDialogue inspectDialogue = InteractableDialogues.GetDialogueById("InspectDirtyFishTank");
            dialogueActions.Add(inspectDialogue, InspectFishTank);
            
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("LeaveDirtyFishTank");
            dialogueActions.Add(leaveDialogue, DismissDirtyFishTank);
        }

        /// <summary>
        /// Closes the Sketchy window only if an interaction is open, so minimizing while idle
        /// leaves the window alone.
        /// </summary>
        public override void OnNextRoomsMinimized()
        {
            if (!IsInteracting)
                return;

            DismissDirtyFishTank();
        }

        /// <summary>
        /// Saves the sketch before closing so the dust state is written to disk. This method is
        /// also the window's close callback, so closing the window by other means closes the
        /// interaction as well.
        /// </summary>
        private void DismissDirtyFishTank()
        {
            // Close Sketchy window on dismissal
            if (!petStoreAnimalToSketchyFilePath.TryGetValue(petStoreAnimal, out var filePath)) 
                return;
            
            var sketchyWindow = DEWindowManager.Instance.GetWindow(filePath);
            if (sketchyWindow)
            {
                var sketchyController = sketchyWindow.GetComponent<SketchyController>();
                if (sketchyController)
                {
                    sketchyController.FileSaveMenuAction();
                }
                
                sketchyWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);                
            }
            DismissInteractable();
        }

        /// <summary>
        /// Opens the sketch as a window that depends on the mall software, then sends the
        /// interacting dialogue. The dialogue's placeholder is filled with the localized file name
        /// plus ".skt".
        /// </summary>
        private async void InspectFishTank()
        {
            if (petStoreAnimalToSketchyFilePath.TryGetValue(petStoreAnimal, out var filePath))
            {
                var fileToOpen = await FileIO.ReadFileFromFilePath(filePath);

                var fileData = fileToOpen.data;
                var softwareType = fileToOpen.type.GetSoftwareType();
                var filepath = fileToOpen.GetFilepath();

                await fileData.OpenFileAction(new WindowRecipe(
                    softwareType,
                    filepath,
                    WindowSpawningType.Buffer,
                    default,
                    default, 
                    TaskbarTabType.Buffer,
                    dependantSoftware: DESoftwareType.Mall,
                    closeWindowCallback: DismissDirtyFishTank));

                var formattedFileName = await LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
                var secondaryDialogueValues = new List<(string, IList<object>)>
                {
                    (interactingDialogueId, new object[]{ formattedFileName + ".skt" })
                };

                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(interactingDialogueId), dialogueActions, 
                    secondaryDialogueValues);
            }
        }
        
        public override void InteractAction()
        {
            base.InteractAction();
            
            // The usual dialogue appears only after the BrokenCircuitsA puzzle is cleared. Before
            // that, the lights-off dialogue is shown with the same action map.
            if (SaveDataManager.Instance.IsPuzzleCleared(Progress.Puzzles.DEPuzzleId.BrokenCircuitsA))
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
                return;
            }
            
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(lightsOffDialogueId), dialogueActions);
            return;
        }

        /// <summary>
        /// Only events for this tank's sketch file are handled. A finished setup re-resolves the
        /// path and reloads the PNG, and a live update swaps in the new pixels.
        /// </summary>
        public void ReceiveMessage(DESketchyEvent deEvent)
        {
            if (deEvent.EventType == DESketchyEventType.FinishDirtyWindowSetup && deEvent.Filepath == petStoreAnimalToSketchyFilePath[petStoreAnimal])
            {
                SyncInteractableImage(true).Forget();
            }
            else if (deEvent.EventType == DESketchyEventType.DirtyWindowUpdate && deEvent.Filepath == petStoreAnimalToSketchyFilePath[petStoreAnimal])
            {
                ApplyRawTextureData(deEvent.ImageRawData, deEvent.TextureDimensions.x, deEvent.TextureDimensions.y);
                
                // The achievement check comes first, so the full pixel scan runs only while the
                // achievement is still locked.
                if (!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.CleanReptileTank) && IsDustTextureAllClear())
                {
                    SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.CleanReptileTank);
                }
            }
        }
        
        /// <summary>
        /// LoadRawTextureData needs a buffer that exactly matches the texture's size and format.
        /// For a 100×100 RGBA32 texture with no mipmaps, that is 40,000 bytes. The texture is
        /// recreated whenever any of these properties differ, including when the cached texture
        /// came from LoadImage with another format.
        /// </summary>
        private void ApplyRawTextureData(NativeArray<byte> rawPixels, int width, int height)
        {
            if (!cachedDustTexture || cachedDustTexture.width != width || cachedDustTexture.height != height ||
                cachedDustTexture.format != TextureFormat.RGBA32 || cachedDustTexture.mipmapCount != 1)
            {
                if (cachedDustTexture)
                {
                    Destroy(cachedDustTexture);
                }
                cachedDustTexture = new Texture2D(width, height, TextureFormat.RGBA32, false, false);
                cachedDustTexture.filterMode = FilterMode.Point;
            }
            
            cachedDustTexture.LoadRawTextureData(rawPixels);
            // Apply sends the new pixels to the GPU. Without it, the renderer keeps showing the
            // old dust.
            cachedDustTexture.Apply();

            propertyBlock.SetTexture(dirtyFishTankMaterialTextureName, cachedDustTexture);
            dustRenderer.SetPropertyBlock(propertyBlock);
        }
        
        /// <returns>Percentage of pixels that have been cleared</returns>
        private float GetDustClearPercentage()
        {
            // Reads the pixel buffer as Color32 values, one per pixel, with no copy. A pixel
            // counts as clear only when its alpha is exactly 0.
            var pixels = cachedDustTexture.GetRawTextureData<Color32>();
        
            var clearCount = 0;
            foreach (var pixel in pixels)
            {
                if (pixel.a == 0)
                    clearCount++;
            }
        
            var totalPixels = pixels.Length;
            // With 10,000 pixels and 9,950 clear, this gives 0.995. An empty texture gives 0/0,
            // which is NaN, and any comparison with the threshold is then false.
            var percentageCleared = (float)clearCount / totalPixels;
            return percentageCleared;
        }

        private bool IsDustTextureAllClear()
        {
            return GetDustClearPercentage() >= clearThreshold;
        }
        
        private async void ReloadTextureFromDisk()
        {
            if (sketchyPath.IsNullOrWhitespace())
            {
                var readFromDiskResult = await FileIO.ReadFileFromFilePath(petStoreAnimalToSketchyFilePath[petStoreAnimal]);
                var sketchy = (DESketchy)readFromDiskResult.data;
                var user = SaveDataManager.Instance.GetCurrentUser();
                sketchyPath = System.IO.Path.Combine(Application.persistentDataPath, GameDataFileSysPath, user.ToString(), SketchyDataPath, sketchy.texturePath + ".png");
            }

            if (!System.IO.File.Exists(sketchyPath))
            {
                Debug.LogWarning($"Texture file not found: {sketchyPath}");
                return;
            }

            byte[] imageData = System.IO.File.ReadAllBytes(sketchyPath);

            if (!cachedDustTexture)
            {
                cachedDustTexture = new Texture2D(516, 516, TextureFormat.RGBA32, false, false);
            }

            if (cachedDustTexture.LoadImage(imageData))
            {
                cachedDustTexture.Apply();

                propertyBlock.SetTexture(dirtyFishTankMaterialTextureName, cachedDustTexture);
                dustRenderer.SetPropertyBlock(propertyBlock);
            }
            else
            {
                Debug.LogError("❌ Failed to load image data.");
            }
        }
    }
}
