using System;
using Event;
using UnityEngine;

namespace Program
{
	/// <summary>
	/// Unity serializes the public fields shown in the inspector. The auto-property
	/// DisableReplyButton and the Action delegates are not serialized, so they must be assigned
	/// from code at runtime. Because this is a struct, assigning an entry makes a copy, and edits
	/// to that copy do not reach the stored entry.
	/// </summary>
	[Serializable]
	public struct DEPizarroSpeechInstance
	{
		// The locId which will get used to  search the Localization data to display the correct text
		public string locId;

		// The actual spoken dialogue that appears as text.
		public string DialogueText;

		// An Id of the Dialogue to jump to if "I accept" is selected (OPTIONAL).
		public string NextDialogueIdOnAccept;

		// An Id of the Dialogue to jump to if "I reject" is selected (OPTIONAL).
		public string NextDialogueIdOnReject;

		public DEPizarroEventType EventType;

		// Animation to be played upon initiation of the dialogue.
		public DEPizarroAnimation PizarroAnimation;

		// Mode that Pizarro is in (For if a character gets introduced in the same dialogue as the mode change).
		public DEPizarroMode PizarroMode;

		// Determines whether the speech is unskippable during the word-by-word dialogue typewriting.
		public bool DialogueIsUnskippable;

		// Reference to the actual Pizarro speech bubble that triggers this event.
		public GameObject SpeechBubble;

		// References the "Close speech bubble" button for the scripted Pizarro Sequence.
		public GameObject CloseSpeechBubbleButton;

		// Flag for enabling custom speech bubble titles for Option 1. Common are: "System tip: ...", "Expert theory", "Complex", "Migrating simple theory"
		public bool customOption1Title;

		// Flag for enabling custom speech bubble titles for Option 2. Common are: "System tip: ...", "Expert theory", "Complex", "Migrating simple theory"
		public bool customOption2Title;

		// Custom title for Option 1
		public string Option1SpeechBubbleButtonTitle;

		// Custom title for Option 2
		public string Option2SpeechBubbleButtonTitle;

		// Animation which should play when List 2 answers are printed.
		public DEPizarroAnimation SystemTipPizarroAnimation;

		public DEPizarroAnimation TalkToMePizarroAnimation;

		// Allows the user to disable the reply buttons for a speech bubble block
		public bool DisableReplyButton { get; set; }

		// If this is defined, then this action will be called after the first reply
		public Action FirstReplyCustomAction;

		// If this is defined, then this action will be called after the second reply
		public Action SecondReplyCustomAction;
	}
}
