/*
 * Builds and shows the desktop context menu. ShowContextMenu activates this component's own
 * GameObject, fills it with actions that suit the current file selection, and places it at the
 * given position. Entries come from the serialized submenu list: each string ID is parsed into a
 * SubmenuActionType, and the action is then kept, disabled or dropped based on the selection's
 * container type and contents. Click handlers pass straight to DesktopExplorerUtils, which works
 * on the selection. Theme events only store the theme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SODefinitions.Themes;
using UnityEngine;
using Utils;
using Event;

using FileExplorer = Program.FileExplorer;


namespace OS {
	/// <summary>
	/// Controller for the Desktop Explorer's context menu.
	/// </summary>
	public class ContextMenuController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent> {
		[SerializeField] List<Windows.SubmenuAction> submenu;

		private DETheme currentTheme;
		private GameObject listMenuGameObject;

		private ThemeHandler themeHandler;

		/// <summary>
		/// Caches the menu's own GameObject, which ShowContextMenu and HideFileContextMenu use, so
		/// Awake must run before either of them is called.
		/// </summary>
		public void Awake() {
			this.listMenuGameObject = gameObject;
		}

		public void ApplyTheme(DETheme deTheme) {
			currentTheme = deTheme;
		}
		public void ReceiveMessage(DEThemeEvent deEvent) {
			this.ApplyTheme(deEvent.DETheme);
		}

		public GameObject ShowContextMenu(Vector2 mousePosition) {
			this.listMenuGameObject.SetActive(true);

			// setting is the anchored position because this will only be on the desktop for now, this should be changed if used elsewhere
			this.AddSubmenuActions();
			// AddSubmenuActions is async void and runs synchronously up to its first await. The
			// items are therefore replaced before the menu is positioned, but SetupListMenuItems
			// may still finish after this method returns.
			this.listMenuGameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(mousePosition.x, mousePosition.y);

			return this.listMenuGameObject;
		}

		public void DidClickOnDuplicate() {
			DesktopExplorerUtils.DuplicateSelectedFile();
		}

		public void DidClickOnRename() {
			DesktopExplorerUtils.RenameSelectedFile();
		}

		public async void DidClickOnDelete() {
			await DesktopExplorerUtils.DeleteSelectedFiles();
		}

		public void DidClickOnProperties() {
			DesktopExplorerUtils.OpenPropertiesForSelectedFile();
		}

		public async void DidClickOnRestore() {
			// Restore failures are logged here and do not escape the async void handler.
			try {
				await DesktopExplorerUtils.RestoreSelectedFile();
			} catch (Exception e) {
				Debug.LogError($"ContextMenuController - Error restoring file: {e}");
			}
		}

		public async void DidClickOnRestoreOriginal() {
			await DesktopExplorerUtils.RestoreOriginalVersionOfSelectedFile();
		}

		public void DidClickOnExtract() {
			DesktopExplorerUtils.ExtractSelectedFileFlattener();
		}

		public void DidClickOnCompress() {
			DesktopExplorerUtils.CompressSelectedFiles();
		}


		public void HideFileContextMenu() {
			// Unity's bool conversion is also false for a destroyed object, so hiding after
			// teardown does nothing.
			if (this.listMenuGameObject)
				this.listMenuGameObject.SetActive(false);
		}

		private async void AddSubmenuActions() {
			List<Files.SelectableFile> selectedFiles = DesktopExplorerUtils.GetCurrentlySelectedFiles();
			// With an empty selection, the method returns before touching the list menu, so the
			// menu keeps its previous items.
			if (selectedFiles.Count == 0)
				return;

			// The container type is taken from the first selected file only, and the whole
			// selection is judged by it.
			FileExplorer.DEFileContainerType fileContainerType = selectedFiles.First().GetFileContainerType();

			// Evaluate which actions to avilable given the selected files
			List<Windows.SubmenuAction> submenuActionsAvailable = new List<Windows.SubmenuAction>();
			foreach (var action in submenu) {
				// Parsing ignores case. IDs that match no enum name are logged in the else branch
				// and left out of the menu.
				if (Enum.TryParse(action.submenuActionID, true, out SubmenuActionType submenuActionType)) {
					switch (submenuActionType) {
						case SubmenuActionType.Rename:
						case SubmenuActionType.Duplicate:
							if (fileContainerType != FileExplorer.DEFileContainerType.Explorer && fileContainerType != FileExplorer.DEFileContainerType.Desktop)
								continue;

							Windows.SubmenuAction renameDuplicateAction = action;
							// Selecting two files on the desktop shows Rename and Duplicate
							// disabled rather than hidden. A system software file among
							// GetSelectedFiles also disables them.
							if (selectedFiles.Count > 1 || DesktopExplorerUtils.GetSelectedFiles().Any(file => file.IsSystemSoftware()))
								renameDuplicateAction.isDisabled = true;

							submenuActionsAvailable.Add(renameDuplicateAction);
							continue;
						case SubmenuActionType.Delete:
							if (fileContainerType != FileExplorer.DEFileContainerType.Explorer && fileContainerType != FileExplorer.DEFileContainerType.Desktop)
								continue;

							Windows.SubmenuAction deleteAction = action;
							if (DesktopExplorerUtils.GetSelectedFiles().Any(file => file.IsSystemSoftware()))
								deleteAction.isDisabled = true;

							submenuActionsAvailable.Add(deleteAction);
							continue;
						case SubmenuActionType.Restore:
							// Restore is offered only for files in the waste bin.
							if (fileContainerType != FileExplorer.DEFileContainerType.WasteBin)
								continue;

							submenuActionsAvailable.Add(action);
							continue;
						case SubmenuActionType.Properties:
							Windows.SubmenuAction propertiesAction = action;
							// Properties is always listed, but it is enabled only when exactly one
							// file is selected.
							if (selectedFiles.Count != 1)
								propertiesAction.isDisabled = true;

							submenuActionsAvailable.Add(propertiesAction);
							continue;
						case SubmenuActionType.Separator:
							// The separator is kept when the selection is flattener-compatible, is
							// a single flattened file, or is restorable. These are the checks that
							// gate the Extract, Compress and RestoreOriginal entries.
							if (!DesktopExplorerUtils.SelectionIsFlattenerCompatible(fileContainerType) && !DesktopExplorerUtils.SelectionIsSingleFlattenedFile() && !DesktopExplorerUtils.SelectionIsRestorable())
								continue;

							submenuActionsAvailable.Add(action);
							continue;
						case SubmenuActionType.Extract:
						case SubmenuActionType.DEPRECATED_AboutFF:
							if (!DesktopExplorerUtils.SelectionIsSingleFlattenedFile())
								continue;

							submenuActionsAvailable.Add(action);
							continue;
						case SubmenuActionType.Compress:
							// For one flattened file on the desktop, Extract is kept and Compress
							// is dropped, because compressing needs a selection that is not a
							// single flattened file.
							if (!DesktopExplorerUtils.SelectionIsFlattenerCompatible(fileContainerType) || DesktopExplorerUtils.SelectionIsSingleFlattenedFile())
								continue;

							submenuActionsAvailable.Add(action);
							continue;
						case SubmenuActionType.RestoreOriginal:
							if (selectedFiles.Count != 1 || !DesktopExplorerUtils.SelectionIsRestorable())
								continue;

							submenuActionsAvailable.Add(action);
							continue;
						default:
							Debug.Log($"ContextMenuController - found unhandled submenu action type {action.submenuActionID}");
							continue;
					}

				} else {
					Debug.Log($"ContextMenuController - Found non-existing submenu action type {action.submenuActionID}");
				}
			}

			// Apply the available actions as context menu items
			List<Windows.ListMenuItem> items = submenuActionsAvailable
				.Select(action => new Windows.ListMenuItem(action.title, action.locKey, action.action, action.isDisabled, action.submenuActionID))
				.ToList();

			// Create the context menu items
			Windows.ListMenuController listMenuController = this.listMenuGameObject.GetComponent<Windows.ListMenuController>();
			// Items are replaced first and then set up, so the setup step works on the new list.
			listMenuController.UpdateListMenuItems(items);
			await listMenuController.SetupListMenuItems();
		}
	}
}
