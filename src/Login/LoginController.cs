/*
 * Runs the login screen. On start it picks the user to preselect from progress flags and the last
 * saved login, then fades in the background and the login panel. Each user switch swaps the
 * wallpaper and theme from that user's stored settings. Maximus and Admin can be blocked at the
 * login button until a progress condition clears: for Maximus that is the security questions in
 * MaxSecurityQuestionHandler, for Admin a tower progress flag. A successful login stores the
 * permission level and current user, then loads that user's desktop scene; LoginUserController
 * tiles report clicks back through OnUserSelect, which owns the selection state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using Desktop;
using DG.Tweening;
using Event;
using OS;
using OS.Themes;
using Program;
using Progress;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Settings;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Windows;
using Debug = UnityEngine.Debug;

namespace Login
{
	/// <summary>
	/// Receives DEThemeEvent through IDESubscriber and repaints the login panel in ApplyTheme;
	/// ThemeHandler is created in Awake and released in OnDestroy.
	/// </summary>
	public class LoginController : SerializedMonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
	{
		/// <summary>
		/// Always overwritten in Start, by a forced user or the saved last login, before any tile
		/// is selected.
		/// </summary>
		[SerializeField] private DEUser initialSelectedUser;
		/// <summary>
		/// Pause between the background fade and the login panel fade; Start uses the shorter value
		/// below when the previous scene was a desktop.
		/// </summary>
		[SerializeField] private float timeForLoginContainerToAppear = 1.5f;
		[SerializeField] private float timeForLoginContainerToAppearFromDesktop = 0.5f;
		[SerializeField] private Image backgroundImage;
		[SerializeField] private Image backgroundBlendImage;
		[SerializeField] private Button returnToTitleScreenButton;
		[SerializeField] private Button loginButton;
		[SerializeField] private CanvasGroup mainCanvasGroup;
		[SerializeField] private CanvasGroup loginContainerCanvasGroup;

		[Header("Login Container References")]
		[SerializeField] private Image loginContainerBackgroundImage;
		[SerializeField] private Image loginContainerHandleImage;
		[SerializeField] private GameObject passwordContainer; 
		[SerializeField] private TMP_InputField passwordInputField;
		[SerializeField] private GameObject forgotPasswordLayout;
		[SerializeField] private Button forgotPasswordButton;
		[SerializeField] private TMP_Text incorrectPasswordText;
		[SerializeField] private NewSecurityQuestionBadgeController highlightNewSecurityQuestionBadge;
		[SerializeField] private List<LoginUserController> userControllers;

		[Header("Debug Settings")]
		[SerializeField] private bool forceLoginSequence = false;
		/// <summary>
		/// Treats the Guppy epilogue as active, which forces Guppy as the only visible user.
		/// </summary>
		[SerializeField] private bool forceGuppyEpilogue = false;

		/// <summary>
		/// Per-user wallpaper and theme settings, fetched in Start before the first selection
		/// because UpdateLoginTheme reads them.
		/// </summary>
		private EnumDESetting<DEDesktopWallpaper> halibutWallpaper;
		private EnumDESetting<DEDesktopWallpaper> maxWallpaper;
		private EnumDESetting<DEDesktopWallpaper> adminWallpaper;
		private EnumDESetting<DEDesktopWallpaper> guppyWallpaper;
		private EnumDESetting<DEThemeId> halibutCurrentTheme;
		private EnumDESetting<DEThemeId> maxCurrentTheme;
		private EnumDESetting<DEThemeId> adminCurrentTheme;
		private EnumDESetting<DEThemeId> guppyCurrentTheme;
		/// <summary>
		/// Tells which of the two background images is visible; it flips on each crossfade so the
		/// next fade goes from the visible image into the hidden one.
		/// </summary>
		private bool isBackgroundImagePrimary = true;
		/// <summary>
		/// Cleared at the end of Start, so only the first theme update can take the immediate,
		/// no-crossfade path because of it.
		/// </summary>
		private bool comesFromBios;
		private bool comesFromDesktopScene;
		/// <summary>
		/// With 8 steps and 0.8 s, FadeInSteps waits 0.8 / 9 ≈ 0.089 s between alpha values 0,
		/// 0.125 … 1.
		/// </summary>
		private int backgroundImageFadeInSteps = 8;
		private int loginContainerFadeInSteps = 8;
		private float fadeInDuration = 0.8f;
		private const float BackgroundCrossFadeDuration = 1f;

		private DEUser currentSelectedUser;
		private MaxSecurityQuestionHandler securityQuestionsHandler;
		protected ThemeHandler ThemeHandler;
		/// <summary>
		/// Running crossfade, kept so a new selection can stop it before starting another on the
		/// same two images.
		/// </summary>
		private Coroutine backgroundImagesCoroutine;

		private void Awake()
		{
			ThemeHandler = new ThemeHandler(this);
			ThemeHandler.Initialize();
			// Decides whether the startup jingle plays and whether the first wallpaper is shown at
			// once instead of crossfaded.
			comesFromBios = Utils.DESceneUtils.GetSceneName(DEScene.BootUp) == Utils.DESceneUtils.LastActiveSceneName ||
							Utils.DESceneUtils.LastActiveSceneName.Contains("PSOD"); // on PSOD scenes cannot use GetLastActiveScene thus the need to add the if statement
			// An empty previous scene name also counts, so the first wallpaper is shown without a
			// crossfade in that case too.
			comesFromDesktopScene = Utils.DESceneUtils.LastActiveSceneName.IsNullOrWhitespace() ||
			                        DesktopExplorerUtils.IsDesktopScene(Utils.DESceneUtils.LastActiveSceneName);
			// Its completion callback hides the password and recovery UI once the third question
			// is answered.
			securityQuestionsHandler = new MaxSecurityQuestionHandler
			{
				FinishedSecurityQuestionsCallback = UnlockSecurityQuestionUser
			};
		}

		private void Start()
		{
			returnToTitleScreenButton.onClick.AddListener(OnReturnToTitleScreenClick);
			loginButton.onClick.AddListener(OnLogInClicked);
			incorrectPasswordText.gameObject.SetActive(false);

			// Must be registered before the SelectUser call below, since that call reaches
			// OnUserSelect only through this callback.
			foreach (var userController in userControllers)
			{
				userController.SetUserSelectedCallback(OnUserSelect);
			}

			halibutWallpaper =
				DESettingsProvider.GetSettingFromKey<DEDesktopWallpaper>(DESettingKey.DesktopWallpaper, DEUser.Halibut) as
					EnumDESetting<DEDesktopWallpaper>;
			maxWallpaper =
				DESettingsProvider.GetSettingFromKey<DEDesktopWallpaper>(DESettingKey.DesktopWallpaper, DEUser.Maximus) as
					EnumDESetting<DEDesktopWallpaper>;
			adminWallpaper =
				DESettingsProvider.GetSettingFromKey<DEDesktopWallpaper>(DESettingKey.DesktopWallpaper, DEUser.Admin) as
					EnumDESetting<DEDesktopWallpaper>;
			guppyWallpaper =
				DESettingsProvider.GetSettingFromKey<DEDesktopWallpaper>(DESettingKey.DesktopWallpaper, DEUser.Guppy) as
					EnumDESetting<DEDesktopWallpaper>;
			halibutCurrentTheme =
				DESettingsProvider.GetSettingFromKey<DEThemeId>(DESettingKey.CurrentDETheme, DEUser.Halibut) as
					EnumDESetting<DEThemeId>;
			maxCurrentTheme = DESettingsProvider.GetSettingFromKey<DEThemeId>(DESettingKey.CurrentDETheme, DEUser.Maximus) as
				EnumDESetting<DEThemeId>;
			adminCurrentTheme = DESettingsProvider.GetSettingFromKey<DEThemeId>(DESettingKey.CurrentDETheme, DEUser.Admin) as
				EnumDESetting<DEThemeId>;
			guppyCurrentTheme = DESettingsProvider.GetSettingFromKey<DEThemeId>(DESettingKey.CurrentDETheme, DEUser.Guppy) as
				EnumDESetting<DEThemeId>;

			var forceSelectedUser = false;

			// Outside demo and showcase builds, once the cave is finished, Maximus is preselected
			// until the security questions have been opened.
			if (!BuildType.IsDemo && !BuildType.IsShowcase && CavePersistenceRepository.Instance.GetHasFinishedCave() &&
				!CavePersistenceRepository.Instance.GetHasSeenMaxSecurityQuestions())
			{
				initialSelectedUser = DEUser.Maximus;
				forceSelectedUser = true;
			}

			var guppyEpilogueChapterActive = GuppyPersistenceRepository.Instance.IsEpilogueChapterActive();

			// Checked after the Maximus rule, so the epilogue wins when both apply; every tile
			// except Guppy's is hidden.
			if (forceGuppyEpilogue || guppyEpilogueChapterActive)
			{
				initialSelectedUser = DEUser.Guppy;
				forceSelectedUser = true;

				userControllers.Where(userController => userController.GetUser() != DEUser.Guppy).ForEach(userController =>
				{
					userController.gameObject.SetActive(false);
				});

				userControllers.First(userController => userController.GetUser() == DEUser.Guppy).gameObject
					.SetActive(true);
			}

			// Without a forced user the last saved login is restored, but only Halibut, Admin or
			// Maximus; any other value, Guppy included, falls back to Halibut.
			if (!forceSelectedUser)
			{
				initialSelectedUser = SaveDataManager.Instance.GetLastLoginUser();
				if (initialSelectedUser != DEUser.Halibut && initialSelectedUser != DEUser.Admin &&
					initialSelectedUser != DEUser.Maximus)
				{
					initialSelectedUser = DEUser.Halibut;
				}
			}


			// Selects only the first matching tile, which runs OnUserSelect and applies that
			// user's wallpaper and theme; if no tile matches, nothing is selected.
			foreach (var userController in userControllers.Where(userController =>
						 userController.GetUser() == initialSelectedUser))
			{
				userController.SelectUser();
				break;
			}

			// comesFromBios is cleared only after SelectUser has run, so the first
			// UpdateLoginTheme still sees it and skips the crossfade.
			if (comesFromBios || forceLoginSequence)
			{
				AudioController.PlayOneShot(FMODEvents.Instance.nextOSStartupJingle, 0.1f);
				comesFromBios = false;
			}

			// Example: from a desktop scene the panel is fully shown after 0.1 + 0.8 + 0.5 + 0.8 =
			// 2.2 s; from any other scene after 0.1 + 0.8 + 1.5 + 0.8 = 3.2 s.
			var timeForLoginContainerToAppearFinal = DesktopExplorerUtils.IsDesktopScene(Utils.DESceneUtils.LastActiveSceneName)
				? timeForLoginContainerToAppearFromDesktop
				: timeForLoginContainerToAppear;
			StartCoroutine(StartLoginSequence(timeForLoginContainerToAppearFinal));
		}

		private void OnDestroy()
		{
			ThemeHandler.Cleanup();
			passwordInputField.onSubmit.RemoveAllListeners();
		}

		/// <summary>
		/// Both canvas groups and the title button stay non-interactive until the panel has fully
		/// faded in, so no clicks land during the intro.
		/// </summary>
		private IEnumerator StartLoginSequence(float waitingTime)
		{
			mainCanvasGroup.alpha = 0;
			mainCanvasGroup.interactable = false;
			mainCanvasGroup.blocksRaycasts = false;

			loginContainerCanvasGroup.alpha = 0;
			loginContainerCanvasGroup.interactable = false;
			loginContainerCanvasGroup.blocksRaycasts = false;

			returnToTitleScreenButton.interactable = false;

			yield return new WaitForSeconds(0.1f);
			yield return StartCoroutine(FadeInSteps(mainCanvasGroup, backgroundImageFadeInSteps));
			yield return new WaitForSeconds(waitingTime);
			yield return StartCoroutine(FadeInSteps(loginContainerCanvasGroup, loginContainerFadeInSteps));

			mainCanvasGroup.interactable = true;
			mainCanvasGroup.blocksRaycasts = true;
			loginContainerCanvasGroup.interactable = true;
			loginContainerCanvasGroup.blocksRaycasts = true;
			returnToTitleScreenButton.interactable = true;
		}

		private void OnReturnToTitleScreenClick()
		{
			// Only confirming the alert runs AcceptShutDown, which stops all audio and loads the
			// title screen.
			DENotificationEvent.Sender.SendConfirmAction("ShutdownAlertTitle", "ShutdownAlertBody",
				AlertSprite.Shutdown, AcceptShutDown,
				null, null, null, false);
		}

		private void AcceptShutDown()
		{
			AudioController.Instance.StopAllSound(DEUser.NotSet);
			DESceneUtils.LoadScene(DEScene.TitleScreen);
		}

		private void OnUserSelect(DEUser selectedUser)
		{
			// Reselecting the current user does nothing, so clicking the selected tile neither
			// replays the sound nor restarts the wallpaper transition.
			if (currentSelectedUser == selectedUser)
			{
				return;
			}

			// The selection sound is skipped when the previous value is NotSet.
			if (currentSelectedUser != DEUser.NotSet)
			{
				AudioController.PlayOneShot(FMODEvents.Instance.loginScreenUserSelected, 0.1f);
			}

			currentSelectedUser = selectedUser;
			foreach (var userController in userControllers.Where(userController =>
						 userController.GetUser() != currentSelectedUser))
			{
				userController.DeselectUser();
			}

			// Resets the per-user UI; the Maximus branch below turns the recovery parts back on
			// when they apply.
			highlightNewSecurityQuestionBadge.gameObject.SetActive(false);
			forgotPasswordLayout.gameObject.SetActive(false);
			incorrectPasswordText.gameObject.SetActive(false);

			// Listeners are cleared before re-adding so handlers never pile up across selections.
			forgotPasswordButton.onClick.RemoveAllListeners();
			// Stopping a running crossfade keeps two coroutines from writing to the same pair of
			// images.
			if (backgroundImagesCoroutine != null)
			{
				StopCoroutine(backgroundImagesCoroutine);
				backgroundImagesCoroutine = null;
			}

			var isUserPasswordProtected = IsPasswordProtected(currentSelectedUser);
			passwordContainer.SetActive(isUserPasswordProtected);
			passwordInputField.onSubmit.RemoveAllListeners();
			if (isUserPasswordProtected)
			{
				// Focuses the password field and clears any earlier input.
				DesktopExplorerUtils.UISelection.DelayedChangeUISelectedObject(passwordInputField.gameObject, this);
				passwordInputField.text = string.Empty;
				Debug.Log("registering listener on passwordinputfield");
				passwordInputField.onSubmit.AddListener(OnPwdInputFieldSubmit);
			}


			switch (currentSelectedUser)
			{
				case DEUser.Halibut:
					UpdateLoginTheme(halibutWallpaper, halibutCurrentTheme);
					break;
				case DEUser.Maximus:
					// The recovery link shows only outside demo and showcase builds, after the
					// cave is finished, and while not all three questions are answered; the badge
					// appears only if the questions were never opened.
					if (!BuildType.IsDemo && !BuildType.IsShowcase &&
						CavePersistenceRepository.Instance.GetHasFinishedCave() && !securityQuestionsHandler.HasAnsweredAllMaxQuestions())
					{
						var hasSeenSecurityQuestions =
							CavePersistenceRepository.Instance.GetHasSeenMaxSecurityQuestions();
						highlightNewSecurityQuestionBadge.gameObject.SetActive(!hasSeenSecurityQuestions);
						forgotPasswordLayout.gameObject.SetActive(true);
						forgotPasswordButton.onClick.AddListener(securityQuestionsHandler.SecQuests);
					}

					UpdateLoginTheme(maxWallpaper, maxCurrentTheme);
					break;
				case DEUser.Admin:
					UpdateLoginTheme(adminWallpaper, adminCurrentTheme);
					break;
				case DEUser.Guppy:
					UpdateLoginTheme(guppyWallpaper, guppyCurrentTheme);
					break;
				default:
					Debug.LogError($"Unknown user selected: {currentSelectedUser}");
					break;
			}
		}

		/// <summary>
		/// Pressing Enter runs the same check as the login button; reactivating the field keeps it
		/// ready for another try.
		/// </summary>
		private void OnPwdInputFieldSubmit(string input)
		{
			passwordInputField.ActivateInputField();
			OnLogInClicked();
		}
		
		/// <summary>
		/// Called by the handler after the third answer. Once the recovery index is 3,
		/// IsPasswordProtected returns false for Maximus, so the next login click succeeds.
		/// </summary>
		private void UnlockSecurityQuestionUser()
		{
			forgotPasswordButton.onClick.RemoveAllListeners();
			highlightNewSecurityQuestionBadge.gameObject.SetActive(false);
			forgotPasswordLayout.gameObject.SetActive(false);
			passwordContainer.SetActive(false);
		}

		/// <summary>
		/// async void so a localized sprite can load before it is assigned; the theme calls at the
		/// end run only after that await.
		/// </summary>
		private async void UpdateLoginTheme(EnumDESetting<DEDesktopWallpaper> wallpaperSetting,
			EnumDESetting<DEThemeId> themeSetting)

		{
			var wallpaperMetadata = ControlPanelController.Instance.GetDesktopWallpaperFromEnum(wallpaperSetting.GetValue());

			// On the first update after boot-up or a desktop scene the wallpaper goes straight
			// onto the primary image; every later update crossfades.
			if (comesFromBios || comesFromDesktopScene)
			{
				if (wallpaperMetadata.isSolidColor)
				{
					backgroundImage.color = wallpaperMetadata.color;
				}
				else if (wallpaperMetadata.isLocalizedWallpaper)
				{
					backgroundImage.sprite = await LocalizationUtils.LoadLocalizedSpriteAsync(wallpaperMetadata.localizedWallpaperLocKey);
				}
				else
				{
					backgroundImage.sprite = wallpaperMetadata.sprite;
				}

				// Solid-color wallpapers tint the image; all others use white so the sprite keeps
				// its own colors.
				backgroundImage.color = wallpaperMetadata.isSolidColor ? wallpaperMetadata.color : Color.white;
				backgroundImage.gameObject.SetActive(true);
				backgroundBlendImage.gameObject.SetActive(false);
				isBackgroundImagePrimary = true;
				comesFromDesktopScene = false;
			}
			else
			{
				// The visible image fades out while the hidden one takes the new wallpaper; the
				// flag flips at once, so a later selection starts from the image that is fading
				// in.
				var currentActiveImage = isBackgroundImagePrimary ? backgroundImage : backgroundBlendImage;
				var currentInactiveImage = isBackgroundImagePrimary ? backgroundBlendImage : backgroundImage;
				backgroundImagesCoroutine = StartCoroutine(BlendBetweenBackgroundImages(currentActiveImage,
					currentInactiveImage, wallpaperMetadata, BackgroundCrossFadeDuration));
				isBackgroundImagePrimary = !isBackgroundImagePrimary;
			}

			// The theme is applied both to the control panel and to DEThemeManager.
			ControlPanelController.Instance.SetTheme(themeSetting.GetValue());
			DEThemeManager.Instance.SetTheme(themeSetting);
		}

		private IEnumerator BlendBetweenBackgroundImages(Image from, Image to, DEWallpaperMetadata wallpaperMetadata,
			float duration)
		{
			// Ten steps over the duration: with 1 s each step waits 0.1 s and moves alpha by 0.1.
			var stepDuration = duration / 10;
			var alphaStep = 0.1f;

			// For localized wallpapers the fade starts only after the sprite has loaded.
			if (wallpaperMetadata.isLocalizedWallpaper)
			{
				yield return LocalizationUtils.LoadLocalizedSpriteAsync(wallpaperMetadata.localizedWallpaperLocKey).ContinueWith(result => to.sprite = result)
						.ToCoroutine() ;
			}
			else
			{
				to.sprite = wallpaperMetadata.sprite;
			}
			to.color = wallpaperMetadata.isSolidColor ? wallpaperMetadata.color : Color.white;
			// Alpha is reset after the new color is applied, so the target starts transparent and
			// the source opaque.
			var fromColor = from.color;
			var toColor = to.color;
			fromColor.a = 1;
			toColor.a = 0;
			from.color = fromColor;
			to.color = toColor;

			from.gameObject.SetActive(true);
			to.gameObject.SetActive(true);

			for (var i = 1; i <= 10; i++)
			{
				var alpha = i * alphaStep;
				fromColor.a = 1 - alpha;
				toColor.a = alpha;
				from.color = fromColor;
				to.color = toColor;
				yield return new WaitForSeconds(stepDuration);
			}

			// Exact end values remove float drift from the loop, and the old image is hidden so it
			// can serve as the next target.
			fromColor.a = 0;
			toColor.a = 1;
			from.color = fromColor;
			to.color = toColor;
			from.gameObject.SetActive(false);
		}

		private IEnumerator FadeInSteps(CanvasGroup canvasGroup, int steps)
		{
			// There are steps + 1 waits, one before the first increment and one after each, and
			// together they add up to fadeInDuration.
			var stepDuration = fadeInDuration / (steps + 1);
			var alphaStep = 1f / steps;

			canvasGroup.alpha = 0;
			yield return new WaitForSeconds(stepDuration);

			for (var i = 1; i <= steps; i++)
			{
				canvasGroup.alpha = i * alphaStep;
				yield return new WaitForSeconds(stepDuration);
			}

			canvasGroup.alpha = 1;
		}

		private bool IsPasswordProtected(DEUser user)
		{
			// Only Maximus and Admin can be protected: Maximus until the recovery index reaches 3,
			// Admin until the tower flag is set. Enum values not listed throw.
			return user switch
			{
				DEUser.Halibut => false,
				DEUser.Maximus => !securityQuestionsHandler.HasAnsweredAllMaxQuestions(),
				DEUser.Admin => !TowerPersistenceRepository.Instance.GetHasUnlockedAdminsProfilePassword(),
				DEUser.Guppy => false,
				DEUser.NotSet or DEUser.ShowcaseDemoUser or DEUser.PromoUser => false,
				_ => throw new ArgumentOutOfRangeException(nameof(user), user, null)
			};
		}

		private void OnLogInClicked()
		{
			// The typed text is not compared with anything. A protected user always gets the
			// incorrect-password feedback, and access depends only on progress flags.
			if (IsPasswordProtected(currentSelectedUser))
			{
				incorrectPasswordText.gameObject.SetActive(true);
				AudioController.PlayOneShot(FMODEvents.Instance.wrongPasswordSubmitted, 0.1f);
				DesktopExplorerUtils.UISelection.DelayedChangeUISelectedObject(passwordInputField.gameObject, this);
				return;
			}

			Login(currentSelectedUser);
		}

		private void Login(DEUser user)
		{
			// With the Guppy chapter enabled, the three base users map to their G variants; Guppy
			// and any other value pass through unchanged.
			if (GuppyPersistenceRepository.Instance.GetGuppyChapterEnabled())
			{
				user = user switch
				{
					DEUser.Halibut => DEUser.GHalibut,
					DEUser.Maximus => DEUser.GMaximus,
					DEUser.Admin => DEUser.GAdmin,
					_ => user
				};
			}

			// Permission and current user are stored before the scene load is queued.
			SaveDataManager.Instance.SetPermissionLevel(DesktopExplorerUtils.GetPermissionForUser(user));
			SaveDataManager.Instance.SetCurrentUser(user);
			AudioController.PlayOneShot(FMODEvents.Instance.loginBloop, 0.1f);

			StartCoroutine(LoadSceneAfterDelay(user));
		}

		private IEnumerator LoadSceneAfterDelay(DEUser user)
		{
			// Waits one frame before switching scenes. Loading Max's or Admin's desktop also marks
			// the matching journal unlocked. NotSet only logs a warning and stays on this screen,
			// and any value not listed throws.
			yield return null;
			switch (user)
			{
				case DEUser.Halibut or DEUser.GHalibut:
					DESceneUtils.LoadScene(DEScene.HalibutDesktop);
					break;
				case DEUser.Maximus or DEUser.GMaximus:
					NextRoomsPersistenceRepository.Instance.SetHasUnlockedMaxsJournal(true);
					DESceneUtils.LoadScene(DEScene.MaxDesktop);
					break;
				case DEUser.Admin or DEUser.GAdmin:
					TowerPersistenceRepository.Instance.SetHasUnlockedAdminsJournal(true);
					DESceneUtils.LoadScene(DEScene.AdminDesktop);
					break;
				case DEUser.Guppy:
					DESceneUtils.LoadScene(DEScene.GuppyDesktop);
					break;
				case DEUser.NotSet:
					Debug.LogWarning("LoginController - Attempting to load desktop for a NotSet user");
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(user), user, null);
			}
		}

		public void ReceiveMessage(DEThemeEvent deEvent)
		{
			ApplyTheme(deEvent.DETheme);
		}

		public void ApplyTheme(DETheme deTheme)
		{
			loginContainerBackgroundImage.color = deTheme.DefaultBg;
			loginContainerHandleImage.color = deTheme.PrimaryActive;
		}
	}
}
