/*
 * Turns clicks on TextMeshPro link tags into actions, and changes the virtual cursor while a link
 * is hovered. A click finds the link under the pointer through the WindowCanvas camera. A link ID
 * of the form "type:value" is split by TryParsePrefix, and an "img" type opens the value as a
 * file. A link ID without that form has its visible text opened in a new browser window. The move
 * and exit handlers share the hover flag, so the cursor is set only when the hover state flips.
 */
using DEInput;
using Program.WebSurfer;
using Utils;
using Windows;
using Cysharp.Threading.Tasks;
using Progress;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using Desktop;

namespace Program {
	public class GeneralTextInteractionHandler : MonoBehaviour, IPointerClickHandler, IPointerMoveHandler, IPointerExitHandler {
		[SerializeField] private TMP_Text textField;
		private Canvas windowCanvas;
		private bool isHoveringLink = false;
		
		private void Start() {
			// The canvas is found by name, and the pointer handlers use its camera, so it must
			// exist before the first pointer event.
			windowCanvas = GameObject.Find("WindowCanvas").GetComponent<Canvas>();
		}
		
		public void OnPointerClick(PointerEventData eventData) {
			Vector3 cursorPos = new Vector3(eventData.position.x, eventData.position.y, 0);
			int linkId = TMP_TextUtilities.FindIntersectingLink(textField, cursorPos, windowCanvas.worldCamera);
			if (linkId == -1) return;
			
			if (TryParsePrefix(textField.textInfo.linkInfo[linkId].GetLinkID(), out string linkType, out string linkValue)) {
				if (linkType == "img") {
					DEOpenFileAction openFileEvent = new DEOpenFileAction {
						filepathToOpen = linkValue,
						checkForDuplicate = true,
						dependantSoftware = DESoftwareType.Storyteller
					};
					DECoroutineRunner.Run(openFileEvent.Execute());
				}
			} else {
				string url = textField.textInfo.linkInfo[linkId].GetLinkText();
				SpawnBrowserOnURLClick(url);
			}
			// This runs for every link found, with or without a prefix, so the cursor goes back to
			// default after the click.
			InputController.Instance.SetVirtualCursorImage(DECursor.Default);
		}

		private async void SpawnBrowserOnURLClick(string url) {
			Vector2 browserWindowSize = Vector2.zero;
			WindowSpawningType windowSpawningType = WindowSpawningType.OSDriven;
		
			// This matches when the clicked text is part of the fixed address, which gives a fixed
			// size and centered placement; otherwise the size stays zero and the OS places the
			// window.
			if ("http://nextsocial.com/chats/id/m4xl0v3l4c3".Contains(url)) {
				browserWindowSize = new Vector2(842, 893);
				windowSpawningType = WindowSpawningType.Centered;
			}
			WindowController browserWindowController =
				await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.Browser, "soft_WebSurfer", windowSpawningType,
					default, browserWindowSize));
			WebSurferController controller = browserWindowController.GetComponent<WebSurferController>();
			string browserName = await Utils.LocalizationUtils.GetLocalizedFileNamesString("filename_core_webSurfer");
			browserWindowController.SetupAndFocusWindow(browserName, DESoftwareType.Browser, "soft_WebSurfer");
			await controller.DidNavigate(url);
		}
		
		public void OnPointerMove(PointerEventData eventData) {
			Vector3 cursorPos = new Vector3(eventData.position.x, eventData.position.y, 0);
			int linkId = TMP_TextUtilities.FindIntersectingLink(textField, cursorPos, windowCanvas.worldCamera);
			if (linkId != -1) {
				if (!isHoveringLink) {
					isHoveringLink = true;
					InputController.Instance.SetVirtualCursorImage(DECursor.Selection);
				}
			} else if (isHoveringLink) {
				isHoveringLink = false;
				InputController.Instance.SetVirtualCursorImage(DECursor.Default);
			}
		}

		public void OnPointerExit(PointerEventData eventData) {
			if (isHoveringLink) {
				isHoveringLink = false;
				InputController.Instance.SetVirtualCursorImage(DECursor.Default);
			}
		}
		
		/// <summary>
		/// For "img:a.png" the colon is at 3, so the prefix is "img" and the remainder is "a.png".
		/// No colon, or a colon at index 0, returns false.
		/// </summary>
		public static bool TryParsePrefix(string input, out string prefix, out string remainder) {
			prefix = null;
			remainder = null;

			if (string.IsNullOrEmpty(input)) return false;
			int index = input.IndexOf(':');
			if (index <= 0) return false;

			prefix = input.Substring(0, index);
			remainder = input.Substring(index + 1, input.Length - (index + 1));
			return true;
		}
	}
}
