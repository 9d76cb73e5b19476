/*
 * Hides a fake wall until the color lens with the blue filter detects it, and then opens the exit
 * volume behind it. Awake sets the colliders and the exit volume from the persisted flag.
 * Registration with the lens detector happens on enable and again whenever a ColorLens window
 * opens, because the detector instance may not exist yet. The first discovery disables the
 * colliders, saves the flag, activates the exit volume and plays a success sound.
 */
using UnityEngine;
using Event;
using Program.Colorlens;
using Audio;

namespace Program.NextRooms.InteractableObjects.SecondFloor.UnderConstruction {

    public class FakeWallController : MonoBehaviour, IColorLensDiscoverable, IDESubscriber<DEWindowEvent> {

        #region SERIALIZED FIELDS

        [SerializeField] private System.Collections.Generic.List<Collider> fakeWallColliders;
        [SerializeField] private GameObject underConstructionExitVolume;

        #endregion SERIALIZED FIELDS

        #region PRIVATE FIELDS

        /// <summary>
        /// Guards OnDiscoveredByLens so the discovery effects run at most once per instance.
        /// </summary>
        private bool hasBeenDiscovered = false;
        private ColorLensOverlapDetector detector;

        #endregion PRIVATE FIELDS

        #region INITIALIZE

        private void Awake() {
            // The two branches are exact opposites: either the wall colliders are off and the exit
            // is active, or the reverse.
            if (Progress.SaveData.NextRoomsPersistenceRepository.Instance.GetHasSeenUnderConstructionFakeWall()) {
                SetFakeWallCollidersEnabled(false);
                hasBeenDiscovered = true;
                underConstructionExitVolume.SetActive(true);
            } else {
                underConstructionExitVolume.SetActive(false);
                hasBeenDiscovered = false;
                SetFakeWallCollidersEnabled(true);
            }
        }

        private void OnEnable() {
            DEWindowObserver.Instance.AddSubscriber(this, false);
            detector = ColorLensOverlapDetector.Instance;
            // The detector may be missing when the wall is enabled; ReceiveMessage retries
            // registration when a ColorLens window opens.
            if (detector) detector.RegisterDiscoverable(this);
        }

        private void OnDisable() {
            DEWindowObserver.Instance.DeleteSubscriber(this);
            detector = ColorLensOverlapDetector.Instance;
            if (detector) detector.UnregisterDiscoverable(this);
        }

        #endregion INITIALIZE

        #region IColorLensDiscoverable IMPLEMENTATION

        public void OnDiscoveredByLens() {
            // Repeated lens detections after the first return here, so the sound and the save do
            // not repeat.
            if (hasBeenDiscovered) return;

            Debug.Log("[FakeWallController] Fake Wall discovered with ColorLens!");

            hasBeenDiscovered = true;
            SetFakeWallCollidersEnabled(false);

            Progress.SaveData.NextRoomsPersistenceRepository.Instance.SetHasSeenUnderConstructionFakeWall(true);
            underConstructionExitVolume.SetActive(true);

            AudioController.PlayOneShot(FMODEvents.Instance.nr_puzzleSuccess, 0.1f);
        }

        public System.Collections.Generic.List<ColorLensFilter> GetRequiredFilters() {
            // Only the blue filter is listed; a new list is built on each call.
            return new System.Collections.Generic.List<ColorLensFilter> { ColorLensFilter.Blue };
        }

        public GameObject GetGameObject() {
            return gameObject;
        }

        #endregion IColorLensDiscoverable IMPLEMENTATION

        #region IDESubscriber IMPLEMENTATION

        public void ReceiveMessage(DEWindowEvent windowEvent) {
            // Only window-open events for the ColorLens software trigger registration; all other
            // window events are ignored.
            if (windowEvent.WindowEventType == DEWindowEventType.WindowOpen && windowEvent.SoftwareType == DESoftwareType.ColorLens) {
                detector = ColorLensOverlapDetector.Instance;
                if (detector) detector.RegisterDiscoverable(this);
            }
        }

        #endregion IDESubscriber IMPLEMENTATION

        #region SERIALIZED METHODS

        private void SetFakeWallCollidersEnabled(bool isEnabled) {
            // Applies the same enabled value to every collider in the list.
            fakeWallColliders.ForEach(wallCollider => wallCollider.enabled = isEnabled);
        }

        #endregion SERIALIZED METHODS

    }
}
