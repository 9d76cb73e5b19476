/*
 * Shows the player's drawing from a Sketchy file on a mural in the mall and lets the player open
 * that file to draw on it. Interacting starts a conversation: its "Draw" choice opens the file's
 * window, and its "Leave" choice saves the file, closes the window and ends the interaction. While
 * the window is open, DESketchyEvent updates for the same file path stream raw RGBA pixels into a
 * cached texture, so the mural changes live. At Initialize, and after the window finishes its
 * setup, the mural is reloaded from the PNG saved under the current user's data folder instead.
 * All these paths share the cached texture and the per-renderer material instance.
 */
using System;
using System.IO;
using Event;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Progress;
using Program.NextRooms.Player;
using Program.NextRooms.Roomies;
using Windows;
using Program.Sketchy;
using Sirenix.Utilities;
using Steam;
using Unity.Collections;
using UnityEngine;
using Utils;

namespace Program.NextRooms.InteractableObjects.SecondFloor.General
{
    public class PaintingWallController : NextRoomsInteractable, IDESubscriber<DESketchyEvent>
    {
        [SerializeField] private string initialDialogueId = "PaintingWall_InitialDialogue";
        /// <summary>
        /// Virtual path of the Sketchy document. It is also the key for finding its open window and
        /// for filtering incoming sketch events.
        /// </summary>
        [SerializeField] private string sketchyFilePath = "mallSecondFloor/mural.skt";
        [SerializeField] private string interactingDialogueId = "Generic_Interacting_Option";
        /// <summary>
        /// Shader property name on the mural material that receives the texture.
        /// </summary>
        [SerializeField] private string dirtyFishTankMaterialTextureName;
        [SerializeField] private Renderer muralRenderer;
        
        /// <summary>
        /// On-disk PNG path for the sketch. It is built lazily and reused until a finished window
        /// setup forces a rebuild.
        /// </summary>
        private string sketchyPath;
        
        /// <summary>
        /// Owned by this component: it is replaced when the incoming size or format changes and
        /// destroyed in OnDestroy.
        /// </summary>
        private Texture2D cachedMuralTexture;
        /// <summary>
        /// Maps each conversation choice to the callback run when it is picked. It is filled once
        /// in Start and passed with every conversation this object sends.
        /// </summary>
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new Dictionary<DENextRoomsDialogue, Action>();
        private Material muralMaterialInstance;
        
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;
        protected override NextRoomsInteractableAnimationType InteractableAnimationType => NextRoomsInteractableAnimationType.Interact;
        protected override string InteractableID => "XSecondFloor_PaintingWall";

        private void Start()
        {
            // Dictionary.Add means each dialogue can be bound only once, so this must run a single
            // time per instance.
            BindDialogueActions();
        }
        /// <summary>
        /// async void: base setup and the material instance are ready as soon as this returns,
        /// while the image load from disk finishes later.
        /// </summary>
        public override async void Initialize()
        {
            base.Initialize();
            // Reading Renderer.material gives this renderer its own material copy, so texture
            // changes affect only this mural.
            muralMaterialInstance = muralRenderer.material;
            await SyncInteractableImage();
        }
        
        private void BindDialogueActions()
        {
            DENextRoomsDialogue drawDialogue = InteractableDialogues.GetDialogueById("Draw");
            dialogueActions.Add(drawDialogue, DrawMural);
            
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissPaintingWall);
        }
        
        /// <summary>
        /// Closes the drawing window and ends the interaction when the mall view is minimized
        /// mid-interaction; does nothing when not interacting.
        /// </summary>
        public override void OnNextRoomsMinimized()
        {
            if (!IsInteracting)
                return;
            
            DismissPaintingWall();
        }

        /// <summary>
        /// Saves the drawing before closing its window so edits are kept, then ends the interaction
        /// even if no window was open. DrawMural also hands this to the window recipe.
        /// </summary>
        private void DismissPaintingWall()
        {
            WindowController sketchyWindow = DEWindowManager.Instance.GetWindow(sketchyFilePath);
            if (sketchyWindow)
            {
                SketchyController sketchyController = sketchyWindow.GetComponent<SketchyController>();
                if (sketchyController)
                    sketchyController.FileSaveMenuAction();
                
                sketchyWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, true);
            }

            DismissInteractable();
        }
        /// <summary>
        /// Subscribes on enable; the matching unsubscribe happens in OnDestroy.
        /// </summary>
        private void OnEnable()
        {
            DESketchyObserver.Instance.AddSubscriber(this);
        }
        
        private void OnDestroy()
        {
            DESketchyObserver.Instance.DeleteSubscriber(this);
            if (cachedMuralTexture)
            {
                Destroy(cachedMuralTexture);
                cachedMuralTexture = null;
            }
        }

        /// <summary>
        /// Loads the file entry and opens it in its own software window tied to the Mall. It then
        /// shows the interacting conversation with the localized file name plus ".skt" inserted,
        /// and this conversation offers the same Draw/Leave choices.
        /// </summary>
        private async void DrawMural()
        {
            DEFile fileToOpen = await FileIO.ReadFileFromFilePath(sketchyFilePath, DEUser.NotSet);
            DEFileData data = fileToOpen.data;
            DESoftwareType softwareType = fileToOpen.type.GetSoftwareType();
            string filepath = fileToOpen.GetFilepath();

            await data.OpenFileAction(new WindowRecipe(softwareType, filepath, default(WindowSpawningType), default(Vector2), default(Vector2), TaskbarTabType.Buffer, false, DESoftwareType.Mall, DismissPaintingWall, false));
            
            string id = await LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
            List<(string dialogueId, IList<object> replacements)> replacements = new List<(string dialogueId, IList<object> replacements)>()
            {
                (interactingDialogueId, new object[] { $"{id}.skt" })
            };
            
            DEMallEvent.Sender.SendConversationEvent(
                    InteractableDialogues.GetDialogueById(interactingDialogueId), dialogueActions, replacements);
        }

        /// <summary>
        /// Ignores events for other file paths. Setup finished forces the PNG path to be rebuilt
        /// and reloaded from disk. A dirty update copies the streamed pixels straight into the
        /// texture and unlocks the DrawOnMural achievement if it is still locked.
        /// </summary>
        public async void ReceiveMessage(DESketchyEvent deEvent)
        {
            if (deEvent.EventType == DESketchyEventType.FinishDirtyWindowSetup && deEvent.Filepath == sketchyFilePath)
            {
                await SyncInteractableImage(true);
            }
            else if (deEvent.EventType == DESketchyEventType.DirtyWindowUpdate && deEvent.Filepath == sketchyFilePath)
            {
                ApplyRawTextureData(deEvent.ImageRawData, deEvent.TextureDimensions.x, deEvent.TextureDimensions.y);
                if (!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.DrawOnMural))
                {
                    SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.DrawOnMural);
                }
            }
        }

        public override void InteractAction()
        {
            base.InteractAction();
            
            DENextRoomsDialogue initialDialogue = InteractableDialogues.GetDialogueById(initialDialogueId); 
            DEMallEvent.Sender.SendConversationEvent(initialDialogue, dialogueActions);
        }

        /// <summary>
        /// Reuses the cached texture only when its size, RGBA32 format and single mip level match.
        /// Otherwise it is recreated, so LoadRawTextureData receives a buffer of the expected
        /// length; for example, a 256x128 update carries 256*128*4 = 131,072 bytes.
        /// </summary>
        private void ApplyRawTextureData(NativeArray<byte> rawPixels, int width, int height)
        {
            if (!cachedMuralTexture ||
                cachedMuralTexture.width != width ||
                cachedMuralTexture.height != height ||
                cachedMuralTexture.format != TextureFormat.RGBA32 ||
                cachedMuralTexture.mipmapCount != 1)
            {
                if (cachedMuralTexture)
                {
                    Destroy(cachedMuralTexture);
                }

                cachedMuralTexture = new Texture2D(width, height, TextureFormat.RGBA32, false, false);
                // Point filtering keeps pixel edges sharp when the mural is magnified.
                cachedMuralTexture.filterMode = FilterMode.Point;
            }

            cachedMuralTexture.LoadRawTextureData(rawPixels);
            // Apply uploads the CPU-side pixels to the GPU; the material shows the new drawing
            // only after this.
            cachedMuralTexture.Apply();

            muralMaterialInstance.SetTexture(dirtyFishTankMaterialTextureName, cachedMuralTexture);
        }
        /// <summary>
        /// Resolves the PNG path the same way SyncInteractableImage does, but only when none is
        /// cached, and decodes the file into the cached texture.
        /// </summary>
        private async void ReloadTextureFromDisk()
        {
            if (sketchyPath.IsNullOrWhitespace())
            {
                DEFile file = await FileIO.ReadFileFromFilePath(sketchyFilePath, DEUser.NotSet);
                DESketchy sketchyTexture = (DESketchy)file.data;
                
                DEUser currentUser = SaveDataManager.Instance.GetCurrentUser();
                
                sketchyPath = Path.Combine(Application.persistentDataPath, StringConstants.FileSysConstants.GameDataFileSysPath, currentUser.ToString(), 
                    StringConstants.FileSysConstants.SketchyDataPath, sketchyTexture.texturePath + ".png");
            }

            if (!File.Exists(sketchyPath))
            {
                Debug.LogWarning("Texture file not found: " + sketchyPath);
                return;
            }

            byte[] fileData = File.ReadAllBytes(sketchyPath);

            if (!cachedMuralTexture)
            {
                // Starting size only; LoadImage replaces the contents and resizes the texture to
                // the PNG's own dimensions.
                cachedMuralTexture = new Texture2D(516, 516, TextureFormat.RGBA32, false, false);
                cachedMuralTexture.filterMode = FilterMode.Point;
            }

            if (cachedMuralTexture.LoadImage(fileData))
            {
                cachedMuralTexture.Apply();
                
                muralMaterialInstance.SetTexture(dirtyFishTankMaterialTextureName, cachedMuralTexture);
            }
            else
            {
                Debug.LogError("❌ Failed to load image data.");
            }
        }

        /// <summary>
        /// Rebuilds sketchyPath when none is cached or when forced after window setup. The path is
        /// persistentDataPath, then the game data folder, the current user, the sketchy data
        /// folder, and the file's texturePath plus ".png". A forced rebuild picks up a changed
        /// texturePath or current user.
        /// </summary>
        private async UniTask SyncInteractableImage(bool isDirtyWindowSetupComplete=false)
        {
            if (sketchyPath.IsNullOrWhitespace() || isDirtyWindowSetupComplete)
            {
                DEFile file = await FileIO.ReadFileFromFilePath(sketchyFilePath, DEUser.NotSet);
                DESketchy sketchyTexture = (DESketchy)file.data;
                
                DEUser currentUser = SaveDataManager.Instance.GetCurrentUser();
                
                sketchyPath = Path.Combine(Application.persistentDataPath, StringConstants.FileSysConstants.GameDataFileSysPath, currentUser.ToString(), 
                    StringConstants.FileSysConstants.SketchyDataPath, sketchyTexture.texturePath + ".png");
            }

            // A missing PNG leaves the current mural texture as it is.
            if (File.Exists(sketchyPath))
            {
                byte[] imageData = File.ReadAllBytes(sketchyPath);
                Vector2 textureDimensions = new Vector2(516, 516);

                if (!cachedMuralTexture)
                {
                    cachedMuralTexture = new Texture2D((int)textureDimensions.x, (int)textureDimensions.y);
                    cachedMuralTexture.filterMode = FilterMode.Point;
                }

                // On a decode failure it returns before assigning, so the material keeps its
                // previous texture.
                if (!cachedMuralTexture.LoadImage(imageData))
                {
                    Debug.LogError("Failed to load image data into texture.");
                    return;
                }

                muralMaterialInstance.SetTexture(dirtyFishTankMaterialTextureName, cachedMuralTexture);
            }
        }
    }
}
