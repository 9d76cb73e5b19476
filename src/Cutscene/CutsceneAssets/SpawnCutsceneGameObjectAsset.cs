/*
 * Timeline clip that spawns a text or sprite prefab on the main canvas at a pixel offset and
 * registers the clone with the canvas manager under an id. The asset copies its settings,
 * including the prefab references, into the behaviour when the graph is built. On play, the
 * behaviour clones the prefab for the chosen kind, positions it and fills in its content. It then
 * records the clone so a destroy clip can later delete it by the same id.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace Cutscene.CutsceneAssets
{
    public class SpawnCutsceneGameObjectAsset : PlayableAsset
    {
        [SerializeField]
        private DECutsceneAsset cutsceneAsset;
        [SerializeField] private String assetId;
        [SerializeField] private TMP_Text assetText;
        [SerializeField] [Multiline] private string contentText;
        [SerializeField] private SpriteRenderer assetImage;
        [SerializeField] private Sprite contentImage;
        /// <summary>
        /// The ranges limit the inspector sliders to a 1920 by 1080 area; the values become
        /// anchored-position offsets from the prefab's anchor.
        /// </summary>
        [SerializeField] [Range(0f, 1920f)][Header("Pixel offset from left to right")]
        private float OffsetInX;
        [SerializeField] [Range(0f, 1080f)][Header("Pixel offset from top to bottom")] 
        private float OffsetInY;
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) {
            var playable = ScriptPlayable<SpawnCutsceneGameObjectBehavior>.Create(graph);
            var behaviour = playable.GetBehaviour();
            behaviour.CutsceneAsset = cutsceneAsset;
            behaviour.assetId = assetId;
            behaviour.assetText = assetText;
            behaviour.contentText = contentText;
            behaviour.contentImage = contentImage;
            behaviour.assetImage = assetImage;
            behaviour.posX = OffsetInX;
            // UI y grows upward, so the downward offset is negated: an OffsetInY of 200 becomes
            // posY -200, placing the clone 200 units below its anchor.
            behaviour.posY = - OffsetInY;
            return playable;
        }
    }

    public class SpawnCutsceneGameObjectBehavior : PlayableBehaviour
    {
        public string assetId;
        public SpriteRenderer assetImage;
        public DECutsceneAsset CutsceneAsset;
        public TMP_Text assetText;
        public Sprite contentImage;
        public string contentText;
        public float posX;
        public float posY;
        
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            var mainCanvas = CanvasManager.Instance.mainCanvas;
            // Any other asset kind spawns and registers nothing.
            switch (CutsceneAsset)
            {
                case DECutsceneAsset.Text:
                {
                    var item = GameObject.Instantiate(assetText, mainCanvas.transform);
                    // The prefab must carry a RectTransform; without one, this assignment throws
                    // and the clone is never registered.
                    item.GetComponent<RectTransform>().anchoredPosition = new Vector2(posX, posY);
                    item.GetComponent<TMP_Text>().text = contentText;
                    CanvasManager.Instance.AddInstancedAsset(assetId, item.gameObject);
                    break;
                }
                case DECutsceneAsset.Image:
                {
                    var item = GameObject.Instantiate(assetImage, mainCanvas.transform);
                    item.GetComponent<RectTransform>().anchoredPosition = new Vector2(posX, posY);
                    item.GetComponent<SpriteRenderer>().sprite = contentImage;
                    CanvasManager.Instance.AddInstancedAsset(assetId, item.gameObject);
                    break;
                }
            }
        }
    }
}
