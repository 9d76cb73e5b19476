/*
 * Broadcasts a command-sent terminal event, using the command type and argument set in the
 * inspector. It then waits for the end of the frame before finishing.
 */
using System.Collections;
using Event;
using Progress;
using Progress.Actions;
using SODefinitions;
using TerminalSO = SODefinitions.TerminalSO;
using UnityEngine;

namespace Program.Terminal.CommandActions.NotifySentCommand
{
	public class DENotifySentCommandAction : DEAction
	{
		public DEActionId ActionId => DEActionId.NotifySentCommand;
		public bool IsDebugIgnorable => true;

		[SerializeField] private TerminalSO.TerminalCommandType commandType;
		[SerializeField] private string commandArgument;

		public IEnumerator Execute()
		{
			DETerminalEvent.Sender.NotifyDidSendCommand(commandType, commandArgument);
			yield return new WaitForEndOfFrame();
		}
	}
}
