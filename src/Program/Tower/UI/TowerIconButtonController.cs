/*
 * Drives one icon button on the tower screen. Initialize or InitializeAsTurn binds the button to a
 * command and a TowerController, then picks the icon from the command-type sprite map. A click
 * routes the command to the controller by type. Hovering writes the localized command text to the
 * controller's top bar, and leaving clears it. The Story icon can blink between two sprites until
 * told to stop. A hijack flag lets outside code keep the button disabled whatever other callers
 * request.
 */
using System.Collections;
using System.Collections.Generic;
using Program.Terminal.Tower;
using Program.Tower.Interactables;
using Sirenix.OdinInspector;
using SODefinitions.TerminalSO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Program.Tower.UI
{
    public class TowerIconButtonController : SerializedMonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image buttonImage;
        [SerializeField] private Dictionary<TerminalCommandType, Sprite> commandSpriteDictionary;
        [SerializeField] private Sprite highlightStpSprite;
        [SerializeField] private Button button;
        [SerializeField] public TerminalCommandSO command;
        [SerializeField] private TowerInteractableController leftTurn;
        [SerializeField] private TowerInteractableController rightTurn;

        private TowerController towerController;
        private TerminalTowerBeacon towerBeacon;
        private bool hijackEnabled;
        private TurnDirection currentDirection;
        private string commandParameter;
        private Coroutine highlightRoutine;

        private const string ForwardParamLocId = "PARAM_TowerNavigation_Forward";
        private const string LeftParamLocId = "PARAM_TowerNavigation_Left";
        private const string RightParamLocId = "PARAM_TowerNavigation_Right";

        public void Initialize(TerminalCommandSO cmd, TowerController controller)
        {
            // Removing old listeners first means calling Initialize again on the same button
            // leaves OnButtonClick registered only once.
            button.onClick.RemoveAllListeners();
            towerController = controller;
            towerBeacon = towerController.gameObject.GetComponent<TerminalTowerBeacon>();
            command = cmd;

            // If the map has no sprite for this type, TryGetValue yields null and the image is
            // cleared.
            commandSpriteDictionary.TryGetValue(cmd.commandType, out var sprite);
            buttonImage.sprite = sprite;

            button.onClick.AddListener(OnButtonClick);
        }

        public void InitializeAsTurn(TerminalCommandSO cmd, TowerController controller, TurnDirection direction)
        {
            if (cmd.commandType != TerminalCommandType.Turn)
            {
                // Only logs; the button is still set up with the given command.
                Debug.LogError("Why are you initializing a turn button with a different command?");
            }

            // The direction is stored before Initialize so click and hover handling can use it.
            // The Turn sprite that Initialize sets is then replaced by the left or right variant.
            currentDirection = direction;
            Initialize(cmd, controller);

            commandSpriteDictionary.TryGetValue(
                direction == TurnDirection.Left ? TerminalCommandType.TurnLeft : TerminalCommandType.TurnRight,
                out var sprite);
            buttonImage.sprite = sprite;
        }

        private void OnButtonClick()
        {
            // Use, Look and Feel only switch the controller into that command's mode and run
            // nothing yet. Help, Story and the two listed older types reset the mode and run at
            // once. Turn passes the interactable for the button's own side. Go runs forward
            // navigation without resetting the mode. Any other type does nothing.
            switch (command.commandType)
            {
                case TerminalCommandType.Use:
                case TerminalCommandType.Look:
                case TerminalCommandType.Feel:
                    towerController.SetTowerCommandMode(command);
                    break;
                case TerminalCommandType.Help:
                case TerminalCommandType.Story:
                case TerminalCommandType.DEPRECATED_Turnright:
                case TerminalCommandType.DEPRECATED_MoveForward:
                    towerController.ResetTowerDefaultMode();
                    towerController.ExecuteCommand(command);
                    break;
                case TerminalCommandType.Turn:
                    towerController.ResetTowerDefaultMode();
                    towerController.ExecuteCommand(command, currentDirection == TurnDirection.Left ? leftTurn : rightTurn);
                    break;
                case TerminalCommandType.Go:
                    towerController.ExecuteForwardNavigationCommand();
                    break;
            }
        }

        public void HighlightStp()
        {
            if (command.commandType != TerminalCommandType.Story)
            {
                Debug.LogWarning("TowerIconButtonController calling highlight stp on non-story icon boo");
                return;
            }

            // Guarding on the stored routine keeps repeated calls from starting a second blinking
            // loop.
            if (highlightRoutine == null)
            {
                highlightRoutine = StartCoroutine(HighlightStpLoop());
            }
        }

        public void StopHighlightStp()
        {
            if (command.commandType != TerminalCommandType.Story)
            {
                Debug.LogWarning("TowerIconButtonController calling highlight stp on non-story icon boo");
                return;
            }

            if (highlightRoutine != null)
            {
                StopCoroutine(highlightRoutine);
                highlightRoutine = null;
            }

            // Restores the Story sprite from the map rather than whatever frame the loop was
            // showing when it stopped.
            commandSpriteDictionary.TryGetValue(TerminalCommandType.Story, out var sprite);
            buttonImage.sprite = sprite;
        }

        private IEnumerator HighlightStpLoop()
        {
            bool toggle = false;
            // Captures the sprite shown when the loop starts. The first pass shows that sprite,
            // and the highlight sprite appears after 0.5 seconds, so one full blink cycle takes 1
            // second.
            Sprite originalSprite = buttonImage.sprite;
            while (true)
            {
                buttonImage.sprite = toggle ? highlightStpSprite : originalSprite;
                toggle = !toggle;
                yield return new WaitForSeconds(0.5f);
            }
        }

        public void HijackEnabledButton(bool isHijacked)
        {
            hijackEnabled = isHijacked;
        }

        public void SetButtonInteractable(bool interactable)
        {
            // While hijacked, requests to enable are ignored, but requests to disable still go
            // through.
            if (hijackEnabled && interactable)
                return;

            button.interactable = interactable;
        }

        public void SwitchButtonSprite(Sprite sprite)
        {
            buttonImage.sprite = sprite;
        }

        public async void OnPointerEnter(PointerEventData eventData)
        {
            // Hover text is skipped while the tower beacon has input disabled or the button is not
            // interactable.
            if (towerBeacon.isInputDisabled)
                return;
            if (!button.interactable)
                return;

            string commandString = await LocalizationUtils.GetLocalizedTerminalCommandString(command.commandType);

            // Go and Turn get a direction word after the command name. For example, a Turn button
            // set up for Left shows the localized Turn text, a space, then the localized Left
            // parameter text.
            if (command.commandType == TerminalCommandType.Turn || command.commandType == TerminalCommandType.Go)
            {
                string parameterString;
                if (command.commandType == TerminalCommandType.Go)
                {
                    parameterString = await LocalizationUtils.GetMainLocalizedTerminalParameterString(ForwardParamLocId);
                }
                else if (currentDirection == TurnDirection.Left)
                {
                    parameterString = await LocalizationUtils.GetMainLocalizedTerminalParameterString(LeftParamLocId);
                }
                else
                {
                    parameterString = await LocalizationUtils.GetMainLocalizedTerminalParameterString(RightParamLocId);
                }

                commandString = commandString + " " + parameterString;
            }

            await towerController.SetTopBarText(commandString, true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            towerController.ClearTopBarText();
        }
    }
}
