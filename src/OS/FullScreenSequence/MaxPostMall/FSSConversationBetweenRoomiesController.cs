/*
 * Loops two characters through alternating talk and listen animations for as long as the object is
 * enabled, swapping their roles every timeBetweenSwitchingAnimation seconds. OnEnable resets the
 * turn flag and starts the loop, and OnDisable stops it.
 */
using System.Collections;
using Program.NextRooms.Player;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace OS.FullScreenSequence.MaxPostMall
{
	public class FSSConversationBetweenRoomiesController : MonoBehaviour
	{
		[SerializeField] private NextRoomsCharacterAnimationController roomie1AnimationController;
		[SerializeField] private NextRoomsCharacterAnimationController roomie2AnimationController;
		[SerializeField] private float timeBetweenSwitchingAnimation = 3f;
		private Coroutine conversationCoroutine;
		private bool conversationSwitch = false; // false for roomie1 listen, roomie2 talk, true for roomie1 talk, roomie2 listen


		private void OnEnable()
		{
			// Reset so that every enable starts the same way. The flag is flipped before use, so
			// the first pass sets it true and roomie1 talks while roomie2 listens.
			conversationSwitch = false;
			conversationCoroutine = StartCoroutine(ConversationBetweenRoomies());
		}

		private IEnumerator ConversationBetweenRoomies()
		{
			roomie1AnimationController.GoBackToIdle();
			roomie2AnimationController.GoBackToIdle();
			
			while (true)
			{
				conversationSwitch = !conversationSwitch;
				if (!conversationSwitch)
				{
					// Each character's old bool is cleared before the new one is set, so neither
					// animator sees Talk and Listen true at the same moment.
					roomie1AnimationController.SetBoolAnimation(DENextRoomsPlayerAnimation.Talk, false);
					roomie1AnimationController.SetBoolAnimation(DENextRoomsPlayerAnimation.Listen, true);
					
					roomie2AnimationController.SetBoolAnimation(DENextRoomsPlayerAnimation.Listen, false);
					roomie2AnimationController.SetBoolAnimation(DENextRoomsPlayerAnimation.Talk, true);
				}
				else
				{
					roomie1AnimationController.SetBoolAnimation(DENextRoomsPlayerAnimation.Listen, false);
					roomie1AnimationController.SetBoolAnimation(DENextRoomsPlayerAnimation.Talk, true);
					
					roomie2AnimationController.SetBoolAnimation(DENextRoomsPlayerAnimation.Talk, false);
					roomie2AnimationController.SetBoolAnimation(DENextRoomsPlayerAnimation.Listen, true);
				}
				
				// With the default of 3 seconds, roles swap at t=0, 3, 6 and so on.
				yield return new WaitForSeconds(timeBetweenSwitchingAnimation);
			}
		}

		private void OnDisable()
		{
			// Stops the loop where it is, leaving both characters' Talk and Listen bools as they
			// were last set.
			if (conversationCoroutine != null)
			{
				StopCoroutine(conversationCoroutine);
			}
		}
	}
	
}
