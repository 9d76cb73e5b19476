/*
 * Plays the chess piece place, knock and move sounds as one-shot events, each with the same 0.1
 * argument, through three public trigger methods.
 */
using Audio;
using UnityEngine;

	namespace Program.Terminal.Tower
	{
		public class GAdminChessboardSFXController : MonoBehaviour
		{
			public void TriggerPlacePieceSFX()
			{
				AudioController.PlayOneShot(FMODEvents.Instance.gadmin_evt_placeChesspieceOnBoard, .1f);
			}
			public void TriggerKnockPieceSFX()
			{
				AudioController.PlayOneShot(FMODEvents.Instance.gadmin_evt_knockChesspiece, .1f);

			}
			public void TriggerMovePieceSFX()
			{
				AudioController.PlayOneShot(FMODEvents.Instance.gadmin_evt_moveChesspiece, .1f);
			}
		}
	}
