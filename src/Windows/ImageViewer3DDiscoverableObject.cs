/*
 * Holds a serialized id that the image viewer raycasters send with their collision events.
 */
using Program;
using UnityEngine;

namespace Windows
{
    public class ImageViewer3DDiscoverableObject : MonoBehaviour
    {
        [SerializeField]
        private string imageViewerCollisionId;


        public string GetImageViewerCollisionId()
        {
            return imageViewerCollisionId;
        }
    }
}
