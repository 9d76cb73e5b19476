/*
 * Applies the serialized sprite and tint colour as the background through the
 * ControlPanelController instance, always with the Simple image type, then waits until the end of
 * the frame.
 */
using System.Collections;
using OS;
using Progress.Actions;
using UnityEngine;
using UnityEngine.UI;

namespace Progress
{
    public class DEUpdateBackgroundImage : DEAction
    {
        [SerializeField] private Sprite backgroundSprite;
        [SerializeField] private Color backgroundColor;
        public DEActionId ActionId => Actions.DEActionId.UpdateBackgroundImage;
        public bool IsDebugIgnorable => true;
        public System.Collections.IEnumerator Execute()
        {
            ControlPanelController.Instance.SetBackgroundImage(backgroundSprite,backgroundColor, Image.Type.Simple);
            yield return new WaitForEndOfFrame();
        }
    }
}
