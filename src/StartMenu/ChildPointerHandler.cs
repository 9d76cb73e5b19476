using UnityEngine;
using UnityEngine.EventSystems;

namespace StartMenu
{
    /// <summary>
    /// Sits on a row of a start menu drawer and tells the drawer row that opened it when the pointer
    /// enters or leaves, so the drawer stays open while the pointer is over its children.
    /// </summary>
    public class ChildPointerHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// May be left unset. Both handlers then do nothing, because the Unity null check guards
        /// each call.
        /// </summary>
        public StartMenuRowController parentController;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (parentController) parentController.OnChildEnter();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (parentController) parentController.OnChildExit();
        }
    }
}
