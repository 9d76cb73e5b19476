/*
 * Fills a pool of text prefab instances when enabled, then runs one of two effects chosen by
 * textRainType. Rain repeatedly takes an object from the pool, drops it from spawnY to fallY with
 * a linear DOTween move, and returns it when the move ends. Stardust takes every pooled object as
 * a star and each frame moves it in depth through a simple perspective projection. Any object with
 * a Modular3DText component gets a random word from words. OnDisable stops the spawning, tweens
 * and coroutine, then destroys both the stars and whatever is left in the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace OS.ScreenSaver.Text {
    public class TextRainSpawner : MonoBehaviour {
        [Header("Pooling")]
        [SerializeField] private GameObject textPrefab;
        [SerializeField] private int poolSize = 100;
        /// <summary>
        /// Holds only inactive objects; falling texts and stars stay outside it until they are
        /// returned or destroyed.
        /// </summary>
        private readonly Queue<GameObject> pool = new();
        
        [Header("Rain Settings")]
        [SerializeField] private Camera screenSaverCamera;
        [SerializeField] private float spawnInterval = 0.1f;
        [SerializeField] private float minFallDuration = 3f;
        [SerializeField] private float maxFallDuration = 6f;
        [SerializeField] private float spawnY = 10f;
        [SerializeField] private float fallY = -10f;
        [SerializeField] private Vector3 textRotation;
        [SerializeField] private TextRainType textRainType;

        [Header("Stardust Settings")]
        [SerializeField] private float spawnRadius = 5f;
        [SerializeField] private float speed = 2f;
        /// <summary>
        /// These are limits in projected units for OutOfBounds; the default gives 960 horizontally
        /// and 540 vertically on each side of zero.
        /// </summary>
        [SerializeField] private Vector2 screenSize = new (1920, 1080);

        [Header("Words")]
        [SerializeField] private string[] words = { "HELLO", "UNITY", "RETRO", "SCREENSAVER", "DOTWEEN", "RAIN", "VIBES" };
        
        private List<Star> activeStars;
        private Coroutine stardustCoroutine;
        
        public void OnEnable()
        {
            // Preload the pool
            for (int i = 0; i < poolSize; i++)
            {
                GameObject textGO = Instantiate(textPrefab);
                textGO.SetActive(false);
                pool.Enqueue(textGO);
            }

            switch (textRainType) {
                case TextRainType.Rain:
                    // Spawning starts at once, then repeats every spawnInterval seconds.
                    InvokeRepeating(nameof(SpawnFallingText), 0f, spawnInterval);
                    break;
                case TextRainType.Stardust: {
                    // The stars must exist before the coroutine starts, since it iterates
                    // activeStars from its first frame.
                    ActivateStars();
                    stardustCoroutine = StartCoroutine(UpdateStars());
                    break;
                }
                default:
                    // Any other enum value throws, after the pool has already been filled.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void OnDisable() {
            CancelInvoke(nameof(SpawnFallingText));
            if (stardustCoroutine != null) {
                StopCoroutine(stardustCoroutine);
                stardustCoroutine = null;
            }
            // Killing with complete set to true runs each falling text's OnComplete, which sends
            // it back to the pool. The kill must therefore come before the pool is drained, so
            // those objects are destroyed along with the rest.
            DOTween.Kill(this, true);
            if (activeStars != null) {
                foreach (Star star in activeStars) {
                    if (star.gameObject != null)
                        Destroy(star.gameObject);
                }
                // Stars were taken out of the pool, so they are destroyed here rather than in the
                // drain loop below.
                activeStars = null;
            }
            while (pool.Count > 0) {
                var obj = pool.Dequeue();
                if (obj != null)
                    Destroy(obj);
            }
        }

        void ActivateStars() {
            activeStars = new List<Star>();
            // Takes exactly poolSize objects, which relies on OnEnable having just filled the pool
            // with that many.
            for (int i = 0; i < poolSize; i++) {
                GameObject starObj = pool.Dequeue();
                var starModular3DText = starObj.GetComponent<TinyGiantStudio.Text.Modular3DText>();

                if (starModular3DText) starModular3DText.UpdateText(words[Random.Range(0, words.Length)]);
                
                starObj.SetActive(true);

                // The initial position is anywhere inside a sphere of radius spawnRadius, so z may
                // start negative.
                Star star = new Star {
                    gameObject = starObj,
                    transform = starObj.transform,
                    position = Random.insideUnitSphere * spawnRadius
                };
                starObj.transform.localPosition = ProjectToScreen(star.position);
                activeStars.Add(star);
            }
        }

        IEnumerator UpdateStars() {
            while (true) {
                foreach (Star star in activeStars) {
                    star.position.z += speed * Time.deltaTime;
                    // A star respawns once its depth passes spawnRadius or it projects off screen.
                    // The new position is inside the unit sphere, flattened to z = 0, which is
                    // near the center and at the smallest scale.
                    if (star.position.z > spawnRadius || OutOfBounds(star.position)) {
                        star.position = Random.insideUnitSphere;
                        star.position.z = 0;
                    }

                    Vector3 screenPos = ProjectToScreen(star.position);
                    star.transform.localPosition = screenPos;

                    // Scale grows with depth from 0.05 at z = 0 to 0.3 at z = spawnRadius, and
                    // Lerp clamps, so negative depths also get 0.05. For example, z = 2.5 with a
                    // radius of 5 gives 0.175.
                    float scale = Mathf.Lerp(0.05f, 0.3f, star.position.z / spawnRadius);
                    star.transform.localScale = new Vector3(scale, scale, 1);
                }
                yield return null;
            }
        }

        static Vector3 ProjectToScreen(Vector3 position) {
            // Dividing by z + 1 pulls larger depths toward the center, and the result is then
            // scaled by 500. For example, (1, 0.5, 1) projects to (250, 125, 0).
            float perspective = position.z + 1f;
            Vector3 projected = new Vector3(position.x / perspective, position.y / perspective, 0);
            return projected * 500f;
        }

        bool OutOfBounds(Vector3 position) {
            Vector3 screenPos = ProjectToScreen(position);
            // Half of screenSize is used because projected coordinates are centered on zero.
            return Mathf.Abs(screenPos.x) > screenSize.x / 2 || Mathf.Abs(screenPos.y) > screenSize.y / 2;
        }

        void SpawnFallingText() {
            var textGO = GetFromPool();
            if (textGO == null)
                return;

            // Calculate world bounds using the camera
            Vector3 topLeft = screenSaverCamera.ViewportToWorldPoint(new Vector3(0, 1, screenSaverCamera.nearClipPlane + 10));
            Vector3 topRight = screenSaverCamera.ViewportToWorldPoint(new Vector3(1, 1, screenSaverCamera.nearClipPlane + 10));

            // The viewport corners (0,1) and (1,1), taken at depth nearClipPlane + 10, give the
            // camera's horizontal span there. Only x is used, because the height comes from
            // spawnY.
            float leftX = topLeft.x;
            float rightX = topRight.x;

            // Set random horizontal spawn position within camera bounds
            Vector3 worldSpawnPos = new Vector3(Random.Range(leftX, rightX), spawnY, 0);
            textGO.transform.position = worldSpawnPos;

            // Set rotation
            textGO.transform.rotation = Quaternion.Euler(textRotation);
            
            // Activate the object
            textGO.SetActive(true);
            
            var textModular3D = textGO.GetComponent<TinyGiantStudio.Text.Modular3DText>();
            // The word is set after activation, and only when the component is present.
            if (textModular3D) textModular3D.UpdateText(words[Random.Range(0, words.Length)]);

            // Random fall duration
            float duration = Random.Range(minFallDuration, maxFallDuration);

            // Animate with DOTween
            textGO.transform.DOMoveY(fallY, duration)
                    .SetEase(Ease.Linear)
                    .SetId(this)
                    .OnComplete(() => ReturnToPool(textGO));
        }

        GameObject GetFromPool()
        {
            // When the pool is empty it grows by one: a new inactive instance is enqueued and
            // immediately dequeued, and it joins the pool for good once its fall ends.
            if (pool.Count > 0)
                return pool.Dequeue();

            GameObject textGO = Instantiate(textPrefab);
            textGO.SetActive(false);
            pool.Enqueue(textGO);
            return pool.Dequeue();
        }

        void ReturnToPool(GameObject obj)
        {
            // Objects are deactivated before being enqueued, so pooled objects stay hidden until
            // SpawnFallingText repositions and activates them again.
            obj.SetActive(false);
            pool.Enqueue(obj);
        }
    }
}
