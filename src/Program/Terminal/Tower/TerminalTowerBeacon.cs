/*
 * Connects the tower's terminal to the current tower room. It decides which commands and
 * parameters the terminal accepts and routes typed or clicked commands to the matching room
 * interactable. Each interaction is then broadcast as a tower event. Room and tower events from
 * two observers rebuild the command set and switch the temporary camera state. SetCurrentRoom must
 * run before the command and parameter builders, since they read currentRoom and its controllers.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using Event.Tower;
using Progress.SaveData.Tower;
using Program.Tower;
using Program.Tower.Interactables;
using Program.Tower.Navigation;
using SODefinitions.TerminalSO;
using SODefinitions.Tower;
using UnityEngine;
using Utils;
using static SODefinitions.TerminalSO.TerminalCommandType;

namespace Program.Terminal.Tower
{
	public class TerminalTowerBeacon : MonoBehaviour,
		IDESubscriber<DETowerRoomEvent>, IDESubscriber<DETowerEvent>
	{
		[SerializeField] private bool skipInit;
		/// <summary>
		/// Parameters added to every room's list by GetAllParameters, between the interactable
		/// parameters and the navigation ones.
		/// </summary>
		[SerializeField] private List<TerminalParameterSO> defaultParameters;

		[SerializeField] private TerminalCommandSO fakeTurnRightCommand;
		[SerializeField] private TerminalCommandSO fakeTurnLeftCommand;
		[SerializeField] private TerminalCommandSO exitTempCameraCommand;
		[SerializeField] private TerminalCommandSO helpCommand;
		[SerializeField] private TowerRoomNavigationController towerRoomNavigationController;

		/// <summary>
		/// Navigation parameters picked per room by GetAllParameters; in the F7 window room the
		/// fake pair replaces the real left and right pair.
		/// </summary>
		[SerializeField] private TerminalParameterSO leftNavigationParam;
		[SerializeField] private TerminalParameterSO rightNavigationParam;
		[SerializeField] private TerminalParameterSO fakeRightNavigationParam;
		[SerializeField] private TerminalParameterSO fakeLeftNavigationParam;
		[SerializeField] private TerminalParameterSO forwardNavigationParam;
		private TerminalController towerTerminalController;

		private TowerController towerController;

		private SODefinitions.Tower.DETowerRoomSO currentRoom;
		private List<TerminalCommandSO> currentCommands;
		private List<TerminalParameterSO> currentParameters;
		private List<TowerInteractableController> currentInteractableControllers;

		/// <summary>
		/// When true, DidSubmitInputThroughTerminal returns at once and ignores typed input.
		/// </summary>
		public bool isInputDisabled;

		/// <summary>
		/// Set on ChangeToTempCamera and cleared on ExitTempCamera; while it is set, the Guppy room
		/// offers only the exit and help commands.
		/// </summary>
		private bool tempCameraState;
		/// <summary>
		/// A parameter with this id is kept only if it is the current position's forward parameter.
		/// </summary>
		private const string ForwardParameterId = "PARAM_TowerNavigation_Forward";

		/// <summary>
		/// Registers this beacon with the terminal and caches the tower controller; both are looked
		/// up on this same GameObject.
		/// </summary>
		private void Start()
		{
			towerTerminalController = GetComponent<TerminalController>();
			towerTerminalController.SetBeaconInstance(this);
			towerController = GetComponent<TowerController>();
		}

		/// <summary>
		/// Subscriptions last from Awake until OnDestroy removes them from both observers.
		/// </summary>
		private void Awake()
		{
			DETowerRoomObserver.Instance.AddSubscriber(this);
			DETowerObserver.Instance.AddSubscriber(this);
		}

		private void OnDestroy()
		{
			DETowerRoomObserver.Instance.DeleteSubscriber(this);
			DETowerObserver.Instance.DeleteSubscriber(this);
		}

		public void ReceiveMessage(DETowerRoomEvent deEvent)
		{
			DETowerRoomEventType eventType = deEvent.EventType;

			// Only these two room event types rebuild the commands; other room events are ignored.
			if (eventType == DETowerRoomEventType.UpdatedRoomCommands ||
			    eventType == DETowerRoomEventType.InteractableEnabledChanged)
			{
				ConfigureCurrentTowerRoomCommands();
			}
		}

		/// <summary>
		/// Caches the room's interactable controllers, looked up by room name. Parameter building
		/// and interactable lookups read this list.
		/// </summary>
		public void SetCurrentRoom(SODefinitions.Tower.DETowerRoomSO roomSO)
		{
			currentRoom = roomSO;
			currentInteractableControllers =
				TowerSceneNavigationController.Instance.GetAllInteractablesControllersFromRoom(currentRoom.RoomName);
		}

		/// <summary>
		/// Refreshes the buttons and parameters after a move within the room; the command list is
		/// left unchanged.
		/// </summary>
		public void DidChangeRoomPosition()
		{
			towerController.ConfigureTowerRoomNavigationButtons(currentRoom);
			List<TerminalParameterSO> parameters = GetAllParameters();
			towerTerminalController.ReplaceCurrentTerminalParameters(parameters);
		}

		/// <summary>
		/// Pushes the same rebuilt command list to both the terminal and the tower controller, so
		/// typed and clicked commands see one set.
		/// </summary>
		public void ConfigureCurrentTowerRoomCommands()
		{
			currentCommands = GetCurrentRoomCommands();
			currentParameters = GetAllParameters();
			towerTerminalController.ReplaceCurrentTerminalCommands(currentCommands, currentParameters);
			towerController.SetCurrentTowerCommands(currentCommands);
			towerController.ConfigureTowerRoomNavigationButtons(currentRoom);
		}

		private void ConfigureRoomTempCameraCommand()
		{
			tempCameraState = true;
		}

		/// <summary>
		/// Main menu example: with commands [A, B, C, D], once the seventh Guppy entry is written
		/// the result is [A, C, D]; before that it is only [B, C]. The main menu therefore needs at
		/// least three commands.
		/// </summary>
		private List<TerminalCommandSO> GetCurrentRoomCommands()
		{
			if (currentRoom.RoomName == DETowerRoomName.TowerMainMenu)
			{
				List<TerminalCommandSO> mainMenuCommands = currentRoom
					.AvailableCommands
					.Where((item, index) => index != 1)
					.ToList();

				return TowerPersistenceRepository.Instance.GetHasWrittenGuppySeventhEntry()
					? mainMenuCommands
					: new List<TerminalCommandSO> { currentRoom.AvailableCommands[1], currentRoom.AvailableCommands[2] };
			}
			
			// Checked after the main menu case, so the temp camera state only changes commands in
			// the Guppy room.
			if (currentRoom.RoomName == DETowerRoomName.TowerGuppyRoom && tempCameraState)
			{
				return new List<TerminalCommandSO> { exitTempCameraCommand, helpCommand };
			}
			
			// filter locked commands
			return currentRoom.AvailableCommands.Where(command =>
				   !command.isUnlockable || TowerPersistenceRepository.Instance.HasUnlockedCommandInRoom(currentRoom.RoomName, command.commandType))
				.ToList();
		}

		public List<TowerInteractableController> GetCurrentTowerInteractables()
		{
			return currentInteractableControllers;
		}

		/// <summary>
		/// Builds the list in this order: enabled room interactables, matched to controllers by
		/// interactableID, then defaultParameters, then navigation. Null entries are then removed,
		/// along with any forward parameter other than the current position's.
		/// </summary>
		private List<TerminalParameterSO> GetAllParameters()
		{
			List<TerminalParameterSO> localList = new();
			
			// In the F7 window room the fake left/right pair is added without checking whether
			// turning is possible.
			if (currentRoom.RoomName == DETowerRoomName.TowerF7WindowRoom)
			{
				localList.Add(fakeLeftNavigationParam);
				localList.Add(fakeRightNavigationParam);
			}
			else
			{
				if (towerRoomNavigationController.CanTurnLeft())
				{
					localList.Add(leftNavigationParam);
				}

				if (towerRoomNavigationController.CanTurnRight())
				{
					localList.Add(rightNavigationParam);
				}
			}

			TerminalParameterSO positionForwardParam = towerRoomNavigationController.GetCurrentPositionForwardParameter();
			// The forward parameter is added only when the position has one and moving forward is
			// allowed.
			if (positionForwardParam && towerRoomNavigationController.CanMoveForward())
			{
				localList.Add(positionForwardParam);
			}

			return currentRoom.Interactables
				.Where(x =>
				{
					TowerInteractableController controller = currentInteractableControllers.FirstOrDefault(y => y.GetTowerInteractable().interactableID == x.interactableID);
					return controller is not null && controller.IsInteractableEnabled;
				})
				.Select(x => x.GetTerminalParameterSO())
				.ToList()
				.Concat(defaultParameters)
				.Concat(localList)
				.Where(param => param)
				.Where(param => param.parameterID != ForwardParameterId || param == positionForwardParam)
				.ToList();
		}

		/// <summary>
		/// Handles a command clicked in the tower view. It echoes the upper-cased localized
		/// command, plus the interactable's parameter text, into the terminal, then runs the shared
		/// interaction actions. Being async void, it cannot be awaited by callers.
		/// </summary>
		public async void DidExecuteCommandThroughTower(TerminalCommandSO command,
			TowerInteractableController interactableController)
		{
			towerController.DisableInteraction();
			string input = await command.GetLocalizedCommandType();
			input = input.ToUpper();
			if (interactableController)
			{
				string formattedInput = await Utils.LocalizationUtils.GetMainLocalizedTerminalParameterString(interactableController.GetParameter());
				input = input + " " + formattedInput;
			}

			// A Go on a navigation interactable is tagged as tower navigation; every other
			// submission is tagged as prompt input.
			await towerTerminalController.SubmitInput(input, (interactableController
				                                                  && interactableController.IsNavigationInteractable()
				                                                  && command.commandType == Go) ?
			                                                 TerminalCommandSource.TowerNavigation : TerminalCommandSource.PromptInput);

			if (interactableController)
			{
				// The custom navigation action runs only after the interaction has been saved and
				// broadcast.
				await ExecuteCommandRanGenericActions(interactableController.GetTowerInteractable(), command.commandType);
				if (command.commandType == Go && interactableController.IsNavigationInteractable())
				{
					interactableController.RunCustomNavigationInteractableAction();
				}
			}
			else
			{
				await ExecuteCommandRanGenericActions(null, command.commandType);
			}

			towerController.EnableInteraction();
		}

		/// <summary>
		/// Handles typed input. The command is matched by localized text among currentCommands,
		/// falling back to Unknown. The parameter is mapped to a room interactable, and without a
		/// match the event goes out with an empty interactable id.
		/// </summary>
		public async UniTask DidSubmitInputThroughTerminal(string inputSubmitted)
		{
			if (isInputDisabled)
			{
				return;
			}
			towerController.DisableInteraction();
			(string commandInput, string paramInput) = TerminalUtils.GetCommandString(inputSubmitted);

			TerminalCommandSO localizedMatchedCommand = await TerminalUtils.FindCommandByLocalizedInput(commandInput, currentCommands);
			TerminalCommandType commandType = localizedMatchedCommand?.commandType ?? TerminalCommandType.Unknown;

			string parameterId = towerTerminalController.GetInterpreterParameterIdFromParameterString(paramInput);

			if (!string.IsNullOrEmpty(parameterId))
			{
				TowerInteractableSO secondPriorityInteractable = MapParameterToInteractable(parameterId);

				if (secondPriorityInteractable)
				{
					await ExecuteCommandRanGenericActions(secondPriorityInteractable, commandType);
					towerController.EnableInteraction();
					return;
				}
			}

			await ExecuteCommandRanGenericActions(null, commandType);
			towerController.EnableInteraction();
		}
		
		/// <summary>
		/// Re-enables input after a command finishes, unless a scene transition is in progress.
		/// </summary>
		public void DidFinishSubmittingCommandInput()
		{
			SendTowerInputState(true);
		}

		/// <summary>
		/// With an interactable, the run is saved and its sound played before the event is sent;
		/// with null, only the event is sent with an empty id. The work is synchronous and a
		/// completed task is returned.
		/// </summary>
		private UniTask ExecuteCommandRanGenericActions(TowerInteractableSO interactable,
			TerminalCommandType commandType)
		{
			string interactableId = "";
			
			if (interactable)
			{
				interactableId = interactable.interactableID;
				PersistCommandRanOnInteractable(commandType, interactable.interactableID);
				interactable.PlayInteractionSFX();
			}

			DETowerEvent.Sender.SendInteractionRanEvent(interactableId, commandType);
			return UniTask.CompletedTask;
		}

		private void PersistCommandRanOnInteractable(TerminalCommandType commandType, string interactableId)
		{
			TowerPersistenceRepository.Instance.AddCommandRunToInteractable(interactableId, commandType);
		}

		/// <summary>
		/// Compares the parameter id with each interactable's parameterLocId, ignoring case, and
		/// returns the first match or null.
		/// </summary>
		private TowerInteractableSO MapParameterToInteractable(string paramInput)
		{
			return currentRoom.Interactables
				.Select(x => new
				{
					Interactable = x,
					ParameterId = x.parameterLocId,
				})
				.FirstOrDefault(result => string.Equals(result.ParameterId, paramInput, System.StringComparison.OrdinalIgnoreCase))?
				.Interactable;
		}

		private void SendTowerInputState(bool isInputActive)
		{
			// Enabling is skipped during a scene transition, while disabling always goes through.
			if (isInputActive && towerController.isSceneTransitioning)
			{
				return;
			}
			
			towerTerminalController.SetTerminalInputState(isInputActive);
			towerController.SetTowerInputState(isInputActive);
		}

		public void ReceiveMessage(DETowerEvent deEvent)
		{
			TowerEventType eventType = deEvent.Type;

			switch (eventType)
			{
				// Replaces the terminal's navigation commands with the fake left and right turn
				// commands.
				case TowerEventType.HijackNavigationButton:
					towerTerminalController.ReplaceCurrentTowerNavigationCommands(fakeTurnLeftCommand,
						fakeTurnRightCommand);
					break;
				// Flags the temp camera state and disables every interactable and the navigation
				// buttons; no command rebuild is called in this branch.
				case TowerEventType.ChangeToTempCamera:
					ConfigureRoomTempCameraCommand();
					foreach (TowerInteractableController controller in currentInteractableControllers)
					{
						controller.SetIsInteractableEnabled(false);
					}

					towerController.DisableRoomNavigationButtons();
					break;
				// The flag is cleared before the rebuild so the room's normal commands come back;
				// the interactables are re-enabled after the buttons are restored.
				case TowerEventType.ExitTempCamera:
					tempCameraState = false;
					ConfigureCurrentTowerRoomCommands();
					towerController.ConfigureTowerRoomNavigationButtons(currentRoom);
					foreach (TowerInteractableController controller in currentInteractableControllers)
					{
						controller.SetIsInteractableEnabled(true);
					}
					break;
			}
		}
	}
}
