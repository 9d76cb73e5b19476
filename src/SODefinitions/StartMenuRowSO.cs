/*
 * Base data for one Start menu row: its icon and the localization key for its title.
 */
using UnityEngine;

namespace SODefinitions
{
    /// <summary>
    /// There is no CreateAssetMenu attribute on this class; the subclass StartMenuSoftwareSO
    /// declares one.
    /// </summary>
    public class StartMenuRowSO : ScriptableObject
    {
        [SerializeField] private Sprite iconSprite;
        [SerializeField] private string titleLocKey;

        public Sprite IconSprite { get => iconSprite; set => iconSprite = value; }
        public string TitleLocKey { get => titleLocKey; set => titleLocKey = value; }
    }
}
