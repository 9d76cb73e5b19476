using Cysharp.Threading.Tasks;
using UnityEngine;

namespace OS.Notifications {

    /// <summary>
    /// Holds the metadata for a System Notification
    /// Note: The CONTENT of a notification is exposed via the notificationBody field - not here.
    /// </summary>
    [CreateAssetMenu(fileName = "SystemNotificationMetadata", menuName = "DEFile/SystemNotificationMetadata", order = 1)]
    public class SystemNotificationSO : ScriptableObject {

        /// <summary>
        /// Only look data lives here. The colours default to white, so an untouched asset leaves
        /// each image showing its sprite's own colours.
        /// </summary>
        [SerializeField] private Sprite notificationIcon;
        [SerializeField] private RuntimeAnimatorController notificationAnimator;

        [SerializeField] private Color backgroundColor = Color.white;
        [SerializeField] private Color upperBorderColor = Color.white;
        [SerializeField] private Color lowerBorderColor = Color.white;

        /// <summary>
        /// Exposed read-only; the values come from the serialized fields.
        /// </summary>
        public Color BackgroundColor => backgroundColor;
        public Color UpperBorderColor => upperBorderColor;
        public Color LowerBorderColor => lowerBorderColor;
        public Sprite NotificationIcon => notificationIcon;
        public RuntimeAnimatorController NotificationAnimator => notificationAnimator;
    }
}
