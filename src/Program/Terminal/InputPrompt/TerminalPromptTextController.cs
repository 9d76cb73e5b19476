/*
 * Sets the prompt label's text, and writes an empty string when given null.
 */
using TMPro;
using UnityEngine;

namespace Program.Terminal.InputPrompt
{
	public class TerminalPromptTextController : MonoBehaviour
	{
		[SerializeField] private TMP_Text promptText;

		public void CustomizePromptText(string text)
		{
			promptText.text = text ?? "";
		}
	}
}
