/*
 * Holds one RenderTexture at a time, with a 24-bit depth buffer and 8-bit RGBA format. It can
 * optionally route a camera into the texture and show it on a RawImage. Each create call replaces
 * the property, and only ReleaseRenderTexture releases the texture currently held.
 */
using Program.NextRooms.CameraZones;
using UnityEngine;
using UnityEngine.UI;

namespace Program.RenderTextureSoftware
{
    public class RenderTextureBootstrapper
    {
        public RenderTexture RenderTexture { get; private set; }

        public void CreateRenderTexture(int width, int height)
        {
            RenderTexture = new RenderTexture(width, height, 24)
            {
                graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm,
            };
            RenderTexture.Create();
        }

        public void SetupRenderTexture(RawImage rawImage, int width, int height, Camera camera = null)
        {
            // When no camera is passed, the base camera of the CameraZoneManager's Cinemachine
            // brain is used.
            var renderCamera = camera ?? CameraZoneManager.Instance.GetCinemachineBrainBaseCamera();

            RenderTexture = new RenderTexture(width, height, 24)
            {
                graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm,
            };

            RenderTexture.Create();

            // Missing camera or image is tolerated; the texture is still created and kept in the
            // property.
            if (renderCamera)
            {
                renderCamera.targetTexture = RenderTexture;
            }

            if (rawImage)
            {
                rawImage.texture = RenderTexture;
            }
        }

        public void ReleaseRenderTexture()
        {
            if(RenderTexture == null)
            {
                return;
            }

            RenderTexture.Release();
            // Clearing the reference makes a second release call return early.
            RenderTexture = null;
        }
    }
}
