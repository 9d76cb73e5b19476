/*
 * Shows or hides a light and a fallen knight from the circle's saved interactable state, once at
 * Initialize and again whenever a room event names this interactable.
 */
using Event.Tower;
using Progress.SaveData.Tower;
using UnityEngine;

namespace Program.Tower.Interactables.ChessRoom
{
	public class CircleInteractableController : TowerInteractableController
	{
		[SerializeField] private GameObject lightActivate;
		[SerializeField] private GameObject fallenKnight;

		public override void Initialize()
		{
			base.Initialize();
			
			CheckForStateChange();
		}

		/// <summary>
		/// Events for other interactables are ignored, and the base handler is not called.
		/// </summary>
		public override void ReceiveMessage(DETowerRoomEvent deEvent)
		{
			if (deEvent.InteractableId == towerInteractableSO.interactableID)
			{
				CheckForStateChange();
			}
		}

		private void CheckForStateChange()
		{
			string state = TowerPersistenceRepository.Instance.GetInteractableState(towerInteractableSO.interactableID);
			// Only the after-checkmate state turns both objects on; every other state, including
			// the figurehead state, turns them off.
			if (state == "int_GChessRoom_circle_afterCheckmate")
			{
				lightActivate.SetActive(true);
				fallenKnight.SetActive(true);
			}
			else if (state == "int_GChessRoom_circle_tookFigurehead")
			{
				lightActivate.SetActive(false);
				fallenKnight.SetActive(false);
			}
			else
			{
				lightActivate.SetActive(false);
				fallenKnight.SetActive(false);
			}
		}
	}
}
