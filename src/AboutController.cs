/*
 * Fills an About window's UI from an AboutSO asset and then finalizes the window's first spawn. It
 * picks the icon, with a temple variant used when the player is in the temple and the asset
 * provides one. It loads four localized texts from the OS_misc_contents table one after another.
 * In the temple it also loads a hidden localized sprite into one of three color-masked images and
 * enables that image. Awake must run before SetupAbout, because SetupAbout's last step uses the
 * WindowController cached there.
 */
using Cysharp.Threading.Tasks;
using SODefinitions;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Windows;

public class AboutController : MonoBehaviour
{
    [SerializeField] private Image aboutIcon;
    [SerializeField] private Image aboutSmallCornerIcon;
    [SerializeField] private TMP_Text softwareDescription;
    [SerializeField] private TMP_Text softwareTrademark;
    [SerializeField] private TMP_Text softwareVersion;
    [SerializeField] private TMP_Text softwareProductId;
    [SerializeField] private Image redMaskedImage;
    [SerializeField] private Image blueMaskedImage;
    [SerializeField] private Image yellowMaskedImage;

    private const string OsMiscContentsLocalizationTable = "OS_misc_contents";

    private WindowController windowController;

    private void Awake()
    {
        // TryGetComponent only looks on this GameObject and leaves windowController null if none
        // is found; SetupAbout relies on it at its end.
        TryGetComponent<WindowController>(out windowController);
    }

    public async UniTask SetupAbout(AboutSO aboutProperties)
    {
        // The temple icon is used only when both conditions hold; an unassigned TempleAboutIcon is
        // falsy as a Unity object, so the regular AboutIcon is used instead.
        if (DesktopExplorerUtils.IsPlayerInTemple() &&
            aboutProperties.TempleAboutIcon)
            aboutIcon.sprite = aboutProperties.TempleAboutIcon;
        else
            aboutIcon.sprite = aboutProperties.AboutIcon;

        aboutSmallCornerIcon.sprite = aboutProperties.AboutSmallCornerIcon;
        aboutIcon.preserveAspect = true;
        // Each await finishes before the next starts, so the four strings load in sequence rather
        // than in parallel.
        softwareDescription.text = await GetAboutLocalizationText(aboutProperties.SoftwareDescriptionLocKey);
        softwareTrademark.text = await GetAboutLocalizationText(aboutProperties.SoftwareCopyrightLocKey);
        softwareVersion.text = await GetAboutLocalizationText(aboutProperties.SoftwareVersionLocKey);
        softwareProductId.text = await GetAboutLocalizationText(aboutProperties.SoftwareProductLocKey);

        // Color Lens Effects
        if (DesktopExplorerUtils.IsPlayerInTemple())
            switch (aboutProperties.SpriteFilterType)
            {
                // Only the image matching the filter type gets the sprite and is enabled; any
                // other filter value leaves all three images as they were.
                case ColorLensSpriteFilter.Red:
                    redMaskedImage.sprite =
                        await LocalizationUtils.LoadLocalizedSpriteAsync(aboutProperties
                            .ColorLensHiddenSpriteLocKey);
                    redMaskedImage.enabled = true;
                    break;
                case ColorLensSpriteFilter.Blue:
                    blueMaskedImage.sprite =
                        await LocalizationUtils.LoadLocalizedSpriteAsync(aboutProperties
                            .ColorLensHiddenSpriteLocKey);
                    blueMaskedImage.enabled = true;
                    break;
                case ColorLensSpriteFilter.Yellow:
                    yellowMaskedImage.sprite =
                        await LocalizationUtils.LoadLocalizedSpriteAsync(aboutProperties
                            .ColorLensHiddenSpriteLocKey);
                    yellowMaskedImage.enabled = true;
                    break;
            }

        // This runs after every await above, so finalization sees the final texts and lens sprite.
        windowController.FinalizeFirstTimeSpawning();
    }

    /// <summary>
    /// Maps the separate Program.ColorLensFilter enum to the matching masked image; None and
    /// unlisted values return null.
    /// </summary>
    public Image GetColorLensImage(Program.ColorLensFilter colorLensFilterImage)
    {
        return colorLensFilterImage switch
        {
            Program.ColorLensFilter.None => null,
            Program.ColorLensFilter.Blue => blueMaskedImage,
            Program.ColorLensFilter.Red => redMaskedImage,
            Program.ColorLensFilter.Yellow => yellowMaskedImage,
            _ => null
        };
    }

    private async UniTask<string> GetAboutLocalizationText(string aboutLocKey)
    {
        var localString = await LocalizationUtils.GetSoftwareLocalizedString(
            OsMiscContentsLocalizationTable, aboutLocKey);

        // An empty or whitespace result is still returned and shown; the only reaction is a
        // warning naming the key and table.
        if (localString.IsNullOrWhitespace())
            Debug.LogWarning("LocKey: " + aboutLocKey + " not found in Table: " + OsMiscContentsLocalizationTable);
        return localString;
    }
}
