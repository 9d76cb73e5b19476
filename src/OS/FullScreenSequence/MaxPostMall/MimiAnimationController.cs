/*
 * Moves and turns one figure and swaps its child models. Motion runs in coroutine or UniTask
 * loops, and the shader's _Dissolve and _Glitch floats are set through per-renderer property
 * blocks. currentModel is the shared state: UpdateModel and BlendBetweenModels set it, and
 * SetGlitchOnCurrentModel and MoveToLocation read it. The async loops check this every frame and
 * stop once the component is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using UnityEngine;

namespace OS.FullScreenSequence.MaxPostMall {
    /// <summary>
    /// Moves and turns the DE "Mimi" figure of the full-screen sequences, and switches, dissolves and glitches the
    /// character models it can take the shape of.
    /// </summary>
    public class MimiAnimationController : SerializedMonoBehaviour {
        [SerializeField] private Dictionary<MimiModel, GameObject> models = new Dictionary<MimiModel, GameObject>();
        [SerializeField] private MimiModel initialModel = MimiModel.Mimi;
        [SerializeField] private float movementSpeed = 1f;
        [SerializeField] private float rotationSpeed = 10f;

        private static readonly int Dissolve = Shader.PropertyToID("_Dissolve");
        private static readonly int Glitch = Shader.PropertyToID("_Glitch");

        /// <summary>
        /// Only tracks the chosen model. Awake sets it without activating anything, so the scene's
        /// own active states stand until UpdateModel runs.
        /// </summary>
        private MimiModel currentModel;
        private Transform lookAtTarget;
        private bool isLookingAtCharacter;

        private void Awake() {
            currentModel = initialModel;
        }

        private void Update() {
            if (!isLookingAtCharacter || !lookAtTarget) return;

            var direction = lookAtTarget.position - transform.position;
            direction.y = 0f;
            if (direction == Vector3.zero) return;

            // Slerp by rotationSpeed*deltaTime closes a fraction of the gap each frame rather than
            // turning at a fixed speed: at 10 and 60 fps, that is about a sixth of the remaining
            // angle.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), rotationSpeed * Time.deltaTime);
        }

        public void UpdateModel(MimiModel model) {
            currentModel = model;
            foreach (var entry in models) {
                entry.Value.SetActive(entry.Key == model);
            }

            // Resetting _Dissolve to 0 makes the shown model fully visible again, undoing the 1
            // that a finished BlendBetweenModels leaves on its outgoing model.
            SetModelFloat(model, Dissolve, 0f);
        }

        public void ResetModelPositions() {
            foreach (var model in models.Values) {
                model.transform.localPosition = Vector3.zero;
                model.transform.localRotation = Quaternion.identity;
            }
        }

        public void SnapToPose(Vector3 position, Quaternion rotation) {
            transform.position = position;
            transform.rotation = rotation;
        }

        public void SetGlitchOnCurrentModel(bool isGlitching) {
            // Affects only currentModel; during a BlendBetweenModels, that is still the outgoing
            // model.
            SetModelFloat(currentModel, Glitch, isGlitching ? 1f : 0f);
        }

        public void EnableLookingAtCharacter(bool isEnabled, Transform character) {
            isLookingAtCharacter = isEnabled;
            lookAtTarget = character;
        }

        /// <summary>
        /// Moves to the location in the given model's shape at the given speed, optionally turning to face where it goes.
        /// </summary>
        public async UniTask MoveToLocation(Vector3 location, MimiModel model, float speed = 1f, bool faceDestination = false) {
            if (model != currentModel) UpdateModel(model);

            // ToUniTask drives the Move coroutine on UniTask's Update loop instead of
            // StartCoroutine. A faceDestination of false passes 0, which Move treats as no
            // turning. The default speed is 1, not movementSpeed.
            await Move(location, speed, faceDestination ? rotationSpeed : 0f).ToUniTask(PlayerLoopTiming.Update);
        }

        /// <summary>
        /// Walks to the location facing where it goes; the speeds default to the controller's own.
        /// </summary>
        public IEnumerator MoveToLocationWithOptionalSpeeds(Vector3 location, float customMovementSpeed = -1f, float customRotationSpeed = -1f) {
            // Returns the coroutine without running it, so the caller must start it. A value of 0
            // or below, like the default -1, selects the field: (loc, 0, 5) moves at movementSpeed
            // and turns at 5.
            return Move(location,
                customMovementSpeed > 0f ? customMovementSpeed : movementSpeed,
                customRotationSpeed > 0f ? customRotationSpeed : rotationSpeed);
        }

        public async UniTask RotateTowardsQuaternionSmooth(Quaternion targetRotation, float speed, float angleThreshold) {
            while (this && Quaternion.Angle(transform.rotation, targetRotation) > angleThreshold) {
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, speed * Time.deltaTime);
                await UniTask.Yield();
            }

            if (this) transform.rotation = targetRotation;
        }

        /// <summary>
        /// Dissolves the current model out while the target model dissolves in.
        /// </summary>
        public async UniTask BlendBetweenModels(MimiModel targetModel, float duration = 1f) {
            // Blending to the model already shown, or to one missing from the map, does nothing.
            if (targetModel == currentModel || !models.TryGetValue(targetModel, out var target)) return;

            var previousModel = currentModel;
            // Set to fully dissolved before activation so the target does not show at full
            // visibility for a frame; SetModelFloat reaches its renderers even while inactive.
            SetModelFloat(targetModel, Dissolve, 1f);
            target.SetActive(true);

            var elapsed = 0f;
            while (this && elapsed < duration) {
                elapsed += Time.deltaTime;
                // With a duration of 2, at 0.5 s t is 0.25, so the old model is 0.25 dissolved and
                // the new one 0.75. A duration of 0 skips the loop and swaps at once.
                var t = Mathf.Clamp01(elapsed / duration);
                SetModelFloat(previousModel, Dissolve, t);
                SetModelFloat(targetModel, Dissolve, 1f - t);
                await UniTask.Yield();
            }

            // UpdateModel commits the swap: it sets currentModel, deactivates the old model and
            // pins the new one at 0.
            if (this) UpdateModel(targetModel);
        }

        public async UniTask FlipOnYAxis(float duration) {
            var startRotation = transform.rotation;
            var elapsed = 0f;

            while (this && elapsed < duration) {
                elapsed += Time.deltaTime;
                // Multiplying on the right turns about the figure's local Y: with a duration of 1,
                // at 0.5 s the turn is 90 degrees.
                transform.rotation = startRotation * Quaternion.Euler(0f, 180f * Mathf.Clamp01(elapsed / duration), 0f);
                await UniTask.Yield();
            }

            if (this) transform.rotation = startRotation * Quaternion.Euler(0f, 180f, 0f);
        }

        private IEnumerator Move(Vector3 location, float speed, float turnSpeed) {
            while (this && Vector3.Distance(transform.position, location) > 0.01f) {
                var direction = location - transform.position;
                direction.y = 0f;
                if (turnSpeed > 0f && direction != Vector3.zero) {
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), turnSpeed * Time.deltaTime);
                }

                // MoveTowards advances at most speed*deltaTime per frame without overshooting, so
                // speed is in units per second and must be above 0 for the loop to end.
                transform.position = Vector3.MoveTowards(transform.position, location, speed * Time.deltaTime);
                yield return null;
            }

            if (this) transform.position = location;
        }

        private void SetModelFloat(MimiModel model, int property, float value) {
            if (!models.TryGetValue(model, out var modelObject)) return;

            // The true argument includes inactive children, which BlendBetweenModels needs for a
            // model before it is switched on.
            foreach (var modelRenderer in modelObject.GetComponentsInChildren<Renderer>(true)) {
                var propertyBlock = new MaterialPropertyBlock();
                // Reading the existing block first keeps the other properties, so setting
                // _Dissolve does not clear _Glitch, and the reverse.
                modelRenderer.GetPropertyBlock(propertyBlock);
                propertyBlock.SetFloat(property, value);
                modelRenderer.SetPropertyBlock(propertyBlock);
            }
        }
    }
}
