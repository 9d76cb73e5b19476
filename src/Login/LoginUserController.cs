/*
 * Drives one user tile on the login screen. Clicking its button, or calling SelectUser, paints the
 * label and outline in the theme's active color, switches to the bold font and reports the tile's
 * user to every registered callback. DeselectUser restores regular black text and a clear outline.
 */
using System;
using Progress;
using Sirenix.OdinInspector;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Login
{
	public class LoginUserController : SerializedMonoBehaviour
	{
		[SerializeField] private DEUser user;
		[SerializeField] private Image selectionOutlineImage;
		[SerializeField] private Image loginImage;
		[SerializeField] private TMP_Text usernameLabel;
		[SerializeField] private Button loginUserButton;
		
		[SerializeField] private TMP_FontAsset regularWindowsFont;
		[SerializeField] private TMP_FontAsset boldWindowsFont;

		/// <summary>
		/// Set in the Inspector; nothing here updates it, so the highlight color comes from this
		/// asset alone.
		/// </summary>
		[SerializeField] private DETheme currentTheme;

		private event Action<DEUser> OnUserSelected;


		private void Awake()
		{
			loginUserButton.onClick.AddListener(SelectUser);
		}

		public void SetUserSelectedCallback(Action<DEUser> callback)
		{
			// Uses +=, so registering the same callback twice makes it run twice per selection.
			OnUserSelected += callback;
		}

		public void SelectUser()
		{
			usernameLabel.color = currentTheme.PrimaryActive;
			usernameLabel.font = boldWindowsFont;
			
			selectionOutlineImage.color = currentTheme.PrimaryActive;
			OnUserSelected?.Invoke(user);
		}

		public DEUser GetUser()
		{
			return user;
		}

		public void DeselectUser()
		{
			usernameLabel.font = regularWindowsFont;
			usernameLabel.color = Color.black;
			selectionOutlineImage.color = Color.clear;
		}
	}
}
