/*
 * Tracks focusable screen objects (windows, the taskbar and blocking screens) in one list whose
 * order is the stacking order: later entries draw above earlier ones, and the last window in the
 * list counts as focused. Adding or removing an object re-sorts the list by a category rank,
 * rewrites every canvas's order in layer from a base value, and tells windows that they gained or
 * lost focus. Lookup methods search this list first and then the taskbar controller, which can
 * hold windows that are not in the list. The taskbar reference is fetched on initialization and
 * again whenever a desktop scene loads, and a single static instance is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cutscene;
using OS;
using Program;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Windows
{
	public class DEWindowManager : SceneBootstrappable
	{
		private TaskbarController taskbarController;
		private readonly List<DEScreenObject> deScreenObjects = new List<DEScreenObject>();
		/// <summary>
		/// The first list entry gets this canvas order and each later entry one more.
		/// </summary>
		private int baseOrderInFocus = 2;
		
		private static DEWindowManager instance;
		
		public override DESceneType[] GetTargetScenes()
		{
			return new[] { DESceneType.LanguagePicker, DESceneType.Login, DESceneType.Desktop };
		}

		public override Cysharp.Threading.Tasks.UniTask Initialize()
		{
			var taskbarObject = GameObject.Find("Taskbar");
			if (taskbarObject)
			{
				taskbarController = taskbarObject.GetComponent<TaskbarController>();
			}

			return Cysharp.Threading.Tasks.UniTask.CompletedTask;
		}

		public static DEWindowManager Instance
		{
			get
			{
				// Falls back to a scene search when accessed before any Awake has run, so the
				// result can still be null if no manager exists.
				if (instance) return instance;
				
				instance = FindObjectOfType<DEWindowManager>();
				return instance;
			}
		}

		private void Awake()
		{
			if (!instance)
			{
				instance = this;
			}
			else if (instance != this)
			{
				// Keeps only the first registered manager; later copies destroy their whole game
				// object.
				Destroy(gameObject);
			}
		}

		private void OnEnable()
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoad;
		}
		
		private void OnDisable()
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoad;
		}
		
		private void OnSceneLoad(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode sceneMode)
		{
			if (DesktopExplorerUtils.IsDesktopScene(scene))
			{
				// A newly loaded desktop scene has its own taskbar object, so the cached reference
				// is refreshed here.
				taskbarController = GameObject.Find("Taskbar").GetComponent<TaskbarController>();
			}
		}

		public void AddFocusable(DEScreenObject obj)
		{
			// Captured before the list changes so the window that loses focus can be notified
			// afterwards.
			var previousFocusedWindow = GetCurrentFocusedWindow();
			
			// Removing and re-adding moves an existing entry to the end, raising it to the top of
			// its rank without creating a duplicate entry.
			if (deScreenObjects.Contains(obj))
			{
				deScreenObjects.Remove(obj);
			}

			deScreenObjects.Add(obj);

			SortFocusOrderAndRecalculate(previousFocusedWindow);
		}

		public void RemoveFocusable(DEScreenObject obj)
		{
			var previousFocusedWindow = GetCurrentFocusedWindow();
			
			deScreenObjects.Remove(obj);
			
			// If the removed object is a blocking window, also remove the blocking screen object.
			if (obj is WindowController win)
			{
				if (win.IsBlockingWindow)
				{
					// Only the first blocking screen found is removed.
					var blockingScreenObj = deScreenObjects.FirstOrDefault(o => o.FocusableType == FocusableType.BlockingScreen);
					
					if (blockingScreenObj)
					{
						// Destroy takes effect later in the frame, so the entry is also removed
						// from the list right away to keep the sort below accurate.
						Destroy(blockingScreenObj.gameObject);
						deScreenObjects.Remove(blockingScreenObj);
					}
				}
			}
			// Reset cutscene controller and blocking screen
			else if (obj is BlockingScreenController { IsCutsceneBlockingScreen: true })
			{
				// Restore windows set to WindowMode.Cutscene
				foreach (var remainingObj in deScreenObjects)
				{
					if (remainingObj is WindowController remainingWin && remainingWin.windowMode == WindowMode.Cutscene)
					{
						remainingWin.SetWindowMode(WindowMode.Normal);
					}
				}
				
				// Clears the shared reference so the cutscene code no longer points at the
				// destroyed screen.
				CutsceneController.CutsceneBlockingScreen = null;
				Destroy(obj.gameObject);
			}
			
			SortFocusOrderAndRecalculate(previousFocusedWindow);
		}

		private void SortFocusOrderAndRecalculate(WindowController previousFocusedWindow = null)
		{
			// Ranks from GetSortOrder decide the layering, so a regular window can never be placed
			// above the taskbar or a blocking screen.
			deScreenObjects.Sort((a, b) => GetSortOrder(a).CompareTo(GetSortOrder(b)));

			for (int i = 0; i < deScreenObjects.Count; i++)
			{
				// With three entries the canvas orders become 2, 3 and 4.
				deScreenObjects[i].SetCanvasOrderInLayer(baseOrderInFocus + i);
			}
			
			// Update window handle colors and focus states
			var currentFocusedWindow = GetCurrentFocusedWindow();
			
			foreach (var obj in deScreenObjects)
			{
				if (obj is WindowController window)
				{
					bool isFocused = window == currentFocusedWindow;
					window.SetHandleColor(isFocused);
					
					if (isFocused)
					{
						// Called on every recalculation for the top window, even when focus did
						// not change.
						window.DidSetWindowInFocus();
					}
					else if (window == previousFocusedWindow)
					{
						// Only the window that was focused before the change is told it lost
						// focus, and only if it is no longer on top.
						window.DidRemoveWindowFromFocus();
					}
				}
			}
		}

		/// <summary>
		/// Ranks: normal windows 0, taskbar 1, blocking screen 2, blocking or cutscene windows 3,
		/// anything else 999. So a blocking window sorts above the blocking screen behind it, which
		/// sorts above the taskbar.
		/// </summary>
		private int GetSortOrder(DEScreenObject obj)
		{
			return obj.FocusableType switch
			{
				FocusableType.Window => ((WindowController)obj).windowMode == WindowMode.Blocking
					? 3
					: ((WindowController)obj).windowMode == WindowMode.Cutscene
						? 3
						: 0,
				FocusableType.Taskbar => 1,
				FocusableType.BlockingScreen => 2,
				_ => 999
			};
		}
		
		public WindowController GetCurrentFocusedWindow()
		{
			// Scanning from the end finds the topmost window, skipping the taskbar and blocking
			// screens; returns null when no window is in the list.
			for (int i = deScreenObjects.Count - 1; i >= 0; i--)
			{
				if (deScreenObjects[i] is WindowController windowController)
				{
					return windowController;
				}
			}
			return null;
		}
		
		public int GetCurrentWindowFocusIndex(WindowController windowController)
		{
			// Returns the list index, not the canvas order; -1 means the window is not in the
			// list.
			for (int i = deScreenObjects.Count - 1; i >= 0; i--)
			{
				if (deScreenObjects[i] is WindowController controller && controller == windowController)
				{
					return i;
				}
			}
			return -1;
		}
		
		public WindowController GetWindow(string filepath)
		{
			var result = deScreenObjects
				.OfType<WindowController>()
				.FirstOrDefault(win => win.Filepath == filepath);

			// The taskbar is only consulted when no window in the list matches.
			if (!result && taskbarController)
			{
				return taskbarController.GetWindowFromTab(filepath);
			}
			
			return result;
		}

		public WindowController GetWindow(DESoftwareType softwareType)
		{
			var result = deScreenObjects
				.OfType<WindowController>()
				.FirstOrDefault(win => win.softwareType == softwareType);

			if (!result && taskbarController)
			{
				return taskbarController.GetWindowFromTab(softwareType);
			}
			
			return result;
		}

		public List<WindowController> GetAllWindows()
		{
			return deScreenObjects.OfType<WindowController>().ToList();
		}
		
		public List<WindowController> GetAllWindowsOfSoftware(DESoftwareType softwareType)
		{
			var stackedWindows = deScreenObjects
				.OfType<WindowController>()
				.Where(win => win.softwareType == softwareType);
			
			if (taskbarController)
			{
				var taskbarWindows = taskbarController
					.GetAllOpenWindows()
					.Where(win => win.softwareType == softwareType);
			
				// Union drops duplicates, so a window known to both sources is listed once.
				return stackedWindows.Union(taskbarWindows).ToList();
			}

			return stackedWindows.ToList();
		}
		
		public DESoftwareType IsCurrentWindowDependant(WindowController windowController)
		{
			var result = deScreenObjects
				.OfType<WindowController>()
				.FirstOrDefault(win => win.GetDependantWindows().Contains(windowController));

			if (!result && taskbarController)
			{
				result = taskbarController.GetAllOpenWindows()
					.FirstOrDefault(win => win.GetDependantWindows().Contains(windowController));
			}

			// Unknown means no open window lists this one as dependant.
			return result == null ? DESoftwareType.Unknown :  result.softwareType;
		}

		public List<WindowController> GetAllDependantWindows(WindowController windowController)
		{
			var stackedWindows = deScreenObjects
				.OfType<WindowController>()
				.Where(win => win.GetDependantWindows().Contains(windowController));
			
			if (taskbarController)
			{
				var taskbarWindows = taskbarController.GetAllOpenWindows()
					.Where(win => win.GetDependantWindows().Contains(windowController));
				
				return stackedWindows.Union(taskbarWindows).ToList();
			}

			return stackedWindows.ToList();
		}
		
		public bool IsWindowOpen(DESoftwareType softwareType)
		{
			var existsInStack = deScreenObjects.OfType<WindowController>().Any(win => win.softwareType == softwareType);
			var existsInTaskbar = taskbarController && taskbarController.IsWindowOpen(softwareType);
			return existsInStack || existsInTaskbar;
		}

		public List<WindowController> GetAllWindowInstancesForFilepath(string filepath)
		{
			var stackWindows = deScreenObjects
				.OfType<WindowController>()
				.Where(win => win && win.Filepath == filepath);
			
			var taskbarWindows = taskbarController 
				? taskbarController.GetAllOpenWindowsForFilepath(filepath) 
				: new List<WindowController>();
			
			var allWindows = stackWindows.Union(taskbarWindows)
				.Where(win => win && win.localWindowCanvas)
				.ToList();

			// Descending canvas order, so the topmost window comes first.
			allWindows.Sort((a, b) => 
				b.localWindowCanvas.sortingOrder.CompareTo(a.localWindowCanvas.sortingOrder));

			return allWindows;
		}

		public WindowController GetUniqueInstanceWindow(DESoftwareType softwareType, string filepath)
		{
			var result = deScreenObjects
				.OfType<WindowController>()
				.FirstOrDefault(win => win.softwareType == softwareType && win.IsUniqueInstance && win.Filepath == filepath);

			if (!result && taskbarController)
			{
				result = taskbarController.GetUniqueInstanceWindowFromTaskbar(softwareType, filepath);
			}

			// For Storyteller, a taskbar window of that type is returned in place of any earlier
			// result, regardless of filepath, and its dependant windows are cleared as a side
			// effect.
			if (softwareType == DESoftwareType.Storyteller && taskbarController)
			{
				var taskbarStorytellerWindow = taskbarController.GetAllUniqueInstanceWindowsWithTypeFromTaskbar(DESoftwareType.Storyteller).FirstOrDefault();
				if (taskbarStorytellerWindow)
				{
					taskbarStorytellerWindow.ClearDependantWindows();
					return taskbarStorytellerWindow;
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Returns the highest sorting order among all stacked windows.
		/// </summary>
		public int GetStayOnTopWindowCount()
		{
			var sortingOrders = GetAllWindows().Select(x => x.localWindowCanvas.sortingOrder).ToArray();
			// With stacked windows at orders 2, 3 and 5 this returns 5; with none it returns 0.
			return sortingOrders.Length <= 0 ? 0 : sortingOrders.Max();
		}

		public void CloseAllBlockingAndStayOnTopWindows()
		{
			// Copying to a list first keeps the enumeration independent of any list changes made
			// while closing; only windows in the stack are closed, not taskbar-held ones.
			var blockingWindows = deScreenObjects
				.OfType<WindowController>()
				.Where(x => x.IsBlockingWindow || x.isStayOnTopWindow)
				.ToList();
			
			foreach (var window in blockingWindows)
			{
				window.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
			}
		}
	}
}
