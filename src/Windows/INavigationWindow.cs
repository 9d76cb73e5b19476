/*
 * Contract for windows with back, forward and up navigation: a current-location query, button
 * handlers awaited as UniTasks, a hook called after navigating, and a toggle for each direction's
 * menu.
 */
using Cysharp.Threading.Tasks;

namespace Windows
{
    /// <summary>
    /// Software with back/forward/up navigation, driven by its NavigationController.
    /// </summary>
    public interface INavigationWindow
    {
        public string GetCurrentLocation();
        public UniTask BackButtonClick(string peekDestination);
        public UniTask ForwardButtonClick(string peekDestination);
        public UniTask UpButtonClick();
        public UniTask DidNavigate(string destination);
        public void ToggleNavigationMenuState(NavigationType navType, bool isEnabled);
    }
}
