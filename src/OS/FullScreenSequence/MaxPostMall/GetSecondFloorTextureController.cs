/*
 * Loads a user's saved sketch image from disk and applies it as a texture on a renderer's
 * material. The PNG path is built from a sketch data file and the current user, then reused on
 * later calls unless a rebuild is requested. Each call rereads the image into one reused texture,
 * and OnEnable must run first to supply the material.
 */
using System.IO;

using Cysharp.Threading.Tasks;

using Models;
using Sirenix.Utilities;

using UnityEngine;

using Files;
using Progress;

namespace OS.FullScreenSequence.MaxPostMall
{
    public class GetSecondFloorTextureController : MonoBehaviour
    {
        [SerializeField] private Renderer muralRenderer;

        [SerializeField]
        private string sketchyFilePath = "mallSecondFloor/mural.skt";
        [SerializeField] private string dirtyFishTankMaterialTextureName;

        private Material muralMaterialInstance;
        private Texture2D cachedMuralTexture;

        private string sketchyPath;
	
        private void OnEnable()
        {
            // Reading Renderer.material gives this renderer its own material copy, so the texture
            // change does not reach other objects sharing the material.
            muralMaterialInstance = muralRenderer.material;
        }

        public async UniTask SyncInteractableImage(bool isDirtyWindowSetupComplete = false)
        {
            // Passing true rereads the sketch data file and rebuilds the path even when one is
            // already cached.
            if (sketchyPath.IsNullOrWhitespace() || isDirtyWindowSetupComplete)
            {
                DESketchy muralSketchy = (DESketchy)(await FileIO.ReadFileFromFilePath(sketchyFilePath, DEUser.NotSet)).data;

                DEUser currentUser = SaveDataManager.Instance.GetCurrentUser();

                sketchyPath = Path.Combine(
                    Application.persistentDataPath, StringConstants.FileSysConstants.GameDataFileSysPath,
                    currentUser.ToString(), StringConstants.FileSysConstants.SketchyDataPath,
                    muralSketchy.texturePath + ".png");
            }

            // A missing image leaves the current texture in place and logs nothing.
            if (File.Exists(sketchyPath))
            {
                byte[] bytes = File.ReadAllBytes(sketchyPath);
                Vector2 textureSize = new Vector2(516f, 516f);

                if (!cachedMuralTexture)
                {
                    // LoadImage resizes the texture to the image's own dimensions, so 516 x 516 is
                    // only the starting size.
                    cachedMuralTexture = new Texture2D((int)textureSize.x, (int)textureSize.y);
                    cachedMuralTexture.filterMode = FilterMode.Point;
                }

                if (!cachedMuralTexture.LoadImage(bytes))
                {
                    Debug.LogError("Failed to load image data into texture.");
                    return;
                }

                muralMaterialInstance.SetTexture(dirtyFishTankMaterialTextureName, cachedMuralTexture);
            }
        }

    }
}
