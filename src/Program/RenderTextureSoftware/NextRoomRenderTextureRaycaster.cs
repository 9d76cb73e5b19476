/*
 * Converts a screen point over a RawImage that shows a render texture into a world ray from the
 * camera rendering that texture, for the next-rooms scene. RenderCamera follows the active camera
 * through mall CameraSwitch events. Awake subscribes to the mall observer and the click action,
 * and OnDestroy removes both subscriptions.
 */
using Event;
using Event.NextRooms;
using Program.NextRooms.Player;
using DEInput;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Program.RenderTextureSoftware
{
    public class NextRoomRenderTextureRaycaster : MonoBehaviour, IDESubscriber<DEMallEvent>
    {
        [SerializeField] private RectTransform rawImageRect;
        [SerializeField] private LayerMask clickableLayerMasks;

        private InputController inputController;
        private PlayerControls playerControls;
        private Camera mainCamera;
        public Camera RenderCamera {get;set;}

        private void Awake()
        {
            inputController = InputController.Instance;
            playerControls = inputController.PlayerControls;

            DEMallObserver.Instance.AddSubscriber(this);

            playerControls.Gameplay.Click.performed += ClickStarted;
        }

        private void Start()
        {
            // Camera used for the screen-to-rect conversion of the RawImage, read in Start rather
            // than Awake.
            mainCamera = Camera.main;
        }

        private void OnDestroy()
        {
            DEMallObserver.Instance.DeleteSubscriber(this);
            playerControls.Gameplay.Click.performed -= ClickStarted;
        }

        private void ClickStarted(InputAction.CallbackContext obj)
        {
        }

        /// <summary>
        /// Maps the point into normalized 0..1 coordinates on the image rect. Example: with xMin
        /// -100 and width 200, a local x of 50 gives u = 150 / 200 = 0.75. Points off the image
        /// return false, and RenderCamera must be set before a hit can build a ray.
        /// </summary>
        private bool TryGetRayFromScreenPoint(Vector2 screenPoint, out Ray ray)
        {
            ray = default;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rawImageRect,
                screenPoint,
                mainCamera,   
                out Vector2 localPoint
            );

            Rect rect = rawImageRect.rect;
            
            var u = (localPoint.x - rect.xMin) / rect.width;
            var v = (localPoint.y - rect.yMin) / rect.height;

            var uv = new Vector2(u, v);

            if (uv.x < 0f || uv.x > 1f || uv.y < 0f || uv.y > 1f)
            {
                return false;
            }

            ray = RenderCamera.ViewportPointToRay(uv);
            return true;
        }

        public void ReceiveMessage(DEMallEvent deEvent)
        {
            // Only camera switches matter; all other mall events are ignored.
            if (deEvent.Type != MallEventType.CameraSwitch)
            {
                return;
            }

            // Follows the Cinemachine brain's output camera, so rays come from whichever camera is
            // now rendering.
            RenderCamera = deEvent.CinemachineBrain.OutputCamera;
        }

        public void SetPlayerMovementController(PlayerMovementController playerMovementController,
            PlayerMouseMovementController movementController)
        {
        }
    }
}
