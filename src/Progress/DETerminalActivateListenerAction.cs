/*
 * Turns on a terminal command listener described by a ScriptableObject. Execute checks the config,
 * casts it to ITerminalCmdListenerSO, looks up the open window at the listener's filepath, takes
 * the TerminalController on that window, then creates a fresh listener and waits for the
 * controller to activate it. Each missing piece logs and ends the coroutine before anything is
 * activated.
 */
using System.Collections;
using Program.Terminal;
using SODefinitions.TerminalSO;
using UnityEngine;
using Windows;

namespace Progress
{
    /// <summary>
    /// Action that activates a terminal command listener by instantiating and activating it.
    /// </summary>
    [System.Serializable]
    public class DETerminalActivateListenerAction : DEAction
    {
        /// <summary>
        /// Typed as a plain ScriptableObject so the inspector accepts any asset; whether it has the
        /// listener interface is checked at run time in Execute.
        /// </summary>
        [Tooltip("The listener configuration to activate")]
        [SerializeField] private ScriptableObject listenerConfig;
        
        public Actions.DEActionId ActionId => Actions.DEActionId.TerminalActivateListener;
        public bool IsDebugIgnorable => true;

        public IEnumerator Execute()
        {
            if (!listenerConfig)
            {
                Debug.LogError("DETerminalActivateListenerAction: listenerConfig is null!");
                yield break;
            }
            
            // Cast to the interface
            ITerminalCmdListenerSO listener = listenerConfig as ITerminalCmdListenerSO;
            // The as cast gives null for an asset that lacks the interface, logged as an error
            // like a missing config, whereas a closed terminal or missing controller is only a
            // warning.
            if (listener == null)
            {
                Debug.LogError($"DETerminalActivateListenerAction: {listenerConfig.name} does not implement ITerminalCmdListenerSO!");
                yield break;
            }
            
            // Find the terminal window
            WindowController terminalWindow = DEWindowManager.Instance.GetWindow(listener.GetListenerInstanceFilepath());
            if (!terminalWindow)
            {
                Debug.LogWarning("DETerminalActivateListenerAction: Terminal window not found!");
                yield break;
            }
            
            // Get the TerminalController
            TerminalController terminalController = terminalWindow.GetComponent<TerminalController>();
            if (!terminalController)
            {
                Debug.LogWarning("DETerminalActivateListenerAction: TerminalController component not found!");
                yield break;
            }
            
            // Create and activate the listener instance
            ITerminalCommandListener listenerInstance = listener.CreateListener();
            yield return terminalController.ActivateListener(listenerInstance);
        }
    }
}
