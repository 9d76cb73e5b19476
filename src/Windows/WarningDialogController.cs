using Audio;
using Cutscene;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Windows
{
    /// <summary>
    /// This is the controller for the WarningDialog.Window. This is a batch-spawn window used only for
    /// alerting the user of warning/errors.
    /// </summary>
    public class WarningDialogController : MonoBehaviour
    {
        [SerializeField]
        private TMPro.TMP_Text description;

        [SerializeField]
        private TMPro.TMP_Text title;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private Button dismissButton;
        
        // Key used to track this dialog when it is spawned as a single instance
        private string singleInstanceKey;
        
        // Notify subscribers about dismissal of windows
        public UnityEvent<string> OnDismiss;
        private WindowController windowController = null;
        
        private void Awake()
        {
            // Leaves the field null if no WindowController is present. SetupWarningDialog then
            // fails, so the component must sit beside one.
            TryGetComponent<WindowController>(out windowController);
        }
        
        private void Start()
        {
            // Start plays the alert once, on the first frame the dialog is active.
            AudioController.PlayOneShot(FMODEvents.Instance.alertWarning, 0.1f);
        }
        
        public void SetupWarningDialog(string title, string description, Sprite iconSprite)
        {
            this.title.text = title;
            this.description.text = description;
            icon.sprite = iconSprite;

            windowController.FinalizeFirstTimeSpawning();
            
            // Focuses the dismiss button so the dialog can be confirmed without a pointer.
            SelectDismissButton();
        }
        
        private void SelectDismissButton()
        {
            if (dismissButton == null || EventSystem.current == null)
            {
                return;
            }
            
            // Focus is left alone while a cutscene is playing.
            if (CutsceneController.Instance != null && CutsceneController.Instance.IsCutscenePlaying())
            {
                return;
            }
            
            EventSystem.current.SetSelectedGameObject(dismissButton.gameObject);
        }

        public void SetSingleInstanceKey(string key)
        {
            singleInstanceKey = key;
        }

        public void Dismiss()
        {
            AudioController.PlayOneShot(FMODEvents.Instance.dialogConfirm, 0.1f);

            // Notify subscribers about dismissal of windows
            OnDismiss?.Invoke(singleInstanceKey);

            // Looks the WindowController up again instead of using the field cached in Awake.
            base.gameObject.GetComponent<WindowController>().CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
        }
    }
}
