/*
 * Holds a reference to the scene transition UI object and offers a public method that deactivates
 * it.
 */
using Audio;
using UnityEngine;
using UnityEngine.UI;

namespace Program.Mall.UI
{
    public class NextRoomsUITransitionAnimatorController : MonoBehaviour
    {
        [SerializeField]
        private GameObject sceneTransitionUI;

        public void DisableSceneTransitionUIAfterAnimation()
        {
            sceneTransitionUI.SetActive(false);
        }
    }
}
