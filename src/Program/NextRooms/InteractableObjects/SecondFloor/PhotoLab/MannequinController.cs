/*
 * Drives a dressable mannequin: dialogue menus choose headwear, and a sketch file opened in a
 * desktop window sets the shirt and tie colors. Headwear picks go through SelectHeadwear and
 * ChangeHeadwear, which swap the visible headwear object. Sketch edits arrive as DESketchyEvent
 * messages, and ConfirmShirtAndTieSelection samples two pixels of the saved sketch image, maps
 * them to clothing colors and tints the shirt material. Each change made by the player raises
 * OnClothesChanged with a "headwear-shirt-tie" string. Initialize resets the visuals and, until
 * the photo lab puzzle is cleared, the sketch file itself; a persisted "_Finished" state restores
 * the finished outfit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Event.NextRooms;
using Files;
using Models;
using Models.NextRooms;
using Progress;
using Progress.Puzzles;
using Progress.SaveData;
using Program.NextRooms.Player;
using Sirenix.Serialization;
using TinyGiantStudio.Text;
using UnityEngine;
using Utils;
using Windows;

namespace Program.NextRooms.InteractableObjects.SecondFloor.PhotoLab
{
    public class MannequinController : NextRoomsInteractable, IDESubscriber<DESketchyEvent>
    {
        [SerializeField] string initialDialogueId = "Mannequin_InitialDialogue";

        [SerializeField] string interactingDialogueId = "Generic_Interacting_Option";

        [SerializeField] string costumeModeDialogueId = "CostumeMode";

        [SerializeField] string headwearDialogueId = "Mannequin_HeadwearDialogue";

        [SerializeField] string polaroidTakenDialogueId = "Mannequin_PolaroidDialogue";

        [SerializeField] string headwearCameraId = "HeadwearCU";

        [SerializeField] string mannequinShirtFilePath = "photolab/mannequin.skt";

        /// <summary>
        /// Texture name that marks the sketch as unedited. Initialize points the file back to this
        /// name and deletes copied textures only when they carry a different name.
        /// </summary>
        string baseShirtFilePath = "BaseShirt";

        /// <summary>
        /// Must hold an object for every headwear value passed to SelectHeadwear, because
        /// ChangeHeadwear indexes it directly and a missing key throws. TurnOffAllHeadwear walks
        /// all values.
        /// </summary>
        [OdinSerialize] Dictionary<MannequinHeadWear, GameObject> headwearReferences;

        [SerializeField] Material shirtMaterial;

        [SerializeField] Material tieMaterial;

        static readonly int ShirtColor = Shader.PropertyToID("_ShirtColor");

        static readonly int TieColor = Shader.PropertyToID("_TieColor");

        static readonly int Glitch = Shader.PropertyToID("_Glitch");

        static readonly int Dissolve = Shader.PropertyToID("_Dissolve");

        [SerializeField] Modular3DText tieText;

        [SerializeField] MeshRenderer shirtRenderer;

        [SerializeField] Renderer baseMannequinRenderer;

        /// <summary>
        /// Raised with GetCurrentMannequinState after a headwear or color change the player made.
        /// Listeners are attached and detached through the two methods below.
        /// </summary>
        public Action<string> OnClothesChanged;

        /// <summary>
        /// Pixel coordinates sampled from the sketch image for the tie and shirt colors.
        /// Texture2D.GetPixel counts from the bottom-left corner, so (250, 250) lies above and to
        /// the right of (150, 150).
        /// </summary>
        Vector2Int tieReferencePoint = new Vector2Int(250, 250);

        Vector2Int shirtReferencePoint = new Vector2Int(150, 150);

        MannequinHeadWear currentMannequinHeadWear;

        MannequinClothingColor currentShirtColor;

        MannequinClothingColor currentTieColor;

        Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();

        protected override NextRoomsInteractableType InteractableType =>
            NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.Interact;

        protected override string InteractableID => "XPhotoLab_Mannequin";

        public override async void Initialize()
        {
            // Subscribes before the first await so sketch events are received from the start.
            // OnDestroy removes the subscription.
            DESketchyObserver.Instance.AddSubscriber(this);

            base.Initialize();

            baseMannequinRenderer.material.SetFloat(Dissolve, 0f);
            baseMannequinRenderer.material.SetFloat(Glitch, 0f);

            shirtRenderer.material.SetFloat(Dissolve, 0f);
            shirtRenderer.material.SetFloat(Glitch, 0f);

            // Every load starts from no headwear and a white shirt and tie. Saved progress is
            // reapplied at the end of this method.
            currentMannequinHeadWear = MannequinHeadWear.None;
            currentShirtColor = MannequinClothingColor.None;
            currentTieColor = MannequinClothingColor.None;
            TurnOffAllHeadwear();

            if (shirtRenderer)
            {
                shirtRenderer.material.SetColor(ShirtColor, Color.white);
                shirtRenderer.material.SetColor(TieColor, Color.white);
            }
            else
            {
                Debug.LogError("[MannequinController] shirtRenderer is not assigned!");
            }

            // Until the puzzle is cleared, the sketch file is reset on every load. A copied
            // texture under a non-base name is deleted, the file points back to BaseShirt, and the
            // change is written back with UpdateFileData.
            if (!SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_PhotoLab))
            {
                DEFile shirtFile = await FileIO.ReadFileFromFilePath(mannequinShirtFilePath);
                DESketchy shirt = shirtFile.data as DESketchy;
                if (shirt != null && shirt.hasCopiedTexture && shirt.texturePath != baseShirtFilePath)
                {
                    shirt.DeleteSketchyTexture(shirt.texturePath);
                }
                if (shirt != null)
                {
                    shirt.hasCopiedTexture = false;
                    shirt.texturePath = baseShirtFilePath;
                }

                await FileIO.UpdateFileData(shirtFile);
            }

            string state = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID);
            // A finished mannequin is redressed with glasses, a blue shirt and a green tie.
            // Passing false twice skips the headwear dialogue and the OnClothesChanged event, so
            // restoring does not count as a new change.
            if (state == $"{InteractableID}_Finished")
            {
                SelectHeadwear(MannequinHeadWear.Glasses, false, false);
                currentShirtColor = MannequinClothingColor.Blue;
                currentTieColor = MannequinClothingColor.Green;
                await ChangeShirtAndTie();
            }
        }

        void Start()
        {
            BindDialogueActions();
        }

        void OnDestroy()
        {
            DESketchyObserver.Instance.DeleteSubscriber(this);
        }

        public void AddListenerToOnClothesChanged(Action<string> listener)
        {
            OnClothesChanged += listener;
        }

        public void RemoveListenerFromOnClothesChanged(Action<string> listener)
        {
            OnClothesChanged -= listener;
        }

        void BindDialogueActions()
        {
            // Back reuses StartCostumeMode, so returning from a submenu also closes the sketch
            // window. Each hat lambda captures its own enum value.
            var costumeModeDialogue = InteractableDialogues.GetDialogueById("ChoseCostumeMode");
            dialogueActions.Add(costumeModeDialogue, StartCostumeMode);

            var topHat = InteractableDialogues.GetDialogueById("TopHat");
            dialogueActions.Add(topHat, () => SelectHeadwear(MannequinHeadWear.Hat));

            var policeHat = InteractableDialogues.GetDialogueById("PoliceHat");
            dialogueActions.Add(policeHat, () => SelectHeadwear(MannequinHeadWear.PoliceCap));

            var headphones = InteractableDialogues.GetDialogueById("Headphones");
            dialogueActions.Add(headphones, () => SelectHeadwear(MannequinHeadWear.Headphones));

            var glasses = InteractableDialogues.GetDialogueById("Glasses");
            dialogueActions.Add(glasses, () => SelectHeadwear(MannequinHeadWear.Glasses));

            var wig = InteractableDialogues.GetDialogueById("Wig");
            dialogueActions.Add(wig, () => SelectHeadwear(MannequinHeadWear.Wig));

            var chosenHeadwear = InteractableDialogues.GetDialogueById("ChoseHeadwear");
            dialogueActions.Add(chosenHeadwear, DisplayHeadwearDialogue);

            var chosenShirtAndTie = InteractableDialogues.GetDialogueById("ChoseShirtAndTie");
            dialogueActions.Add(chosenShirtAndTie, SelectShirtAndTie);

            var back = InteractableDialogues.GetDialogueById("Back");
            dialogueActions.Add(back, StartCostumeMode);

            var leave = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leave, DismissMannequin);
        }

        public override void OnNextRoomsMinimized()
        {
            // Only an open interaction needs cleanup. The sketch window is found by the same path
            // it was opened with.
            if (!IsInteracting)
            {
                return;
            }

            WindowController existingWindow = DEWindowManager.Instance.GetWindow(mannequinShirtFilePath);
            if (existingWindow)
            {
                existingWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }

            DismissInteractable();
        }

        void DismissMannequin()
        {
            DismissInteractable();

            WindowController existingWindow = DEWindowManager.Instance.GetWindow(mannequinShirtFilePath);
            if (existingWindow)
            {
                existingWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }
        }

        void DisplayHeadwearDialogue()
        {
            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(headwearDialogueId),
                dialogueActions);
        }

        void StartCostumeMode()
        {
            // Closes any open sketch window first, so returning to the costume menu does not leave
            // the shirt editor on screen.
            WindowController existingWindow = DEWindowManager.Instance.GetWindow(mannequinShirtFilePath);
            if (existingWindow)
            {
                existingWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }

            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(costumeModeDialogueId),
                dialogueActions);
        }

        async void SelectHeadwear(MannequinHeadWear headWear, bool displayHeadwearDialogue = true,
            bool sendMannequinEvent = true)
        {
            // The field is set before the delayed swap so that ChangeHeadwear shows this choice.
            // The coroutine is awaited through UniTask, so the event fires only after the swap.
            // For example, picking Wig with a Blue shirt and no tie raises "Wig-Blue-None".
            currentMannequinHeadWear = headWear;
            await ChangeHeadwear(displayHeadwearDialogue);
            if (sendMannequinEvent)
            {
                OnClothesChanged.Invoke(GetCurrentMannequinState());
            }
        }

        void TurnOffAllHeadwear()
        {
            foreach (var headwearObj in headwearReferences.Values)
            {
                headwearObj.SetActive(false);
            }
        }

        IEnumerator ChangeHeadwear(bool displayHeadwearDialogue = true)
        {
            // After 0.2 seconds every headwear object is turned off and only the current one is
            // enabled, which replaces any previously worn piece.
            yield return new WaitForSeconds(0.2f);
            TurnOffAllHeadwear();
            headwearReferences[currentMannequinHeadWear].SetActive(true);

            // The sound and the headwear menu follow only player picks. The restore path in
            // Initialize passes false to skip both.
            if (displayHeadwearDialogue)
            {
                AudioController.PlayNextRooms3DOneshot(FMODEvents.Instance.nr_mannequinClothesChanged, transform);
                DisplayHeadwearDialogue();
            }
        }

        /// <summary>
        /// Maps both stored enum values to colors and writes them to the shirt material; None and
        /// any unlisted value give white. The one-frame yield lets callers await it.
        /// </summary>
        IEnumerator ChangeShirtAndTie()
        {
            Color tieColor = GetColorFromMannequinClothingColor(currentTieColor);
            Color shirtColor = GetColorFromMannequinClothingColor(currentShirtColor);

            if (shirtRenderer)
            {
                shirtRenderer.material.SetColor(ShirtColor, shirtColor);
                shirtRenderer.material.SetColor(TieColor, tieColor);
            }

            yield return null;
        }

        string GetCurrentMannequinState()
        {
            // Joins the enum names with dashes, e.g. Glasses, Blue and Green give
            // "Glasses-Blue-Green".
            return $"{currentMannequinHeadWear}-{currentShirtColor}-{currentTieColor}";
        }

        async void SelectShirtAndTie()
        {
            DEFile fileToOpen = await FileIO.ReadFileFromFilePath(mannequinShirtFilePath);
            // DismissInteractable runs when the sketch window is closed. The interacting dialogue
            // then shows the localized file name with ".skt" appended.
            await fileToOpen.data.OpenFileAction(new WindowRecipe(fileToOpen.type.GetSoftwareType(),
                fileToOpen.GetFilepath(), closeWindowCallback: DismissInteractable));
            string fileName = await LocalizationUtils.GetLocalizedFileNamesString(fileToOpen.fileNameLocKey);
            List<(string dialogueId, IList<object> args)> placeholderDialogueIds = new List<(string dialogueId, IList<object> args)>()
            {
                (
                    interactingDialogueId,
                    new object[]
                    {
                        $"{fileName}.skt"
                    }
                )
            };

            DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(interactingDialogueId),
                dialogueActions, placeholderDialogueIds);
        }

        /// <summary>
        /// Reads the sketch's current texture, a PNG named after texturePath in the current user's
        /// sketch data folder. If decoding fails, the method logs an error and the colors stay as
        /// they were.
        /// </summary>
        async void ConfirmShirtAndTieSelection()
        {
            DEFile shirtFile = await FileIO.ReadFileFromFilePath(mannequinShirtFilePath);
            DESketchy shirt = shirtFile.data as DESketchy;
            DEUser user = SaveDataManager.Instance.GetCurrentUser();
            string filePath = Path.Combine(Application.persistentDataPath,
                StringConstants.FileSysConstants.GameDataFileSysPath, user.ToString(),
                StringConstants.FileSysConstants.SketchyDataPath,
                $"{shirt.texturePath}.png");
            byte[] imageData = File.ReadAllBytes(filePath);
            // LoadImage replaces the texture size and format with those of the PNG, so 516 by 516
            // only sets the starting texture.
            Vector2Int textureDimensions = new(516, 516);
            Texture2D shirtTexture = new Texture2D(textureDimensions.x, textureDimensions.y,
                TextureFormat.RGBA32, false, false);
            shirtTexture.filterMode = FilterMode.Point;
            if (!shirtTexture.LoadImage(imageData))
            {
                Debug.LogError("Failed to load image data into texture.");
                return;
            }

            Color shirtPixel = shirtTexture.GetPixel(shirtReferencePoint.x, shirtReferencePoint.y);
            Color tiePixel = shirtTexture.GetPixel(tieReferencePoint.x, tieReferencePoint.y);
            MannequinClothingColor shirtMannequinClothingColor = GetMannequinColorFromColor(shirtPixel);
            MannequinClothingColor tieMannequinClothingColor = GetMannequinColorFromColor(tiePixel);

            // The material changes and OnClothesChanged fires only when the shirt or tie color
            // differs from the stored one. Saving the same colors again does nothing.
            if (tieMannequinClothingColor != currentTieColor || shirtMannequinClothingColor != currentShirtColor)
            {
                currentShirtColor = shirtMannequinClothingColor;
                currentTieColor = tieMannequinClothingColor;
                await ChangeShirtAndTie();
                OnClothesChanged.Invoke(GetCurrentMannequinState());
            }
        }

        /// <summary>
        /// Compares the sampled pixel with the five colors in the order listed, using Unity's Color
        /// equality. The hex strings match those in GetColorFromMannequinClothingColor, so both
        /// mappings agree. Any other pixel, such as white, maps to None.
        /// </summary>
        MannequinClothingColor GetMannequinColorFromColor(Color pixelColor)
        {
            if (pixelColor == Color.red)
            {
                return MannequinClothingColor.Red;
            }

            if (pixelColor == "FF7F00".HexToColor())
            {
                return MannequinClothingColor.Orange;
            }

            if (pixelColor == Color.blue)
            {
                return MannequinClothingColor.Blue;
            }

            if (pixelColor == "008600".HexToColor())
            {
                return MannequinClothingColor.Green;
            }

            if (pixelColor == "4B0082".HexToColor())
            {
                return MannequinClothingColor.Purple;
            }

            return MannequinClothingColor.None;
        }

        Color GetColorFromMannequinClothingColor(MannequinClothingColor mannequinClothingColor)
        {
            return mannequinClothingColor switch
            {
                MannequinClothingColor.None => Color.white,
                MannequinClothingColor.Purple => "4B0082".HexToColor(),
                MannequinClothingColor.Red => Color.red,
                MannequinClothingColor.Blue => Color.blue,
                MannequinClothingColor.Green => "008600".HexToColor(),
                MannequinClothingColor.Orange => "FF7F00".HexToColor(),
                _ => Color.white
            };
        }

        public override void InteractAction()
        {
            base.InteractAction();

            // The polaroid dialogue replaces the costume menu once the puzzle is cleared or this
            // mannequin's state is "XPhotoLab_Mannequin_Finished".
            bool isPhotolabCleared = SaveDataManager.Instance.IsPuzzleCleared(DEPuzzleId.M_PhotoLab);
            string state = NextRoomsPersistenceRepository.Instance.GetInteractableState(InteractableID);
            bool isMannequinDone = state == $"{InteractableID}_Finished";

            if (isPhotolabCleared || isMannequinDone)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(polaroidTakenDialogueId),
                    dialogueActions);
            }
            else
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId),
                    dialogueActions);
            }
        }

        public void ReceiveMessage(DESketchyEvent sketchyEvent)
        {
            // Only MannequinUpdate events trigger the color check; all other sketch events are
            // ignored.
            if (sketchyEvent.EventType != DESketchyEventType.MannequinUpdate)
            {
                return;
            }

            ConfirmShirtAndTieSelection();
        }
    }
}
