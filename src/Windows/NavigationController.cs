/*
 * Keeps back and forward location histories for a navigation window and mirrors their state onto
 * toolbar buttons and the window's navigation menu. InitializeNavigation picks the buttons, either
 * the serialized custom ones or those found among the WindowController's toolbar actions, and
 * disables them. Button presses only peek the target location and hand it to the window. The
 * Perform methods move the current location onto the opposite stack and pop the target.
 * DidNavigateFrom records a visit on the back stack and clears the forward history.
 */
using System.Collections.Generic;
using System.Linq;
using Event;
using UnityEngine;
using UnityEngine.UI;

namespace Windows
{
    public class NavigationController : MonoBehaviour
    {
        /// <summary>
        /// The top of each stack is the next location in that direction. Clearing replaces the
        /// stacks instead of emptying them, so tuples taken earlier from GetNavStack keep the old
        /// instances.
        /// </summary>
        private Stack<string> backNavigationStack = new Stack<string>();
        private Stack<string> forwardNavigationStack = new Stack<string>();

        [SerializeField]
        private bool isCustomToolbar;

        [SerializeField]
        private Button customBackButton;
        
        [SerializeField]
        private Button customForwardButton;

        private Button backButton;
        private INavigationWindow navigationWindow;
        private Button forwardButton;
        private Button upButton;
        private WindowController windowController;
        
        /// <summary>
        /// Returns the live stacks, not copies; changing them does not update the button states.
        /// </summary>
        public (Stack<string> backNavStack, Stack<string> forwardNavStack) GetNavStack()
        {
            return (backNavigationStack, forwardNavigationStack);
        }

        public void InitializeNavigation(INavigationWindow window)
        {
            navigationWindow = window;
            windowController = GetComponent<WindowController>();

            // With a custom toolbar no up button is assigned, so SetUpButtonState does nothing.
            if (isCustomToolbar)
            {
                backButton = customBackButton;
                forwardButton = customForwardButton;
                
                SetButtonControllerInteractable(backButton, false, NavigationType.Back);
                SetButtonControllerInteractable(forwardButton, false, NavigationType.Forward);
                
                return;
            }

            // Toolbar actions without a ToolbarButtonController map to null and are skipped below.
            var toolbarActions = windowController.toolbarActions.Select(toolbarAction => toolbarAction.GetComponent<ToolbarButtonController>());
            
            foreach (var toolbarButtonController in toolbarActions)
            {
                if(!toolbarButtonController)
                {
                    continue;
                }

                // A type not listed in the switch is disabled with NavigationType.Up but is not
                // stored in any button field.
                var navigationType = NavigationType.Up;
                
                switch (toolbarButtonController.type)
                {
                    case ToolbarActionType.Refresh:
                        // continue inside the switch moves on to the next toolbar action, so
                        // refresh buttons keep their state.
                        continue;
                    case ToolbarActionType.Back:
                        backButton = toolbarButtonController.button;
                        navigationType = NavigationType.Back;
                        break;
                    case ToolbarActionType.Forward:
                        forwardButton = toolbarButtonController.button;
                        navigationType = NavigationType.Forward;
                        break;
                    case ToolbarActionType.Up:
                        upButton = toolbarButtonController.button;
                        navigationType = NavigationType.Up;
                        break;
                }
                SetButtonControllerInteractable(toolbarButtonController.button, false, navigationType);
            }
        }
        
        public void SetUpButtonState(bool isInteractable)
        {
            if (upButton)
            {
                SetButtonControllerInteractable(upButton, isInteractable, NavigationType.Up);
            }
        }
        
        /// <summary>
        /// Sets the interactable state of all navigation buttons, including those not related to navigation history.
        /// </summary>
        /// <param name="isInteractable">If the buttons should be interactable or not.</param>
        public void OverrideNavigationButtonState(bool isInteractable)
        {
            SetUpButtonState(isInteractable);
            
            if (backButton)
            {
                SetButtonControllerInteractable(backButton, isInteractable, NavigationType.Back);
            }

            if (forwardButton)
            {
                SetButtonControllerInteractable(forwardButton, isInteractable, NavigationType.Forward);
            }
        }

        public void DidNavigateFrom(string previousLocation)
        {
            // Navigating to the location the window already shows leaves both stacks and buttons
            // unchanged.
            if (navigationWindow.GetCurrentLocation() == previousLocation)
            {
                return;
            }
            
            AddToNavigation(NavigationType.Back, previousLocation);
            
            // A new visit invalidates forward history; forwardButton must have been assigned or
            // the disable call throws.
            forwardNavigationStack = new Stack<string>();
            SetButtonControllerInteractable(forwardButton, false, NavigationType.Forward);
        }

        public void AddToHistory(string previousLocation)
        {
            // The history repository depends on the scene's user; an unknown user only logs an
            // error, and the visited event is still sent.
            var currentUser = Utils.DesktopExplorerUtils.GetCurrentUserForActiveScene();

            switch (currentUser)
            {
                case Progress.DEUser.Halibut:
                    Progress.SaveData.CavePersistenceRepository.Instance.AddWebsiteToHistory(previousLocation, true);
                    break;
                case Progress.DEUser.Maximus:
                    Progress.SaveData.NextRoomsPersistenceRepository.Instance.AddWebsiteToHistory(previousLocation, true);
                    break;
                case Progress.DEUser.Admin:
                    Progress.SaveData.Tower.TowerPersistenceRepository.Instance.AddWebsiteToHistory(previousLocation, true);
                    break;
                case Progress.DEUser.Guppy:
                    Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.AddWebsiteToHistory(previousLocation, true);
                    break;
                default:
                    Debug.LogError($"Attempting to add website to history of user: {currentUser}");
                    break;
            }

            DEOSEvent.Sender.SendVisitedWebsiteEvent();
        }

        public void DidPressUpNavigationButton()
        {
            navigationWindow.UpButtonClick();
        }

        public void DidPressBackNavigationButton()
        {
            // Guards the empty case: the button is disabled whenever the stack is emptied, and
            // Peek on an empty stack would throw.
            if (!backButton.interactable)
            {
                return;
            }
            
            // Peek, not Pop: the stacks change only when PerformBackNavigation runs.
            var newLocation = PeekFromNavigation(NavigationType.Back);
            navigationWindow.BackButtonClick(newLocation);
        }
        
        public void DidPressForwardNavigationButton()
        {
            if (!forwardButton.interactable)
            {
                return;
            }
            
            var newLocation = PeekFromNavigation(NavigationType.Forward);
            navigationWindow.ForwardButtonClick(newLocation);
        }
        
        public void PerformUpNavigation(string navigationSource)
        {
            // Up navigation records the source as a back entry and clears the forward history,
            // like any new visit.
            DidNavigateFrom(navigationSource);
            DENavigationObserver.Instance.SendMessage(new DENavigationEvent(DENavigationEventType.Up, navigationWindow));
        }

        public void PerformBackNavigation()
        {
            // Example: back holds A,B with B on top and the window shows C; afterwards forward
            // holds C, back holds A, and the window goes to B.
            AddToNavigation(NavigationType.Forward, navigationWindow.GetCurrentLocation());
            
            var location = PopFromNavigation(NavigationType.Back);
            navigationWindow.DidNavigate(location);
            DENavigationObserver.Instance.SendMessage(new DENavigationEvent(DENavigationEventType.Back, navigationWindow));
        }

        public void PerformForwardNavigation()
        {
            // The target is popped before the current location is pushed onto back. Example:
            // forward holds D and the window shows B, so back gains B and the window goes to D.
            var location = PopFromNavigation(NavigationType.Forward);
            
            AddToNavigation(NavigationType.Back, navigationWindow.GetCurrentLocation());
            
            navigationWindow.DidNavigate(location);
            DENavigationObserver.Instance.SendMessage(new DENavigationEvent(DENavigationEventType.Forward, navigationWindow));
        }
        
        public void ClearNavigationStack()
        {
            // Unlike SetButtonControllerInteractable, this does not call ToggleNavigationMenuState
            // on the window.
            forwardNavigationStack = new Stack<string>();
            forwardButton.interactable = false;
            forwardButton.gameObject.GetComponent<ToolbarButtonController>().OnButtonInteractable(false);

            backNavigationStack = new Stack<string>();
            backButton.interactable = false;
            backButton.gameObject.GetComponent<ToolbarButtonController>().OnButtonInteractable(false);
        }

        public void ModifyNavigationStacks(string directoryToUpdate, string replacementDirectory)
        {
            ReplaceInStack(backNavigationStack, directoryToUpdate, replacementDirectory);
            ReplaceInStack(forwardNavigationStack, directoryToUpdate, replacementDirectory);
        }

        /// <summary>
        /// Popping everything into tempStack reverses the order, and pushing back reverses it
        /// again, so the order is kept. Every matching entry is replaced; for example A,X,B with X
        /// replaced by Y becomes A,Y,B.
        /// </summary>
        private static void ReplaceInStack(Stack<string> stack, string oldValue, string newValue)
        {
            var tempStack = new Stack<string>();

            while(stack.Count > 0)
            {
                var element = stack.Pop();
                if(element == oldValue)
                {
                    tempStack.Push(newValue);
                    continue;
                }

                tempStack.Push(element);
            }

            while(tempStack.Count > 0)
            {
                stack.Push(tempStack.Pop());
            }
        }

        private void AddToNavigation(NavigationType navType, string location)
        {
            var (stack, button) = GetNavTupleForType(navType);
            stack.Push(location);
            
            // Make navigation button selectable
            SetButtonControllerInteractable(button, true, navType);

            button.gameObject.GetComponent<ToolbarButtonController>().OnButtonInteractable(true);
        }

        private string PopFromNavigation(NavigationType navType)
        {
            var (stack, button) = GetNavTupleForType(navType);
            var location = stack.Pop();
            
            // The button is disabled once its stack is empty, which keeps the Peek in the press
            // handlers from running on an empty stack.
            if (stack.Count == 0)
            {
                SetButtonControllerInteractable(button, false, navType);
            }

            return location;
        }
        
        private string PeekFromNavigation(NavigationType navType)
        {
            var (stack, _) = GetNavTupleForType(navType);
            return stack.Peek();
        }
       
        /// <summary>
        /// Types other than Back and Forward return (null, null), so only those two may be passed
        /// by AddToNavigation and PopFromNavigation.
        /// </summary>
        private (Stack<string> navigationStack, Button button) GetNavTupleForType(NavigationType type)
        {
            var (stack, button) = ((Stack<string>) null, (Button) null);
            
            switch (type)
            {
                case NavigationType.Back:
                    stack = backNavigationStack;
                    button = backButton;
                    break;
                case NavigationType.Forward:
                    stack = forwardNavigationStack;
                    button = forwardButton;
                    break;
            }

            return (stack, button);
        }

        private void SetButtonControllerInteractable(Button button, bool interactable, NavigationType navType)
        {
            button.interactable = interactable;
            button.gameObject.GetComponent<ToolbarButtonController>().OnButtonInteractable(interactable);
            
            // Also tells the window, so its navigation menu entry matches the button.
            navigationWindow.ToggleNavigationMenuState(navType, interactable);
        }
    }
}
