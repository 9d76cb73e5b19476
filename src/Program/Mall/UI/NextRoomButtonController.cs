/*
 * Drives one icon button in the next-rooms navigation bar; buttonType decides which pop-up list,
 * if any, it builds and how hover and click behave. Awake starts an asynchronous build
 * (RefreshNavigationOptions reruns it) that destroys the old rows, awaits localized text for each
 * new row, adds rows to listController and finally equalizes row and divider widths. Roomie rows
 * own hidden sub-buttons outside the layout that appear when the row's second callback fires.
 * Hover and click handlers share IsEnabled, IsShowingOptions and listController's hover state, and
 * use the window references stored by SetupNavigationButton, which must run before any of them. A
 * looping DOTween sequence can swap the button icon; a click pauses it and a reset resumes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Audio;
using Event.NextRooms;
using Program.NextRooms.Roomies;
using Program.NextRooms.Scene;
using Program.NextRooms.Utils;
using Progress.SaveData;
using StringConstants;
using TMPro;
using Utils;
using Windows;


namespace Program.Mall.UI
{
    public class NextRoomButtonController : SerializedMonoBehaviour
    {   
        /// <summary>
        /// Read by SetupNextRoomsOptions (started in Awake) and by every hover and click handler,
        /// so it must be set in the inspector; Floors and Roomies build option lists, while
        /// Chatlogs and Inventory build none.
        /// </summary>
        [SerializeField]
        public DENextRoomUIMenuButtonType buttonType;

        /// <summary>
        /// Resized by FitFullButtonToLabel to fit the label text whenever the expanded panel is
        /// shown.
        /// </summary>
        [SerializeField]
        private GameObject nextRoomsFullButton;
        /// <summary>
        /// Invoked as the last step of OnSimpleButtonPointerEvent, only after the enabled, focus
        /// and already-showing checks pass.
        /// </summary>
        [SerializeField]
        private UnityEvent simpleButtonEvent;
        [SerializeField]
        private Image simpleButtonBackgroundImage;
        [SerializeField]
        private Image simpleButtonImage;
        [SerializeField]
        private Image folderIndicator;
        [SerializeField]
        private Image fullButtonImage;
        [SerializeField]
        private TMP_Text navigationLabel;
        
        /// <summary>
        /// Turned off by SetInteractable, by MakeButtonSelectable and by the sibling check in
        /// OnSimpleButtonHoverEnter; only MakeButtonSelectable(true) or SetInteractable(true) turns
        /// it back on.
        /// </summary>
        [SerializeField]
        private Selectable selectableComponent;
        
        [SerializeField]
        private Sprite addRoomieInputDialogIcon;

        /// <summary>
        /// Parent of every divider and row this class creates; a rebuild destroys all of its
        /// children.
        /// </summary>
        [SerializeField]
        private NextRoomOptionListController listController;
        [SerializeField]
        private GameObject nextRoomsDividerPrefab;
        [SerializeField]
        private GameObject optionButtonPrefab;
        
        [SerializeField]
        private TMP_FontAsset windowsBoldFontAsset;
        [SerializeField]
        private Color headerColor;

        [SerializeField]
        private Sprite newConversationIcon;
        
        /// <summary>
        /// Looked up with the indexer during the roomie build, so every roomie returned by
        /// GetAvailableRoomies needs an entry here or the build throws KeyNotFoundException.
        /// </summary>
        [OdinSerialize]
        private Dictionary<DERoomie, Sprite> roomieIcons;
        
        /// <summary>
        /// Lets SetRoomieOptionSprite reach a roomie's row; cleared and refilled on every rebuild.
        /// </summary>
        private readonly Dictionary<DERoomie, NextRoomOptionController>
            roomieButtons = new Dictionary<DERoomie, NextRoomOptionController>();

        private readonly Dictionary<DENextRoomSection, NextRoomOptionController>
            floorButtons = new Dictionary<DENextRoomSection, NextRoomOptionController>();

        /// <summary>
        /// Kept so NormalizeOptionWidths can stretch each divider to the final row width.
        /// </summary>
        private readonly List<RectTransform> dividers = new List<RectTransform>();

        private const float GOButtonWidth       = 102f;
        /// <summary>
        /// Width of each sub-button beside a non-Max roomie row.
        /// </summary>
        private const float VisitButtonWidth    = 102f;
        /// <summary>
        /// Width of each sub-button beside the Max row.
        /// </summary>
        private const float MaxButtonWidth      = 169f;
        /// <summary>
        /// Lower bound for row width and the starting width of each divider.
        /// </summary>
        private const float MinOptionButtonWidth = 174f;
        /// <summary>
        /// With the two values below: a 120 px label gives 24 + 120 + 32 = 176, raised to this 230
        /// minimum; a 200 px label gives 256.
        /// </summary>
        private const float MinFullButtonWidth   = 230f;
        private const float FullButtonHorizontalPadding = 32f;
        private const float FullButtonLeftInset = 24f;
        /// <summary>
        /// Called with this GameObject at the end of a successful hover enter; null until
        /// SetupNavigationButton runs, which the ?. call tolerates.
        /// </summary>
        private Action<GameObject> pointerEnterCallback;
        /// <summary>
        /// Both references are dereferenced without null checks in the hover, click and reset
        /// paths, so SetupNavigationButton must be called first.
        /// </summary>
        private NextRoomWindowController nextRoomWindowControllerRef;
        private WindowController windowControllerRef;
        /// <summary>
        /// Gate checked first by the hover and click handlers; Awake sets it to true and
        /// SetInteractable keeps it equal to IsInteractable.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Set on the first click of a Floors or Roomies button and cleared whenever the list is
        /// closed; while true a second click does nothing and hover exit leaves the list open if an
        /// option is hovered.
        /// </summary>
        public bool IsShowingOptions { get; set; }

        public void SetupNavigationButton(NextRoomWindowController nextRoomWindowController, Action<GameObject> pointerEnterCallback)
        {
            this.pointerEnterCallback = pointerEnterCallback;
            this.nextRoomWindowControllerRef = nextRoomWindowController;
            // The WindowController is taken from the same GameObject as the
            // NextRoomWindowController and is used for the focus checks.
            this.windowControllerRef = this.nextRoomWindowControllerRef.GetComponent<WindowController>();
        }

        public bool IsInteractable { get; private set; } = true;
        /// <summary>
        /// A disabled button keeps its sprite but drops to 40% opacity, e.g. an opaque white icon
        /// becomes alpha 0.4.
        /// </summary>
        private const float NonInteractableAlpha = 0.4f;

        /// <summary>
        /// Makes the button interactable or non-interactable while keeping it visible.
        /// When non-interactable, raycasts are disabled so clicks pass to the element underneath.
        /// </summary>
        public void SetInteractable(bool interactable)
        {
            IsInteractable = interactable;
            // Mirroring into IsEnabled makes the hover and click handlers return at once while the
            // button is disabled.
            IsEnabled = interactable;

            if (simpleButtonImage != null)
            {
                var color = simpleButtonImage.color;
                color.a = interactable ? 1f : NonInteractableAlpha;
                simpleButtonImage.color = color;
            }

            if (selectableComponent != null)
            {
                selectableComponent.interactable = interactable;
            }

            if (fullButtonImage != null)
            {
                // Only the expanded panel's raycast is switched off here; the Selectable above
                // covers keyboard and pointer selection.
                fullButtonImage.raycastTarget = interactable;
            }

            if (!interactable)
            {
                // The hover-exit handler returns early once IsEnabled is false, so the list and
                // hover visuals are cleared here instead, leaving no disabled button expanded.
                ForceResetHoverState();
            }
        }

        private void Awake()
        {
            IsEnabled = true;
            // Captured before any code changes the sprite; the icon cycle and the click handler
            // restore the image to this sprite.
            defaultIcon = simpleButtonImage != null && simpleButtonImage.sprite != null ? simpleButtonImage.sprite : null;
            // Not awaited: each row waits for localized text, so the list can still be filling
            // after Awake returns.
            SetupNextRoomsOptions().Forget();
        }

        private void OnDestroy()
        {
            // Kills the looping icon sequence so its callbacks stop touching the image once this
            // object is gone.
            iconCycleSequence?.Kill();
        }
        
        /// <summary>
        /// Awaitable rebuild of the whole list, for callers that need the rows to exist before
        /// continuing.
        /// </summary>
        public async UniTask RefreshNavigationOptions()
        {
            await SetupNextRoomsOptions();
        }
        
        private string GetLocalizedFloorLocKey(DENextRoomSection floorSection)
        {
            // Hallway and the two mall floors use dedicated floor-button keys; every other section
            // falls back to its own GetLocKey.
            var locKey = floorSection switch
            {
                DENextRoomSection.Hallway => "SpaceName_FloorButton_Hallway",
                DENextRoomSection.MallFirstFloor => "SpaceName_FloorButton_FirstFloor",
                DENextRoomSection.MallSecondFloor => "SpaceName_FloorButton_SecondFloor",
                _ => floorSection.GetLocKey()
            };
            
            return locKey;
        }
        
        private async UniTask SetupNextRoomsOptions()
        {
            // Unity defers Destroy to the end of the frame, so the old rows can still sit under
            // the transform while new ones are created; the three collections and the list
            // controller are emptied at once so nothing refers to them.
            foreach (Transform child in listController.transform)
            {
                Destroy(child.gameObject);
            }
            roomieButtons.Clear();
            floorButtons.Clear();
            dividers.Clear();
            listController.FlushOptions();

            // Reused for each row built below; the lambdas never read it, so its later
            // reassignment does not affect them.
            NextRoomOptionController nextRoomOptionController;
            string state;
            if (buttonType == DENextRoomUIMenuButtonType.Floors)
            {
                var availableFloors = NextRoomsPersistenceRepository.Instance.GetUnlockedUISections();

                // When this returns true, a fixed set of sections is appended after the unlocked
                // ones.
                if (NextRoomsPersistenceRepository.Instance.UseFloorsDebugMenu())
                {
                    availableFloors.Add(DENextRoomSection.Hallway);
                    availableFloors.Add(DENextRoomSection.MallFirstFloor);
                    availableFloors.Add(DENextRoomSection.MallSecondFloor);
                    availableFloors.Add(DENextRoomSection.VhsStore);
                    availableFloors.Add(DENextRoomSection.PetStore);
                    availableFloors.Add(DENextRoomSection.MagicStore);
                    availableFloors.Add(DENextRoomSection.ArtStore);
                    availableFloors.Add(DENextRoomSection.JanitorCloset);
                    availableFloors.Add(DENextRoomSection.TimeMaze);
                    availableFloors.Add(DENextRoomSection.UnderConstruction);
                    availableFloors.Add(DENextRoomSection.Arcade);
                    availableFloors.Add(DENextRoomSection.PhotoLab);
                    availableFloors.Add(DENextRoomSection.TimeMazeMallFirstFloorExit);
                    availableFloors.Add(DENextRoomSection.TimeMazeArtStoreExit);
                }

                // With no sections the method returns before adding a divider and before
                // NormalizeOptionWidths, leaving the list empty.
                if (availableFloors.Count == 0)
                {
                    return;
                }

                // The divider is the first child, above the rows, 4 px tall; its width is widened
                // later by NormalizeOptionWidths.
                var divider = Instantiate(nextRoomsDividerPrefab, listController.transform).GetComponent<RectTransform>();
                divider.sizeDelta = new Vector2(MinOptionButtonWidth, 4f);
                dividers.Add(divider);
                
                foreach (var floorSection in availableFloors)
                {
                    var floorButton = Instantiate(optionButtonPrefab, listController.transform); 

                    nextRoomOptionController = floorButton.GetComponent<NextRoomOptionController>();
                    floorButtons.Add(floorSection, nextRoomOptionController);
                    
                    nextRoomOptionController.IsEnabled = true;
                    // Each row awaits its own localized name, so rows are added one at a time in
                    // the order of availableFloors.
                    var localizedFloorName = await LocalizationUtils.GetLocalizedNextRoomsString(GetLocalizedFloorLocKey(floorSection));
                    // Clicking a floor plays the click sound, sends the scene event for the scene
                    // mapped from this section, then closes the list and clears the hover panel;
                    // each loop pass captures its own floorSection.
                    nextRoomOptionController.SetupNextRoomOption(localizedFloorName, () =>
                    {
                        AudioController.PlayOneShot(FMODEvents.Instance.nr_navigationClick);   
                        DEMallEvent.Sender.SendNextRoomSceneLoadedEvent("NR_UI_Button", NextRoomsUtils.GetNextRoomSceneFromSection(floorSection), null, true);
                        listController.HideOptions(false);
                        OnSimpleButtonHoverExitVisual();
                        IsShowingOptions = false;
                    }, (optionGO) =>
                    {
                        // Collapses every other row before this one reacts.
                        DismissAllOptions(optionGO);
                    }, (optionGO) =>
                    {
                        // The list closes only when the pointer is over no option, so moving from
                        // one row to the next keeps it open.
                        if (!listController.IsOptionBeingHovered())
                        {
                            listController.HideOptions(false);
                            IsShowingOptions = false;
                            OnSimpleButtonHoverExitVisual();
                        }
                    }, false, true);
                    listController.AddOption(nextRoomOptionController);
                }
            }
            else if (buttonType == DENextRoomUIMenuButtonType.Roomies)
            {
                // Roomies list order: divider, the invite header row, then one row per available
                // roomie.
                var divider = Instantiate(nextRoomsDividerPrefab, listController.transform).GetComponent<RectTransform>();
                divider.sizeDelta = new Vector2(MinOptionButtonWidth, 4f);
                dividers.Add(divider);

                // Add Roomie button
                var addRoomieButton = Instantiate(optionButtonPrefab, listController.transform);
                nextRoomOptionController = addRoomieButton.GetComponent<NextRoomOptionController>();
                var addRoomieLabel = nextRoomOptionController.GetLabel();
                // Bold font and header colour mark this row as a header; the third callback
                // reapplies the colour.
                addRoomieLabel.font = windowsBoldFontAsset;
                addRoomieLabel.color = headerColor;
                nextRoomOptionController.IsEnabled = true;
                // Title and subtitle are fetched once here and captured for the dialog; the third
                // string becomes the row label behind a "+ " prefix.
                state = await LocalizationUtils.GetLocalizedNextRoomsString("NextRooms_UI_AddRomie");
                var addRoomieLocalizedTitle = state;
                state = await LocalizationUtils.GetLocalizedNextRoomsString("NextRooms_UI_AddRomieSubtitle");
                var addRoomieLocalizedBody = state;
                state = await LocalizationUtils.GetLocalizedNextRoomsString("NextRooms_UI_InviteRomie");
                nextRoomOptionController.SetupNextRoomOption("+ "+state, async () =>
                {
                
                    AudioController.PlayOneShot(FMODEvents.Instance.nr_navigationClick);
                    
                    // Initiate window
                    var windowController =
                        await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.InputDialog,
                            "", WindowSpawningType.Centered));
                    var passwordController = windowController.GetComponent<InputDialogController>();
                    windowController.SetupAndFocusWindow(addRoomieLocalizedTitle, DESoftwareType.InputDialog, null, passwordController);

                    // Fetched on every click, unlike the title and body captured at build time.
                    var roomieValidationLabel = await LocalizationUtils.GetLocalizedOSString("OS_NextRooms_RoomieValidation");

                    // Pass it to the spawner
                    passwordController.InitializeAsPasswordDialog(addRoomieLocalizedBody,
                        nextRoomWindowControllerRef.roomieCodes.Keys.ToList(),
                        nextRoomWindowControllerRef.DidSubmitValidInput, 
                        null, 
                        "", roomieValidationLabel, 
                        true,
                        this.addRoomieInputDialogIcon
                    );
                }, (optionGO) =>
                {
                    DismissAllOptions(optionGO);
                }, (optionGO) =>
                {
                    if (!listController.IsOptionBeingHovered())
                    {
                        listController.HideOptions(false);
                        OnSimpleButtonHoverExitVisual();
                        IsShowingOptions = false;
                    }

                    // Restores the header colour each time this row's third callback fires.
                    addRoomieLabel.color = headerColor;
                });
                listController.AddOption(nextRoomOptionController);
                   
                var availableRoomies = NextRoomsPersistenceRepository.Instance.GetAvailableRoomies();
                foreach (var availableRoomie in availableRoomies)
                {
                    var roomieButton = Instantiate(optionButtonPrefab, listController.transform);
                    nextRoomOptionController = roomieButton.GetComponent<NextRoomOptionController>();
                    // Dictionary.Add throws on a repeated key, so each roomie may appear only once
                    // in availableRoomies.
                    this.roomieButtons.Add(availableRoomie, nextRoomOptionController);
                    
                    // Max gets a go-to-my-room and profile pair; every other roomie gets visit,
                    // message, unfriend and report.
                    if (availableRoomie == DERoomie.Max)
                    {
                        await SetupMaxRoomieButton(nextRoomOptionController, roomieButton);
                    }
                    else
                    {
                        await SetupDefaultRoomieButton(availableRoomie, nextRoomOptionController, roomieButton);
                    }
                    
                    // Enabled only after its sub-buttons and callbacks are set up.
                    nextRoomOptionController.IsEnabled = true;
                    listController.AddOption(nextRoomOptionController);
                }
            }

            // Runs after all rows exist so every row and divider shares one width.
            NormalizeOptionWidths();
        }

        /// <summary>
        /// Sets every row, its sub-buttons and every divider to the widest preferred row width,
        /// never below MinOptionButtonWidth; e.g. rows preferring 150 and 210 px both become 210 px
        /// wide, as do the dividers.
        /// </summary>
        private void NormalizeOptionWidths()
        {
            var options = listController.GetOptions();
            // An empty list (Chatlogs or Inventory) leaves nothing to size.
            if (options.Count == 0) return;

            float maxWidth = MinOptionButtonWidth;
            foreach (var option in options)
                maxWidth = Mathf.Max(maxWidth, option.GetPreferredContentWidth());

            foreach (var option in options)
            {
                option.SetOptionWidth(maxWidth);
                option.RepositionSubOptions(maxWidth);
            }

            foreach (var divider in dividers)
                divider.sizeDelta = new Vector2(maxWidth, divider.sizeDelta.y);
        }

        /// <summary>
        /// Builds two hidden sub-buttons as children of the Max row, placed to its right and
        /// skipped by layout, and wires the row to reveal them when its second callback fires.
        /// </summary>
        private async UniTask SetupMaxRoomieButton(NextRoomOptionController optionController, GameObject roomieButton)
        {
            string state;
            var optionButtonRect = roomieButton.GetComponent<RectTransform>();
            optionController.SetOptionIcon(this.roomieIcons[DERoomie.Max]);
            
            var goToMyRoomButton = Instantiate(this.optionButtonPrefab, roomieButton.transform);
            // ignoreLayout stops the row's layout group from placing this child, so the
            // anchoredPosition set below holds.
            goToMyRoomButton.AddComponent<LayoutElement>().ignoreLayout = true;
            var goToMyRoomIcon = goToMyRoomButton.GetComponent<RectTransform>();
            goToMyRoomIcon.sizeDelta = new Vector2(MaxButtonWidth, goToMyRoomIcon.sizeDelta.y);
            // Uses the row's width at this moment; NormalizeOptionWidths later passes the final
            // width to RepositionSubOptions.
            goToMyRoomIcon.anchoredPosition = optionButtonRect.anchoredPosition + new Vector2(optionButtonRect.sizeDelta.x, 0);

            var profileOptionButton = Instantiate(this.optionButtonPrefab, roomieButton.transform);
            profileOptionButton.AddComponent<LayoutElement>().ignoreLayout = true;
            var profileOptionRect = profileOptionButton.GetComponent<RectTransform>();
            profileOptionRect.sizeDelta = new Vector2(MaxButtonWidth, profileOptionRect.sizeDelta.y);
            // Stacked 32 px below the go-to-my-room button.
            profileOptionRect.anchoredPosition = optionButtonRect.anchoredPosition + new Vector2(optionButtonRect.sizeDelta.x, -32f);
                
            var profileOptionController = profileOptionButton.GetComponent<NextRoomOptionController>();
            state = await LocalizationUtils.GetLocalizedNextRoomsString("NextRooms_UI_Profile");
            profileOptionController.SetupNextRoomOption(state, () =>
            {
            }, (go) =>
            {
            }, (optionGO) =>
            {
                if (!listController.IsOptionBeingHovered())
                {
                    listController.HideOptions(false);
                    OnSimpleButtonHoverExitVisual();
                    IsShowingOptions = false;
                }
            });
            profileOptionController.DisableButton();
            // Built disabled with empty callbacks and kept hidden; the row's second callback makes
            // it visible.
            profileOptionButton.SetActive(false);
            
            state = await LocalizationUtils.GetLocalizedNextRoomsString("NextRooms_UI_GoToMyRoom");
            var goToMyRoomOptionController = goToMyRoomButton.GetComponent<NextRoomOptionController>();
            // Clicking plays the click sound, sends the scene event for the Max roomie's scene and
            // closes the list.
            goToMyRoomOptionController.SetupNextRoomOption(state, () =>
            {
                AudioController.PlayOneShot(FMODEvents.Instance.nr_navigationClick);
                DEMallEvent.Sender.SendNextRoomSceneLoadedEvent("NR_UI_Button", NextRoomsUtils.GetNextRoomSceneFromRoomie(DERoomie.Max), null, true);
                listController.HideOptions(false);
                OnSimpleButtonHoverExitVisual();
                IsShowingOptions = false;
            }, (_) =>
            {
            }, (_) =>
            {
                if (!listController.IsOptionBeingHovered())
                {
                    listController.HideOptions(false);
                    OnSimpleButtonHoverExitVisual();
                    IsShowingOptions = false;
                }
            }, false, false, optionController);
            goToMyRoomOptionController.IsEnabled = true;
            // Hidden until the Max row's second callback makes it visible.
            goToMyRoomButton.SetActive(false);
            
            state = await LocalizationUtils.GetLocalizedNextRoomsString(OSStringConstants.NextRooms.RoomieNameLocKeys[DERoomie.Max]);
            // Clicking the Max row itself only plays the sound; its second callback collapses the
            // other rows and then shows both sub-buttons, and the sub-button list is passed along
            // with it.
            optionController.SetupNextRoomOption(state,
                () =>
                {
                    AudioController.PlayOneShot(FMODEvents.Instance.nr_navigationClick);   
                },
                (optionGO) =>
                {
                    DismissAllOptions(optionGO);
                    profileOptionButton.SetActive(true);
                    goToMyRoomButton.SetActive(true);
                }, (optionGO) =>
                {
                    if (!listController.IsOptionBeingHovered())
                    {
                        listController.HideOptions(false);
                        OnSimpleButtonHoverExitVisual();
                        IsShowingOptions = false;
                    }
                }, true, false, null, new List<GameObject>() {goToMyRoomButton, profileOptionButton});
        }
        
        /// <summary>
        /// Builds four hidden sub-buttons in a column to the right of a roomie row, at vertical
        /// offsets 0, -32, -64 and -96 px; only Visit has a click action, and the row's second
        /// callback reveals all four.
        /// </summary>
        private async UniTask SetupDefaultRoomieButton(DERoomie availableRoomie, NextRoomOptionController optionController, GameObject roomieButton)
        {
            string state;
            var roomieButtonRect = roomieButton.GetComponent<RectTransform>();
            
            var visitButton = Instantiate(this.optionButtonPrefab, roomieButton.transform);
            visitButton.AddComponent<LayoutElement>().ignoreLayout = true;
            var visitButtonRect = visitButton.GetComponent<RectTransform>();
            visitButtonRect.sizeDelta = new Vector2(VisitButtonWidth, visitButtonRect.sizeDelta.y);
            // Positioned from the row's width at build time, at its top-right edge.
            visitButtonRect.anchoredPosition = roomieButtonRect.anchoredPosition + new Vector2(roomieButtonRect.sizeDelta.x, 0f);
            
            // The indexer throws if roomieIcons has no entry for this roomie.
            optionController.SetOptionIcon(this.roomieIcons[availableRoomie]);
            
            var messageButton = Instantiate(this.optionButtonPrefab, roomieButton.transform);
            messageButton.AddComponent<LayoutElement>().ignoreLayout = true;
            var messageButtonRect = messageButton.GetComponent<RectTransform>();
            messageButtonRect.sizeDelta = new Vector2(VisitButtonWidth, messageButtonRect.sizeDelta.y);
            messageButtonRect.anchoredPosition = roomieButtonRect.anchoredPosition + new Vector2(roomieButtonRect.sizeDelta.x, -32f);
                
            var messageOptionController = messageButton.GetComponent<NextRoomOptionController>();
            state = await LocalizationUtils.GetLocalizedNextRoomsString("NextRooms_UI_Message");
            messageOptionController.SetupNextRoomOption(state, () =>
            {
            }, (go) =>
            {
            }, (optionGO) =>
            {
                if (!listController.IsOptionBeingHovered())
                {
                    listController.HideOptions(false);
                    OnSimpleButtonHoverExitVisual();
                    IsShowingOptions = false;
                }
            });
            // Built disabled with empty click and second callbacks; only its visibility changes
            // later.
            messageOptionController.DisableButton();
            messageButton.SetActive(false);
            
            var unfriendButton = Instantiate(this.optionButtonPrefab, roomieButton.transform);
            unfriendButton.AddComponent<LayoutElement>().ignoreLayout = true;
            var unfriendButtonRect = unfriendButton.GetComponent<RectTransform>();
            unfriendButtonRect.sizeDelta = new Vector2(VisitButtonWidth, unfriendButtonRect.sizeDelta.y);
            unfriendButtonRect.anchoredPosition = roomieButtonRect.anchoredPosition + new Vector2(roomieButtonRect.sizeDelta.x, -64f);
                
            var unfriendOptionController = unfriendButton.GetComponent<NextRoomOptionController>();
            state = await LocalizationUtils.GetLocalizedNextRoomsString("NextRooms_UI_Unfriend");
            unfriendOptionController.SetupNextRoomOption(state, () =>
            {
            }, (go) =>
            {
            }, (optionGO) =>
            {
                if (!listController.IsOptionBeingHovered())
                {
                    listController.HideOptions(false);
                    OnSimpleButtonHoverExitVisual();
                    IsShowingOptions = false;
                }
            });
            unfriendOptionController.DisableButton();
            unfriendButton.SetActive(false);
            
            var reportButton = Instantiate(this.optionButtonPrefab, roomieButton.transform);
            reportButton.AddComponent<LayoutElement>().ignoreLayout = true;
            var reportButtonRect = reportButton.GetComponent<RectTransform>();
            reportButtonRect.sizeDelta = new Vector2(VisitButtonWidth, reportButtonRect.sizeDelta.y);
            reportButtonRect.anchoredPosition = roomieButtonRect.anchoredPosition + new Vector2(roomieButtonRect.sizeDelta.x, -96f);
                
            var reportOptionController = reportButton.GetComponent<NextRoomOptionController>();
            state = await LocalizationUtils.GetLocalizedNextRoomsString("NextRooms_UI_Report");
            reportOptionController.SetupNextRoomOption(state, () =>
            {
            }, (go) =>
            {
            }, (optionGO) =>
            {
                if (!listController.IsOptionBeingHovered())
                {
                    listController.HideOptions(false);
                    OnSimpleButtonHoverExitVisual();
                    IsShowingOptions = false;
                }
            });
            reportOptionController.DisableButton();
            reportButton.SetActive(false);
            
            var visitOptionController = visitButton.GetComponent<NextRoomOptionController>();
            state = await LocalizationUtils.GetLocalizedNextRoomsString("NextRooms_UI_Visit");
            // Clicking Visit plays the click sound, sends the scene event for this roomie's scene,
            // closes the list and clears the hover panel.
            visitOptionController.SetupNextRoomOption(state, () =>
            {
                AudioController.PlayOneShot(FMODEvents.Instance.nr_navigationClick);
                DEMallEvent.Sender.SendNextRoomSceneLoadedEvent("NR_UI_Button", NextRoomsUtils.GetNextRoomSceneFromRoomie(availableRoomie), null, true);
                listController.HideOptions(false);
                OnSimpleButtonHoverExitVisual();
                IsShowingOptions = false;
            }, (_) =>
            {
            }, (_) =>
            {
                if (!listController.IsOptionBeingHovered())
                {
                    listController.HideOptions(false);
                    OnSimpleButtonHoverExitVisual();
                    IsShowingOptions = false;
                }
            }, false, false, optionController);
            visitOptionController.IsEnabled = true;
            visitButton.SetActive(false);
            // The RoomieNameLocKeys indexer needs a key for every roomie that reaches this method.
            state = await LocalizationUtils.GetLocalizedNextRoomsString(OSStringConstants.NextRooms.RoomieNameLocKeys[availableRoomie]);
            optionController.SetupNextRoomOption(state,
                () =>
                {
                    AudioController.PlayOneShot(FMODEvents.Instance.nr_navigationClick);   
                },
                (optionGO) =>
                {
                    // Other rows are collapsed first, then this row's four sub-buttons are shown.
                    DismissAllOptions(optionGO);
                    visitButton.SetActive(true);
                    unfriendButton.SetActive(true);
                    messageButton.SetActive(true);
                    reportButton.SetActive(true);
                }, (optionGO) =>
                {
                    if (!listController.IsOptionBeingHovered())
                    {
                        listController.HideOptions(false);
                        OnSimpleButtonHoverExitVisual();
                        IsShowingOptions = false;
                    }
                }, true, false, null, new List<GameObject>() {visitButton, messageButton, unfriendButton, reportButton});
        }
        
        /// <summary>
        /// Collapses the sub-buttons and hover visuals of every row except the one passed in, which
        /// is left untouched.
        /// </summary>
        private void DismissAllOptions(GameObject currentSelectedOption)
        {
            var allOptions = listController.GetOptions();
            foreach (var option in allOptions)
            {
                if (option.gameObject != currentSelectedOption)
                {
                    option.DisableSubOptions();
                    option.OnPointerExitVisual();
                }
            }
        }

        /// <summary>
        /// Does nothing if the roomie has no row in the current list; a rebuild restores the icon
        /// from roomieIcons.
        /// </summary>
        public void SetRoomieOptionSprite(DERoomie roomie, Sprite newIcon)
        {
            if (this.roomieButtons.TryGetValue(roomie, out var optionController))
            {
                optionController.SetOptionIcon(newIcon);
            }
        }

        /// <summary>
        /// Returns the configured icon from roomieIcons, or the captured default icon if the roomie
        /// has none; an icon set through SetRoomieOptionSprite is not returned here.
        /// </summary>
        public Sprite GetRoomieOptionSprite(DERoomie roomie)
        {
            return roomieIcons.GetValueOrDefault(roomie, this.defaultIcon);
        }

        public void OnSimpleButtonHoverEnter()
        {
            if (!IsEnabled) return;
            // Hover is ignored while the owning window is not focused.
            if (!this.windowControllerRef.IsWindowOnFocus()) return;
            // While the Roomies list has a hovered option, any other button turns off its
            // Selectable and raycast so the pointer keeps reaching that list; the Roomies button's
            // reset turns them back on.
            if (buttonType != DENextRoomUIMenuButtonType.Roomies && this.nextRoomWindowControllerRef.GetNavigationButton(DENextRoomUIMenuButtonType.Roomies).HasOptionBeingHovered())
            {
                selectableComponent.enabled = false;
                fullButtonImage.raycastTarget = false;
                return;
            }
            // The expanded panel is a 70% opaque black background behind the label.
            fullButtonImage.color = new Color(0, 0, 0, 0.7f);
            navigationLabel.gameObject.SetActive(true);
            FitFullButtonToLabel();
            // The folder indicator appears only for Chatlogs and Inventory.
            folderIndicator.gameObject.SetActive(buttonType is DENextRoomUIMenuButtonType.Chatlogs or DENextRoomUIMenuButtonType.Inventory);
            pointerEnterCallback?.Invoke(gameObject);
        }
        
        public void OnSimpleButtonHoverExit()
        {
            if (!IsEnabled) return;
            // Leaving the icon while an open list is hovered keeps everything shown.
            if (this.IsShowingOptions && listController.IsOptionBeingHovered())
            {
                return;
            }
            this.ForceResetHoverState();
        }

        /// <summary>
        /// Clears all hover visuals, closes the list without its callback, marks it as not showing
        /// and resumes the icon cycle.
        /// </summary>
        public void ForceResetHoverState()
        {
            // For the Roomies button this also restores its siblings' selectability.
            ResetRoomieButtonSiblingsState();
            fullButtonImage.color = Color.clear;
            navigationLabel.gameObject.SetActive(false);
            folderIndicator.gameObject.SetActive(false);
            simpleButtonBackgroundImage.color = Color.clear;
            listController.HideOptions(false);
            IsShowingOptions = false;
            iconCycleSequence?.Play();
        }

        /// <summary>
        /// Only the Roomies button acts here, since only other buttons disable themselves in
        /// response to its hovered list.
        /// </summary>
        private void ResetRoomieButtonSiblingsState()
        {
            if (buttonType == DENextRoomUIMenuButtonType.Roomies)
            {
                this.nextRoomWindowControllerRef.GetNavigationButton(DENextRoomUIMenuButtonType.Chatlogs).MakeButtonSelectable(true);
                this.nextRoomWindowControllerRef.GetNavigationButton(DENextRoomUIMenuButtonType.Floors).MakeButtonSelectable(true);
                this.nextRoomWindowControllerRef.GetNavigationButton(DENextRoomUIMenuButtonType.Inventory).MakeButtonSelectable(true);
                
                iconCycleSequence?.Play();
            }
        }
        
        /// <summary>
        /// Same visual reset as ForceResetHoverState but leaves IsShowingOptions alone; each caller
        /// clears it separately.
        /// </summary>
        private void OnSimpleButtonHoverExitVisual()
        {
            ResetRoomieButtonSiblingsState();
            
            fullButtonImage.color = Color.clear;
            navigationLabel.gameObject.SetActive(false);
            folderIndicator.gameObject.SetActive(false);
            simpleButtonBackgroundImage.color = Color.clear;
            listController.HideOptions(false);
        }
        
        public void OnSimpleButtonPointerEvent()
        {
            if (!IsEnabled) return;
            if (!this.windowControllerRef.IsWindowOnFocus()) return;
            // The sound plays before the already-showing check, so a repeat click on an open list
            // still plays it.
            AudioController.PlayOneShot(FMODEvents.Instance.nr_navigationClick);   
            if (buttonType == DENextRoomUIMenuButtonType.Floors || buttonType == DENextRoomUIMenuButtonType.Roomies)
            {
                if (this.IsShowingOptions)
                {
                    // A second click on an open Floors or Roomies list returns before
                    // simpleButtonEvent fires.
                    return;
                }
                IsShowingOptions = true;
            }
            if (buttonType is DENextRoomUIMenuButtonType.Inventory or DENextRoomUIMenuButtonType.Chatlogs)
            {
                simpleButtonBackgroundImage.color = Color.clear;
                fullButtonImage.color = Color.clear;
                navigationLabel.gameObject.SetActive(false);
                folderIndicator.gameObject.SetActive(false);
            }
            else
            {
                // Pauses the icon cycle and shows the default icon while the panel stays expanded;
                // ForceResetHoverState resumes it.
                iconCycleSequence?.Pause();
                simpleButtonImage.sprite = defaultIcon;
                simpleButtonBackgroundImage.color = Color.clear;
                this.fullButtonImage.color = new Color(0, 0, 0, 0.7f);
                navigationLabel.gameObject.SetActive(true);
                FitFullButtonToLabel();
                folderIndicator.gameObject.SetActive(false);
            }

            simpleButtonEvent.Invoke();
        }

        /// <summary>
        /// Widens the expanded panel to fit the label on one line, never below MinFullButtonWidth;
        /// the worked numbers sit on the width constants.
        /// </summary>
        private void FitFullButtonToLabel()
        {
            // Unity's overloaded bool test also treats destroyed objects as missing.
            if (!navigationLabel || !nextRoomsFullButton) return;

            // Zero margins and no word wrap make GetPreferredValues return the single-line text
            // width.
            navigationLabel.margin = Vector4.zero;
            navigationLabel.enableWordWrapping = false;

            float textWidth = navigationLabel.GetPreferredValues(navigationLabel.text).x;
            float newButtonWidth = Mathf.Max(MinFullButtonWidth, FullButtonLeftInset + textWidth + FullButtonHorizontalPadding);

            var buttonRect = (RectTransform)nextRoomsFullButton.transform;
            buttonRect.sizeDelta = new Vector2(newButtonWidth, buttonRect.sizeDelta.y);

            var labelRect = navigationLabel.rectTransform;
            labelRect.sizeDelta = new Vector2(textWidth, labelRect.sizeDelta.y);
            // Pins the label 12 px from the panel's left edge.
            labelRect.anchoredPosition = new Vector2(12f, labelRect.anchoredPosition.y);
        }
        
        /// <summary>
        /// Unlike the internal calls, which pass false, this defaults to invoking the list's
        /// callback.
        /// </summary>
        public void HideOptions(bool withCallback = true)
        {
            listController.HideOptions(withCallback);
        }

        public void ShowOptions()
        {
            listController.ShowOptions();
        }

        public DENextRoomUIMenuButtonType GetButtonType()
        {
            return buttonType;
        }

        /// <summary>
        /// Turns both pointer targets on or off together; the Roomies button calls this on its
        /// siblings to restore them.
        /// </summary>
        public void MakeButtonSelectable(bool isSelectable)
        {
            selectableComponent.enabled = isSelectable;
            fullButtonImage.raycastTarget = isSelectable;
        }

        public bool HasOptionBeingHovered()
        {
            return listController.IsOptionBeingHovered();
        }

        #region Icon Cycle Animation

        /// <summary>
        /// Created by StartIconCycleAnimation, paused on click, resumed by resets and killed by
        /// StopIconCycleAnimation and OnDestroy.
        /// </summary>
        private Sequence iconCycleSequence;
        private Sprite defaultIcon;
        private const float FADE_DURATION = 1f;
        /// <summary>
        /// Prevents a second start from replacing a running cycle and makes stop a no-op when
        /// nothing is running.
        /// </summary>
        private bool isAnimating;

        /// <summary>
        /// Starts only with an image and an alternate icon assigned; resets the image to the
        /// default sprite at full opacity.
        /// </summary>
        public void StartIconCycleAnimation()
        {
            if (this.isAnimating || simpleButtonImage == null || this.newConversationIcon == null) return;
            
            iconCycleSequence?.Kill();

            this.isAnimating = true;
            simpleButtonImage.sprite = this.defaultIcon;
            simpleButtonImage.color = new Color(1, 1, 1, 1);

            // Timeline: after 1 s the alternate icon shows, after 2 s the default returns, and
            // SetLoops(-1) repeats this every 2 s until killed.
            iconCycleSequence = DOTween.Sequence()
                .AppendInterval(FADE_DURATION)
                .AppendCallback(() =>
                {
                    simpleButtonImage.sprite = this.newConversationIcon;
                })
                .AppendInterval(FADE_DURATION)
                .AppendCallback(() =>
                {
                    simpleButtonImage.sprite = this.defaultIcon;
                })
                .SetLoops(-1);
        }

        public void StopIconCycleAnimation()
        {
            if (!this.isAnimating || simpleButtonImage == null) return;
            
            iconCycleSequence?.Kill();

            this.isAnimating = false;
            
            // Also kills any other DOTween tweens targeting the image.
            simpleButtonImage.DOKill();

            // The sprite and full opacity are restored only if a default icon was captured in
            // Awake.
            if (this.defaultIcon != null)
            {
                simpleButtonImage.sprite = this.defaultIcon;
                simpleButtonImage.color = new Color(1, 1, 1, 1);
            }
        }

        #endregion
    }
}
