/*
 * Opens OS windows from a WindowRecipe. Unless the recipe ignores existing instances, it focuses a
 * matching unique-instance window that is not closing. Otherwise it instantiates the prefab mapped
 * to the software type under the WindowCanvas object, adds a tab only when a Taskbar object
 * exists, attaches a blocking screen if asked, and links the window to an open window of the
 * software it depends on. It then focuses the window and sends the spawned event. The static
 * instance is set by the first Awake or found lazily, and SpawnWindow goes through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using OS;
using Program;
using Sirenix.Serialization;
using UnityEngine;

namespace Windows
{
	/// <summary>
	/// Spawns the windows of the OS from their recipe: the software's window prefab under the WindowCanvas, its taskbar tab,
	/// its blocking screen, its dependency on another window, and its place on screen.
	/// An open unique-instance window for the same software and file is focused instead, unless the recipe ignores existing instances.
	/// </summary>
	public class WindowSpawnerController : SceneBootstrappable
	{
		/// <summary>
		/// Cascade placement for the default spawning type: each other open window moves the next
		/// one 30 units right and down, wrapping after 8. For example, 10 other windows give 30 *
		/// (10 % 8) = 60, so the position is (120, -120) plus the offset.
		/// </summary>
		private const float CascadeStep = 30f;
		private const int CascadeLength = 8;
		private static readonly Vector2 CascadeOrigin = new Vector2(60f, 60f);

		/// <summary>
		/// Maps each software type to its window prefab. A missing key or a destroyed prefab makes
		/// Spawn log an error and return null.
		/// </summary>
		[SerializeField, OdinSerialize] private Dictionary<DESoftwareType, GameObject> windowPrefabs = new Dictionary<DESoftwareType, GameObject>();

		/// <summary>
		/// Needs a WindowController on its root, because CreateBlockingWindow reads it from there.
		/// </summary>
		[SerializeField] private GameObject blockingScreenPrefab;

		private static WindowSpawnerController instance;

		public static WindowSpawnerController Instance
		{
			get
			{
				// A destroyed spawner tests false here, so the scene is searched again. The result
				// is null when no spawner exists.
				if (instance) return instance;

				instance = FindObjectOfType<WindowSpawnerController>();
				return instance;
			}
		}

		public override DESceneType[] GetTargetScenes()
		{
			return new[] { DESceneType.LanguagePicker, DESceneType.Login, DESceneType.Desktop };
		}

		/// <summary>
		/// Completes at once; the spawner has no setup beyond its serialized fields.
		/// </summary>
		public override UniTask Initialize()
		{
			return UniTask.CompletedTask;
		}

		private void Awake()
		{
			// The first spawner to wake claims the instance. A later one destroys its whole
			// GameObject. One already cached by the getter stays.
			if (!instance)
			{
				instance = this;
			}
			else if (instance != this)
			{
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// Spawns synchronously and wraps the result in a completed task. With no spawner it logs
		/// and yields null, so callers must handle null.
		/// </summary>
		public static UniTask<WindowController> SpawnWindow(WindowRecipe recipe)
		{
			if (Instance) return UniTask.FromResult(Instance.Spawn(recipe));

			Debug.LogError($"WindowSpawnerController - no spawner in the scene to open {recipe.SoftwareType}");
			return UniTask.FromResult<WindowController>(null);
		}

		public static async UniTask<WindowController> SpawnWindow(WindowRecipe recipe, Action<WindowController> onSpawned)
		{
			// The callback runs even when the spawn yields null, and it receives that null.
			var window = await SpawnWindow(recipe);
			onSpawned?.Invoke(window);
			return window;
		}

		private WindowController Spawn(WindowRecipe recipe)
		{
			if (!recipe.IgnoreExistingInstances)
			{
				var existingWindow = DEWindowManager.Instance.GetUniqueInstanceWindow(recipe.SoftwareType, recipe.Filepath);
				// A window that is closing does not count, so a fresh one is made beside it.
				if (existingWindow && !existingWindow.isClosing)
				{
					existingWindow.FocusWindow();
					return existingWindow;
				}
			}

			if (!windowPrefabs.TryGetValue(recipe.SoftwareType, out var prefab) || !prefab)
			{
				Debug.LogError($"WindowSpawnerController - no window prefab for {recipe.SoftwareType}");
				return null;
			}

			// With no WindowCanvas object, the parent is null and the window lands at the scene
			// root. Instantiate has already run the copy's Awake before the recipe is set.
			var window = Instantiate(prefab, GetWindowCanvas()).GetComponent<WindowController>();
			window.SetWindowRecipe(recipe);

			// Without a Taskbar object, the tab flag is forced off, so no tab is created.
			if (!GameObject.Find("Taskbar")) window.hasTaskbarTab = false;
			if (window.hasTaskbarTab) window.CreateTab(recipe.TaskbarTabType);

			if (recipe.IsBlocking)
			{
				window.SetUpBlockingScreenWindow(CreateBlockingWindow().gameObject);
			}

			// The dependency is recorded even when no parent window is found. The search skips the
			// new window itself.
			if (recipe.DependantSoftware != DESoftwareType.Unknown)
			{
				window.SetIsDependingOn(recipe.DependantSoftware);
				var parentWindow = FindOtherWindow(recipe.DependantSoftware, window.transform);
				if (parentWindow) parentWindow.AddDependantWindow(window);
			}

			// Focus comes before the spawned event, so listeners see the new window focused.
			window.FocusWindow();
			DEOSEvent.Sender.SendWindowSpawnedEvent(window, recipe.SoftwareType);
			return window;
		}

		/// <summary>
		/// Spawns a screen-wide blocking screen (a window with a BlockingScreenController) that is not yet in the focus order.
		/// </summary>
		public UniTask<WindowController> SpawnBlockingWindow()
		{
			return UniTask.FromResult(CreateBlockingWindow());
		}

		private WindowController CreateBlockingWindow()
		{
			var blockingWindow = Instantiate(blockingScreenPrefab, GetWindowCanvas()).GetComponent<WindowController>();
			blockingWindow.hasTaskbarTab = false;
			// Gets a fixed maximized recipe, and no tab. Unlike Spawn, it is not focused here.
			blockingWindow.SetWindowRecipe(new WindowRecipe(DESoftwareType.Unknown, "", WindowSpawningType.Maximized));
			blockingWindow.FinalizeFirstTimeSpawning();
			return blockingWindow;
		}

		public void CloseAllTabs()
		{
			var taskbarObject = GameObject.Find("Taskbar");
			// Does nothing when the scene has no Taskbar object.
			if (taskbarObject) taskbarObject.GetComponent<TaskbarController>().CloseAllTabs();
		}

		/// <summary>
		/// Applies the recipe's custom size, then places the window: corner and centre types measure the offset from that point
		/// of the window canvas (x to the right, y downwards), so a saved session position comes back to the same place.
		/// </summary>
		public void SetWindowPosition(RectTransform windowTransform, WindowRecipe recipe)
		{
			// A zero custom size keeps the prefab's size.
			if (recipe.CustomSize != Vector2.zero) windowTransform.sizeDelta = recipe.CustomSize;
			// The y value is negated because anchoredPosition grows upward. For example, TopLeft
			// with offset (20, 40) gives (20, -40): 20 right and 40 down from the corner.
			var offset = new Vector2(recipe.Offset.x, -recipe.Offset.y);

			switch (recipe.SpawningType)
			{
				case WindowSpawningType.Centered:
					PlaceAt(windowTransform, new Vector2(0.5f, 0.5f), offset);
					break;
				case WindowSpawningType.TopLeft:
					PlaceAt(windowTransform, new Vector2(0f, 1f), offset);
					break;
				case WindowSpawningType.TopRight:
					PlaceAt(windowTransform, new Vector2(1f, 1f), offset);
					break;
				case WindowSpawningType.BottomLeft:
				// Placed like BottomLeft.
				case WindowSpawningType.StartMenuOrigin:
					PlaceAt(windowTransform, new Vector2(0f, 0f), offset);
					break;
				case WindowSpawningType.BottomRight:
					PlaceAt(windowTransform, new Vector2(1f, 0f), offset);
					break;
				case WindowSpawningType.Maximized:
					// Stretches the window over the whole canvas. The zero size here overrides any
					// custom size, and the offset is ignored.
					windowTransform.anchorMin = Vector2.zero;
					windowTransform.anchorMax = Vector2.one;
					windowTransform.pivot = new Vector2(0.5f, 0.5f);
					windowTransform.sizeDelta = Vector2.zero;
					windowTransform.anchoredPosition = Vector2.zero;
					break;
				// Copies the origin window's anchors and pivot and adds the offset. When no origin
				// window is found, the when clause fails and the window cascades as in default.
				case WindowSpawningType.HasOriginWindow when FindOtherWindow(recipe.DependantSoftware, windowTransform) is var originWindow && originWindow:
					var originTransform = originWindow.GetComponent<RectTransform>();
					windowTransform.anchorMin = originTransform.anchorMin;
					windowTransform.anchorMax = originTransform.anchorMax;
					windowTransform.pivot = originTransform.pivot;
					windowTransform.anchoredPosition = originTransform.anchoredPosition + offset;
					break;
				default:
					// OS driven: cascade from the top left corner, one step for each window already open.
					var openWindows = DEWindowManager.Instance.GetAllWindows().Count(window => window.transform != windowTransform);
					var step = CascadeStep * (openWindows % CascadeLength);
					PlaceAt(windowTransform, new Vector2(0f, 1f), new Vector2(CascadeOrigin.x + step, -(CascadeOrigin.y + step)) + offset);
					break;
			}
		}

		private static void PlaceAt(RectTransform windowTransform, Vector2 point, Vector2 anchoredPosition)
		{
			// Anchors and pivot share one point, so the anchored position measures from that point
			// of the canvas to the same point of the window.
			windowTransform.anchorMin = point;
			windowTransform.anchorMax = point;
			windowTransform.pivot = point;
			windowTransform.anchoredPosition = anchoredPosition;
		}

		private static WindowController FindOtherWindow(DESoftwareType softwareType, Transform self)
		{
			// Prefers the focused window when it matches and is neither this window nor closing.
			// Otherwise it takes the first match in the manager's order, or null.
			var focusedWindow = DEWindowManager.Instance.GetCurrentFocusedWindow();
			if (focusedWindow && focusedWindow.transform != self && focusedWindow.softwareType == softwareType && !focusedWindow.isClosing)
			{
				return focusedWindow;
			}

			return DEWindowManager.Instance.GetAllWindowsOfSoftware(softwareType)
				.FirstOrDefault(window => window && window.transform != self && !window.isClosing);
		}

		private static Transform GetWindowCanvas()
		{
			var windowCanvas = GameObject.Find("WindowCanvas");
			return windowCanvas ? windowCanvas.transform : null;
		}
	}
}
