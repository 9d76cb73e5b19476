using UnityEngine;

namespace Windows
{
    /// <summary>
    /// A dialog button (the two-button dialog finds its Button beside it).
    /// </summary>
    public class DEButtonController : MonoBehaviour
    {
    }
}
