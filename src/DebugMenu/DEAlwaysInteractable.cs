/*
 * Declares an empty component with no members, usable only as a marker on a GameObject.
 */
using UnityEngine;

namespace DebugMenu
{
    public class DEAlwaysInteractable : MonoBehaviour
    {
        
    }
}
