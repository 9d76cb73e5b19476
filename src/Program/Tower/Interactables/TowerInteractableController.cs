/*
 * Base class for tower interactables. It wraps a ScriptableObject definition that supplies the ID,
 * localized name, terminal parameter and navigation data, and it keeps an enabled flag. Initialize
 * subscribes to the tower and room event observers and enables the interactable; OnDisable
 * unsubscribes. The base SetIsInteractableEnabled sends a room event with the interactable ID, and
 * SetState writes a state string keyed by that ID to the persistence repository. Subclasses
 * override Initialize, both ReceiveMessage methods and SetIsInteractableEnabled to add their own
 * logic.
 */
using System;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Event;
using Event.Tower;
using Progress.SaveData.Tower;
using SODefinitions.Tower;
using SODefinitions.TerminalSO;
using Utils;

namespace Program.Tower.Interactables
{
    /// <summary>
    /// The required BoxCollider lets raycasts hit the object; the listener then finds this
    /// controller with GetComponent on the hit GameObject.
    /// </summary>
    [Serializable]
    [RequireComponent(typeof(BoxCollider))]
    public class TowerInteractableController : MonoBehaviour, ITowerInteractable, IDESubscriber<DETowerEvent>, IDESubscriber<DETowerRoomEvent>
    {
        [SerializeField] protected TowerInteractableSO towerInteractableSO;
        
        public bool IsInteractableEnabled { get; set; }

        public async UniTask<string> GetName()
        {
            // The localized name is upper-cased; the listener shows it in the top bar on hover.
            var localizedName = await LocalizationUtils.GetMainLocalizedTerminalParameterString(towerInteractableSO.parameterLocId);
            return localizedName.ToUpper();
        }

        public TowerInteractableSO GetTowerInteractable()
        {
            return towerInteractableSO;
        }

        public string GetParameter()
        {
            return towerInteractableSO.GetTerminalParameterSO().parameterID;
        }

        public TerminalParameterSO GetParameterSO()
        {
            return towerInteractableSO.GetTerminalParameterSO();
        }

        public bool IsNavigationInteractable()
        {
            return towerInteractableSO.isNavigationInteractable;
        }

        public void RunCustomNavigationInteractableAction()
        {
            towerInteractableSO.customNavigationAction.RunActions();
        }

        public virtual void Initialize()
        {
            // Subscriptions are made here, not in OnEnable, so a controller receives events only
            // after its section has initialized it.
            DETowerObserver.Instance.AddSubscriber(this, false);
            DETowerRoomObserver.Instance.AddSubscriber(this, false);
            // Subclasses call base.Initialize first and then replace this default with their own
            // enabled state.
            SetIsInteractableEnabled(true);
        }

        /// <summary>
        /// Because subscribing happens only in Initialize, enabling the object again does not
        /// resubscribe until Initialize runs again.
        /// </summary>
        private void OnDisable()
        {
            DETowerObserver.Instance.DeleteSubscriber(this);
            DETowerRoomObserver.Instance.DeleteSubscriber(this);
        }

        public virtual void OnHoverEnter()
        {
        }

        public virtual void OnHoverExit()
        {
        }

        public virtual void SetIsInteractableEnabled(bool isEnabled)
        {
            IsInteractableEnabled = isEnabled;
            DETowerRoomEvent.Sender.SendInteractableEnabledChanged(towerInteractableSO.interactableID);
        }

        public virtual void SetState(string newState)
        {
            // This only writes to the repository; the enabled flag is left unchanged here.
            TowerPersistenceRepository.Instance.SetInteractableState(towerInteractableSO.interactableID, newState);
        }

        public virtual void ReceiveMessage(DETowerEvent deEvent)
        {
        }

        public virtual void ReceiveMessage(DETowerRoomEvent deEvent)
        {
        }
    }
}
