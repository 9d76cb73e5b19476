/*
 * Runs two endless DOTween animations, both started once in Start: a colour cycle through seven
 * hues on the renderer's material, and a constant spin of the transform.
 */
using DG.Tweening;
using UnityEngine;

namespace OS.ScreenSaver.Maze.Interactables
{
    public class DodecaedroController : MonoBehaviour
    {
        [Header("General References")]
        [SerializeField] Renderer targetRenderer;
        [Header("Dotween References ")]
        [SerializeField] Vector3 rotationAngles = new Vector3(360, 360, 360);
        [SerializeField] float duration = 5f;
        [SerializeField] float colorChangeDuration = 0.5f;
        
        private void Start()
        {
            // Reading .material gives this renderer its own material instance, so the colour tween
            // changes only this object.
            Material material = targetRenderer.material;
            
            Color[] colors = new Color[] { Color.red, new Color(1, 0.5f, 0), Color.yellow, Color.green, Color.cyan, Color.blue, new Color(0.5f, 0, 1) };

            Sequence sequence = DOTween.Sequence();

            foreach (var color in colors)
            {
                // Appended tweens play one after another, so a full cycle lasts seven times
                // colorChangeDuration, e.g. 3.5 seconds with the default 0.5.
                sequence.Append(material.DOColor(color, "_Color", colorChangeDuration));
            }

            // A loop count of -1 repeats the colour cycle forever.
            sequence.SetLoops(-1);
            
            // FastBeyond360 makes the 360-degree targets count as full turns instead of no
            // rotation, and Linear ease with Restart loops keeps the spin speed constant.
            transform.DORotate(rotationAngles, duration, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
        }
    }
}
