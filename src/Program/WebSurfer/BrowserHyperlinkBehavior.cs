/*
 * Turns a UI element into a clickable link inside the simulated desktop. Hovering swaps the
 * virtual cursor to the selection image, and a click, when enabled, sends the stored address to
 * the browser. Navigation reuses a browser window that the window manager already has, or else
 * spawns, titles and focuses a new one before navigating. Pointer exit, click and disabling each
 * put the cursor back to the default image.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Program.WebSurfer
{
    public class BrowserHyperlinkBehavior : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private string url;
        [SerializeField] private bool useUrl = false;
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Only the topmost element under the pointer changes the cursor, so a link covered by
            // another window keeps the current cursor.
            if (!Utils.DesktopExplorerUtils.IsTopmostUIElement(eventData, gameObject))
                return;
            
            DEInput.InputController.Instance.SetVirtualCursorImage(Desktop.DECursor.Selection);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            DEInput.InputController.Instance.SetVirtualCursorImage(Desktop.DECursor.Default);
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            if (useUrl)
            {
                // The navigation is not awaited, so the cursor reset below runs at once rather
                // than after the page loads.
                DidClickOnHyperlink(url).Forget();
            }
            DEInput.InputController.Instance.SetVirtualCursorImage(Desktop.DECursor.Default);
        }

        private void OnDisable()
        {
            // Puts the cursor back if the link is hidden while the pointer is still over it, so
            // the selection image is not left showing.
            DEInput.InputController.Instance.SetVirtualCursorImage(Desktop.DECursor.Default);
        }

        private async UniTask DidClickOnHyperlink(string link)
        {
            var windowController = Windows.DEWindowManager.Instance.GetWindow(DESoftwareType.Browser);
            if (windowController)
            {
                await windowController.GetComponent<WebSurferController>().DidNavigate(link);
                windowController.FocusWindow();
            }
            else
            {
                // With no browser open, a window is spawned and set up with the same software id,
                // and navigation waits until that window has its localized title and focus.
                var browserWindowController = await Windows.WindowSpawnerController.SpawnWindow(
                    new Windows.WindowRecipe(DESoftwareType.Browser, "soft_WebSurfer",
                        Windows.WindowSpawningType.OSDriven));
                var browserController = browserWindowController.GetComponent<WebSurferController>();
                var browserTitle = await Utils.LocalizationUtils.GetLocalizedFileNamesString(
                    "filename_core_webSurfer");
                browserWindowController.SetupAndFocusWindow(browserTitle, DESoftwareType.Browser, "soft_WebSurfer");
                await browserController.DidNavigate(link);
            }
        }
    }
}
