/*
 * Shows or hides the fountain top by switching its renderer and its water object together in each
 * call; it keeps no other state.
 */
using UnityEngine;


namespace Program.NextRooms.InteractableObjects
{
    public class FountainTopController : MonoBehaviour
    {
        [SerializeField] private Renderer fountainTopRenderer;
        [SerializeField] private GameObject fountainWater;

        public void ShowFountainTop()
        {
            fountainTopRenderer.enabled = true;
            fountainWater.SetActive(true);
        }

        public void HideFountainTop()
        {
            fountainTopRenderer.enabled = false;
            fountainWater.SetActive(false);
        }
    }
}
