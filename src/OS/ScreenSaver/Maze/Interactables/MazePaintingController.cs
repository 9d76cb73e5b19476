/*
 * Switches the painting between two textures on its renderer's material. Callers choose the look
 * with one of the two public methods, and each call replaces the texture directly.
 */
using DG.Tweening;
using UnityEngine;

namespace OS.ScreenSaver.Maze.Interactables
{
    public class MazePaintingController : MonoBehaviour
    {
        [SerializeField] Renderer targetRenderer;
        [SerializeField] Texture defaultTexture;
        [SerializeField] Texture creepyTexture;

        public void MakePaintingCreepy()
        {
            targetRenderer.material.SetTexture("_Color", creepyTexture);
        }

        public void MakePaintingLookNormal()
        {
            targetRenderer.material.SetTexture("_Color", defaultTexture);
        }
    }
}
