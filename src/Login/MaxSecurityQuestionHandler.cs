/*
 * Runs Max's account-recovery flow as a chain of up to three security questions, with progress
 * saved as a recovery index from 0 to 3. SecQuests resumes at the saved index and opens an input
 * dialog. Each correct answer stores the next index and opens the next question; after the third,
 * the index becomes 3, an info alert is sent and FinishedSecurityQuestionsCallback runs.
 * HasAnsweredAllMaxQuestions reads the same index, and LoginController uses it to decide whether
 * Maximus is password-protected.
 */
using System;
using System.Collections.Generic;
using Audio;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Event;
using Program;
using Progress.SaveData;
using UnityEngine;
using Utils;
using Windows;
using Random = UnityEngine.Random;

namespace Login
{
	public class MaxSecurityQuestionHandler
	{
		/// <summary>
		/// Must be set before the third answer, because it is invoked without a null check.
		/// </summary>
		public Action FinishedSecurityQuestionsCallback;

		public async void SecQuests()
		{
			try
			{
				// Marked seen before any dialog opens, so later visits to the login screen no
				// longer force Maximus and the badge stays hidden.
				CavePersistenceRepository.Instance.SetHasSeenMaxSecurityQuestions(true);
				if (BuildType.IsDemo)
				{
					DENotificationEvent.Sender.SendWarning("FileSystemExceptionTitle", "ProjectXDemoAlertBody");
				}
				else
				{
					var indexToUse = NextRoomsPersistenceRepository.Instance.GetUserRecoveryQuestionIndex();
					await SpawnSecurityQuestionInputDialogue(indexToUse);
				}
			}
			catch (Exception e)
			{
				// An async void method has no caller that could observe a failure, so exceptions
				// are logged here.
				Debug.LogError($"MaxSecurityQuestionHandler - Error spawning security question. {e}");
			}
		}

		public bool HasAnsweredAllMaxQuestions()
		{
			return NextRoomsPersistenceRepository.Instance.GetUserRecoveryQuestionIndex() == 3;
		}

		private async UniTask SpawnSecurityQuestionInputDialogue(int index)
		{
			var inputBodyTextLocKey = "";
			var questionAnswerLocKeys = new List<string>();

			// Questions 1 and 2 accept either of two answers, question 3 only one; any other index
			// logs an error and leaves the keys empty.
			switch (index)
			{
				case 0:
					inputBodyTextLocKey = "SecurityQuestion_MaxProfile_Q1";
					questionAnswerLocKeys.Add("SecurityQuestion_MaxProfile_Ans1");
					questionAnswerLocKeys.Add("SecurityQuestion_MaxProfile_Ans1_2");
					break;
				case 1:
					inputBodyTextLocKey = "SecurityQuestion_MaxProfile_Q2";
					questionAnswerLocKeys.Add("SecurityQuestion_MaxProfile_Ans2");
					questionAnswerLocKeys.Add("SecurityQuestion_MaxProfile_Ans2_2");
					break;
				case 2:
					inputBodyTextLocKey = "SecurityQuestion_MaxProfile_Q3";
					questionAnswerLocKeys.Add("SecurityQuestion_MaxProfile_Ans3");
					break;
				default:
					Debug.LogError("MaxSecurityQuestionController found wrong index for security question");
					break;
			}

			var title = await LocalizationUtils.GetLocalizedNotificationString("SecurityQuestion_MaxProfile_Title");
			var body = await LocalizationUtils.GetLocalizedNotificationString(inputBodyTextLocKey);

			var answers = new List<string>();
			foreach (var locKey in questionAnswerLocKeys)
			{
				answers.Add(await LocalizationUtils.GetLocalizedNotificationString(locKey));
			}

			var windowController = await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.InputDialog,
				"", WindowSpawningType.Centered, Vector2.zero, Vector2.zero));
			var inputDialogController = windowController.GetComponent<InputDialogController>();
        
			var programTitle = await LocalizationUtils.GetLocalizedNotificationString("SecurityQuestion_MaxProfile_Title");
			windowController.SetupAndFocusWindow(programTitle, DESoftwareType.InputDialog,
				null, inputDialogController);
			// The success callback ignores the typed text and advances from the index captured
			// here.
			inputDialogController.InitializeAsPasswordDialog(body, answers, password =>
			{
				DidAnswerSecurityQuestionCorrectly(index);
			}, null, title, "", true);
		}

		private async UniTask DidAnswerSecurityQuestionCorrectly(int index)
		{
			// Example: a correct answer at index 0 stores 1 and opens question 2; a correct answer
			// at index 2 stores 3, which makes HasAnsweredAllMaxQuestions true.
			if (index < 2)
			{
				index += 1;
				NextRoomsPersistenceRepository.Instance.SetUserRecoveryQuestionIndex(index);
				await SpawnSecurityQuestionInputDialogue(index);
			}
			else
			{
				index += 1;
				NextRoomsPersistenceRepository.Instance.SetUserRecoveryQuestionIndex(index);
				DENotificationEvent.Sender.SendInfoAlert("SecurityQuestion_MaxProfile_Title",
					"SecurityQuestion_MaxProfile_SuccessMessage");
				FinishedSecurityQuestionsCallback.Invoke();
			}
		}
	}
}
