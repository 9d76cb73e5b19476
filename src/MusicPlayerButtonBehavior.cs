/*
 * Gives a music player UI button a pressed look by swapping its sprite and moving its icon's local
 * Y between 10 and -3. Pointer down always shows the pressed style. Pointer up restores the
 * default style only when the button is not marked active, so SetIsActive lets a button stay
 * pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MusicPlayerButtonBehavior : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Moves buttonIcon & buttonImage to pressed game state location
    /// </summary>
    [SerializeField] public RectTransform buttonIcon;
    [SerializeField] public Image buttonImage;
    [SerializeField] private Sprite defaultButton;
    [SerializeField] private Sprite pressedButton;

    private const float ButtonIconDefaultHeight = 10f;
    private const float ButtonIconPressedHeight = -3f;
    private bool isActive;

    public void OnPointerDown(PointerEventData eventData)
    {
        SetPressedStyle();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // An active button stays pressed after release until SetDefaultStyle is called directly.
        if (!isActive)
        {
            SetDefaultStyle();
        }
    }

    public void SetPressedStyle()
    {
        buttonImage.sprite = pressedButton;
        MoveButtonIcon(ButtonIconPressedHeight);
    }

    public void SetDefaultStyle()
    {
        buttonImage.sprite = defaultButton;
        MoveButtonIcon(ButtonIconDefaultHeight);
    }

    /// <summary>
    /// Only the local Y changes, and X and Z keep their current values.
    /// </summary>
    private void MoveButtonIcon(float yPosition)
    {
        var currentPosition = buttonIcon.localPosition;
        currentPosition.y = yPosition;
        buttonIcon.localPosition = currentPosition;
    }

    public void SetIsActive(bool active)
    {
        isActive = active;
    }
}
