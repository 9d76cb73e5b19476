using UnityEngine;

namespace SODefinitions
{
    /// <summary>
    /// The CreateAssetMenu attribute lets designers create one of these assets per software entry
    /// from the editor's Create menu.
    /// </summary>
    [CreateAssetMenu(fileName = "AboutSO", menuName = "DEFile/AboutSO", order = 1)]
    public class AboutSO : ScriptableObject
    {
        [SerializeField] private Sprite aboutIcon;
        [SerializeField] private Sprite templeAboutBanner;
        [SerializeField] private Sprite aboutSmallCornerIcon;
        [SerializeField] private Program.DESoftwareType softwareType;
        [SerializeField] private string softwareDescriptionLocKey;
        [SerializeField] private string softwareCopyrightLocKey;
        [SerializeField] private string softwareVersionLocKey;
        [SerializeField] private string softwareProductLocKey;
        [SerializeField] private string colorLensHiddenSpriteLocKey;
        [SerializeField] private ColorLensSpriteFilter spriteFilterType;
        public Sprite AboutIcon { get => aboutIcon; set => aboutIcon = value; }
        /// <summary>
        /// This property reads and writes the templeAboutBanner field, even though its name differs
        /// from the field's.
        /// </summary>
        public Sprite TempleAboutIcon { get => templeAboutBanner; set => templeAboutBanner = value; }
        public Sprite AboutSmallCornerIcon { get => aboutSmallCornerIcon; set => aboutSmallCornerIcon = value; }
        public  Program.DESoftwareType SoftwareType { get => softwareType; set => softwareType = value; }
        public string SoftwareDescriptionLocKey { get => softwareDescriptionLocKey; set => softwareDescriptionLocKey = value; }
        public string SoftwareCopyrightLocKey { get => softwareCopyrightLocKey; set => softwareCopyrightLocKey = value; }
        public string SoftwareProductLocKey { get => softwareProductLocKey; set => softwareProductLocKey = value; }
        public string SoftwareVersionLocKey { get => softwareVersionLocKey; set => softwareVersionLocKey = value; }
        public string ColorLensHiddenSpriteLocKey { get => colorLensHiddenSpriteLocKey; set => colorLensHiddenSpriteLocKey = value; }
        public ColorLensSpriteFilter SpriteFilterType { get => spriteFilterType; set => spriteFilterType = value; }
    }
}
