/*
 * Logs diagnostics for a lens shader's coordinates. Start logs the platform, resolution and canvas
 * scale, then takes the material of the image viewer's Blue color-lens image. Update can drive
 * _LensCenter and _LensSize with test values and periodically reads them back alongside the lens
 * rect's screen position and size.
 */
using UnityEngine;
using UnityEngine.UI;
using Windows;

public class LensCoordinateDebugger : MonoBehaviour
{
    [SerializeField] private Material lensMaterial;
    [SerializeField] private RectTransform lensRect;
    [SerializeField] private bool forceTestValues;
    
    /// <summary>
    /// The property IDs are resolved once and shared, so the per-frame SetVector and GetVector
    /// calls skip string lookups.
    /// </summary>
    private static readonly int LensCenter = Shader.PropertyToID("_LensCenter");
    private static readonly int LensSize = Shader.PropertyToID("_LensSize");

    private void Start()
    {
        Debug.Log($"[CoordDebug] Build Platform: {Application.platform}");
        Debug.Log($"[CoordDebug] Screen Resolution: {Screen.width}x{Screen.height}");
        Debug.Log($"[CoordDebug] Canvas Scale Factor: {GetComponent<Canvas>()?.scaleFactor}");
        
        var lensImage = DEWindowManager.Instance
            .GetWindow(Program.DESoftwareType.ImageViewer)
            .GetComponent<ImageViewerController>()
            .GetColorLensImage(Program.ColorLensFilter.Blue);
        
        // This replaces whatever material was assigned in the inspector.
        lensMaterial = lensImage.material;
    }

    private void Update()
    {
        // Skips the frame entirely until both references exist.
        if (lensMaterial == null || lensRect == null) return;

        if (forceTestValues)
        {
            // Move test lens in a circle around the center
            var time = Time.time;
            // This traces a circle of radius 0.3 around (0.5, 0.5), one turn every π seconds; at
            // time 0 it gives (0.5, 0.8).
            var x = 0.5f + Mathf.Sin(time * 2) * 0.3f;
            var y = 0.5f + Mathf.Cos(time * 2) * 0.3f;
            lensMaterial.SetVector(LensCenter, new Vector4(x, y, 0, 0));
            lensMaterial.SetVector(LensSize, new Vector4(0.2f, 0.2f, 0, 0));
            Debug.Log($"[CoordDebug] FORCED - Center: ({x:F3}, {y:F3}), Size: (0.2, 0.2)");
        }

        // Readback happens every 30th frame, while the forced-value log above runs every frame.
        if (Time.frameCount % 30 == 0) // Log every 30 frames to avoid spam
        {
            // Read what's actually in the material
            var center = lensMaterial.GetVector(LensCenter);
            var size = lensMaterial.GetVector(LensSize);
            Debug.Log($"[CoordDebug] Material ReadBack - Center: {center}, Size: {size}");
            
            // Check everything
            Debug.Log($"[CoordDebug] Lens Screen Pos: {Camera.main.WorldToScreenPoint(lensRect.position)}");
            Debug.Log($"[CoordDebug] Lens Rect Size: {lensRect.rect.size}");
        }
    }
}
