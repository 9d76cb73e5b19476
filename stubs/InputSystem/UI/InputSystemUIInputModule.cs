// Stand-in for the Input System's UI input module (UnityEngine.InputSystem.UI): holds the actions the UI reads; it drives nothing. (Unity derives it from BaseInputModule : UIBehaviour; the stand-in has no BaseInputModule, so it derives from UIBehaviour.)
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UIBehaviour
    {
        /// <summary>
        /// Unity's module also has move, submit and cancel actions.
        /// </summary>
        public InputActionReference point { get; set; }
        public InputActionReference leftClick { get; set; }
        public InputActionReference middleClick { get; set; }
        public InputActionReference rightClick { get; set; }
        public InputActionReference scrollWheel { get; set; }
    }
}
