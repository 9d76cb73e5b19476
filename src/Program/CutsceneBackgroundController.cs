/*
 * A full-screen blocking window shown behind cutscenes: on Start it registers itself with
 * CutsceneController and finishes its spawn. HighlightAsset reparents an object onto it, centers
 * it if asked and tints its Image. The last highlight can be deleted, and the background can
 * destroy itself.
 */
using Cutscene;
using Event;
using UnityEngine;
using Windows;

namespace Program
{
    public class CutsceneBackgroundController : DEScreenObject
    {
        [SerializeField] private Canvas localCanvas;

        private GameObject highlightGameObject;
        private WindowController windowController;
        
        private void Awake()
        {
            TryGetComponent(out windowController);
        }
        
        /// <summary>
        /// The sort order goes to this object's own canvas.
        /// </summary>
        public override void SetCanvasOrderInLayer(int sortOrder)
        {
            localCanvas.sortingOrder = sortOrder;
        }

        public override FocusableType FocusableType => FocusableType.BlockingScreen;
        
        private void Start()
        {
            CutsceneController.Instance.SetBackgroundControllerInstance(this);
            windowController.FinalizeFirstTimeSpawning();
        }

        public void HighlightAsset(GameObject highlightGO, bool isCentered)
        {
            // Save the instance in case it needs to be removed before the clearing method is called
            highlightGameObject = highlightGO; 

            RectTransform rectTransform = highlightGO.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                // Passing false keeps the object's local values, so it lays out relative to this
                // background rather than keeping its world position.
                rectTransform.SetParent(gameObject.transform, false);
                
                // Center the highlightGO if required
                if (isCentered)
                {
                    // Anchors and pivot at the middle, then local position zero, puts the object's
                    // center on the background's center.
                    rectTransform.anchorMin = new Vector2(0.5f, 0.5f); 
                    rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                    rectTransform.pivot = new Vector2(0.5f, 0.5f);
                    rectTransform.localPosition = Vector3.zero; 
                }
            }

            Color newColor;
            // The tint needs an Image component on the highlighted object; a failed parse only
            // logs, leaving its color unchanged.
            if (ColorUtility.TryParseHtmlString("#B9BFFB", out newColor))
            {
                var highlightImage = highlightGO.GetComponent<UnityEngine.UI.Image>();
                highlightImage.color = newColor;
            }
            else
            {
                Debug.LogError("Failed to parse color from HEX string.");
            }
        }
        
        public void DeleteHighlightAsset()
        {
            if (highlightGameObject) Destroy(highlightGameObject);
        }
        
        public void DestroyCutsceneBackground()
        {
            Destroy(gameObject);
        }
    }
}
