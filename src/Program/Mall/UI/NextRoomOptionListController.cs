/*
 * Keeps a list of menu options, shows or hides the menu's GameObject, and reports whether the
 * virtual pointer is over any option. Hiding resets each option's sub-options and highlight before
 * deactivating the list.
 */
using System.Collections.Generic;
using System.Linq;
using DEInput;
using UnityEngine.EventSystems;

namespace Program.Mall.UI
{
    public class NextRoomOptionListController : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Raycasts all UI under the virtual pointer, so an option beneath another element still
        /// counts. Returns true if any hit object carries a NextRoomOptionController.
        /// </summary>
        public bool IsOptionBeingHovered()
        {
            var inputController = InputController.Instance;
            var pointerData = inputController.GetCurrentVirtualPointerData();
            var raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, raycastResults);
            return raycastResults.Any(raycastResult =>
                raycastResult.gameObject.TryGetComponent<NextRoomOptionController>(out var _));
        }

        /// <summary>
        /// withCallback chooses OnPointerExit, which fires exit callbacks and hides GO labels,
        /// instead of the purely visual reset.
        /// </summary>
        public void HideOptions(bool withCallback = true)
        {
            foreach (var option in options)
            {
                option.DisableSubOptions();
                if (withCallback)
                {
                    option.OnPointerExit();
                }
                else
                {
                    option.OnPointerExitVisual();
                }
            }

            gameObject.SetActive(false);
        }

        public void ShowOptions()
        {
            gameObject.SetActive(true);
        }

        public List<NextRoomOptionController> GetOptions()
        {
            return options;
        }

        public void AddOption(NextRoomOptionController optionController)
        {
            options.Add(optionController);
        }

        public void FlushOptions()
        {
            options.Clear();
        }

        /// <summary>
        /// Filled only by AddOption and emptied by FlushOptions, which clears the list without
        /// touching the option objects.
        /// </summary>
        private readonly List<NextRoomOptionController> options = new();
    }
}
