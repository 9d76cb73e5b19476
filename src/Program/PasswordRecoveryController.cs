using Progress;
using SODefinitions;
using TMPro;
using UnityEngine;
using Utils;
using Windows;

namespace Program
{
	/// <summary>
	/// Shows security questions for password recovery.
	/// </summary>
	public class PasswordRecoveryController : MonoBehaviour
	{
		#region Header: UI References
		[Header("UI References")]
		[SerializeField] private TMP_Text questionLabel;
		[SerializeField] private TMP_Text hintLabel;
		[SerializeField] private TMP_InputField answerInputField;
		[SerializeField] private GameObject invalidAnswerGO;
		#endregion

		#region Header: Scriptable Object References
		[Header("Scriptable Object Refs")]
		[SerializeField] private DESecurityQuestions maxQuestions;
		[SerializeField] private DESecurityQuestions adminQuestions;
		#endregion

		// The question currently being asked
		private DESecurityQuestion currentQuestion;
		private int currentQuestionIndex;
		private DEUser currentUser;
		private WindowController windowController;

		#region Unity Methods
		// Grab the WindowController attached to this GameObject, if any
		private void Awake()
		{
			// windowController stays null when this GameObject has no WindowController.
			TryGetComponent(out windowController);
		}
		#endregion

		/// <summary>
		/// Refreshes the on-screen question and hint labels plus the answer input field.
		/// </summary>
		private void UpdateQuestion()
		{
			// currentQuestion must be assigned before this runs.
			questionLabel.text = currentQuestion.question;
			hintLabel.text = currentQuestion.hint;

			// Clears the answer and hides the error so the new question starts without leftover
			// input.
			answerInputField.text = "";
			invalidAnswerGO.SetActive(false);
		}
	}
}
