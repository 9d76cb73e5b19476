/*
 * Swaps the shared virtual cursor image through InputController, between a default cursor and a
 * navigation cursor chosen in the inspector for hover over the tower.
 */
using DEInput;
using Desktop;
using UnityEngine;

namespace Program.Tower
{
    public class TowerCursorController : MonoBehaviour
    {
        [SerializeField] private DECursor defaultCursor = DECursor.Default;
        [SerializeField] private DECursor navigationCursor;

        public void SetDefaultCursor()
        {
            InputController.Instance.SetVirtualCursorImage(defaultCursor);
        }

        public void SetNavigationCursorOnHover()
        {
            InputController.Instance.SetVirtualCursorImage(navigationCursor);
        }

        public void ResetCursorOnHoverStop()
        {
            // Reverts only while the navigation cursor is still showing, so a cursor that
            // something else set during the hover is kept.
            if (InputController.Instance.GetVirtualCursorImage() == navigationCursor)
            {
                SetDefaultCursor();
            }
        }
    }
}
