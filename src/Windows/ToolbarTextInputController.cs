/*
 * Stores a serialized placeholder string that SetupToolbarTextInput overwrites; nothing in this
 * class reads it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Windows
{
    
    public class ToolbarTextInputController : MonoBehaviour
    {
        [SerializeField] private string placeholderText;
        
        public void SetupToolbarTextInput(string placeholderText)
        {
            this.placeholderText = placeholderText;
        }
    }
}
