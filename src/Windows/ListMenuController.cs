/*
 * Builds a vertical popup menu from a list of item descriptions. UpdateListMenuItems only stores
 * the list; SetupListMenuItems must then be called to destroy the old rows, create a separator or
 * button row for each item, and widen every row and the container to match the widest one. Button
 * rows are indexed by their submenu action ID so callers can reach them later. Rows call back when
 * their content changes width, which triggers a full re-measure. The background colour follows the
 * theme through a handler created in Awake and cleaned up in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using OS;
using Sirenix.Utilities;
using SODefinitions.Themes;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Windows
{
	public class ListMenuController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
	{
		[Header("ListMenu Properties")]
		[SerializeField] private float minListMenuWidth;
		[SerializeField] private float listMenuItemsHeight;
		[SerializeField] private Image backgroundImage;
	
		[Header("Game Object References")]
		[SerializeField] private GameObject listMenuButtonGameObject;
		[SerializeField] private GameObject listMenuSeparatorGameObject;
		[SerializeField] private VerticalLayoutGroup layoutGroup;
	
		/// <summary>
		/// Holds only button rows with a non-empty action ID; separators and rows without an ID are
		/// left out.
		/// </summary>
		private readonly Dictionary<string, ListMenuRowController> listMenuButtonControllerDictionary = new();
		private readonly List<GameObject> listMenuItems = new();
		private List<ListMenuItem> items;
		private ListMenuRowController listMenuRowController;
		private RectTransform listMenuRectTransform;
		/// <summary>
		/// Never smaller than minListMenuWidth after a resize.
		/// </summary>
		private float largestMenuItemWidth;
		private DETheme currentDETheme;
		private ThemeHandler themeHandler;

    		private void Awake()
    		{
    			themeHandler = new ThemeHandler(this);
    			themeHandler.Initialize();
    		}
    	
    		private void OnDestroy()
    		{
    			themeHandler.Cleanup();
    		}
    
    		public void UpdateListMenuItems(List<ListMenuItem> listMenuItemsParam)
    		{
    			items = listMenuItemsParam;
    		}
		
		public async UniTask SetupListMenuItems()
		{
			foreach (GameObject obj in listMenuItems)
			{
				Destroy(obj);
			}
			
			// Cleared along with the rows, so rows from an earlier setup cannot be reached
			// afterwards.
			listMenuButtonControllerDictionary.Clear();
			listMenuItems.Clear();
			
			foreach (var item in items)
			{
				// Parsing ignores case; only an ID that parses to Separator makes a separator, and
				// any other or unparseable ID makes a button.
				if (Enum.TryParse<SubmenuActionType>(item.submenuActionID, true, out var submenuActionType) &&
				    submenuActionType == SubmenuActionType.Separator)
				{
					var separatorObj = Instantiate(listMenuSeparatorGameObject, gameObject.transform);
					listMenuItems.Add(separatorObj);
				}
				else
				{
					var newListMenuButton = Instantiate(listMenuButtonGameObject, gameObject.transform);
					listMenuRowController = newListMenuButton.GetComponent<ListMenuRowController>();

					// A localization key takes precedence over the plain title; the await means
					// setup can finish in a later frame.
					var titleText = !item.locKey.IsNullOrWhitespace()
						? await LocalizationUtils.GetLocalizedOSString(item.locKey)
						: item.title;
				
					listMenuRowController.SetupListMenuButton(titleText, item.action, item.isDisabled, onResizeNeeded: OnRowResizeNeeded);
					if (item.submenuActionID != "")
					{
						// Dictionary.Add throws if two items share an action ID.
						listMenuButtonControllerDictionary.Add(item.submenuActionID, listMenuRowController);
					}
					listMenuItems.Add(newListMenuButton);
				}
			}
			
			ResizeToLargestItem();
		}

		// Called when any child row needs the menu to be resized
		private void OnRowResizeNeeded()
		{
			foreach (var item in listMenuItems)
			{
				if (item == null) continue;
				var row = item.GetComponent<ListMenuRowController>();
				if (row != null)
				{
					// Rows recalculate their own width first because the last resize overwrote
					// every preferred width with the maximum; measuring without this would only
					// return the old maximum.
					row.RecalculateWidth();
				}
			}
			
			ResizeToLargestItem();
		}
		
		private void ResizeToLargestItem()
		{
			largestMenuItemWidth = minListMenuWidth;

			// Pass 1: Measure the largest natural (preferred) width
			foreach (var menuItem in listMenuItems)
			{
				var layoutElement = menuItem.GetComponent<LayoutElement>();
				if (layoutElement && layoutElement.preferredWidth > largestMenuItemWidth)
				{
					largestMenuItemWidth = layoutElement.preferredWidth;
				}
			}

			// Pass 2: Update ALL items to match the max width
			foreach (var menuItem in listMenuItems)
			{
				var layoutElement = menuItem.GetComponent<LayoutElement>();
				if (layoutElement)
				{
					// Applies the measured maximum to every row that has a LayoutElement, so all
					// rows end up the same width.
					layoutElement.preferredWidth = largestMenuItemWidth;
				}
			}

			if (!listMenuRectTransform)
			{
				listMenuRectTransform = GetComponent<RectTransform>();
			}

			// Calculate the final container width INCLUDING layout padding
			var horizontalPadding = layoutGroup.padding.left + layoutGroup.padding.right;
			// For example, a widest row of 180 with left and right padding of 8 each gives a
			// container width of 196.
			var finalContainerWidth = largestMenuItemWidth + horizontalPadding;
			listMenuRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, finalContainerWidth);
		}
    
		public Dictionary<string, ListMenuRowController> GetListMenuButtonDictionary()
		{
			// Returns the live dictionary, which is emptied and refilled by each setup call.
			return listMenuButtonControllerDictionary;
		}
		
		#region IThemeable Implementation

		public void ApplyTheme(DETheme deTheme)
		{
			currentDETheme = deTheme;
			backgroundImage.color = currentDETheme.DefaultBg;
		}

		public void ReceiveMessage(DEThemeEvent deEvent)
		{
			ApplyTheme(deEvent.DETheme);
		}

		#endregion
}
}
