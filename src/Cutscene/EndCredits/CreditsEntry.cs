using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using TMPro;

namespace Cutscene.EndCredits
{
    /// <summary>
    /// Which text format a CreditsEntry should use.
    /// </summary>
    public enum CreditsEntryType
    {
        /// <summary>
        /// Left header + names on both sides (distributed across two columns)
        /// </summary>
        Region,
        /// <summary>
        /// Left header + names (distributed in one column)
        /// </summary>
        RegionSingleColumn,
        /// <summary>
        /// Name on the left + credit/role on the right
        /// </summary>
        Subtitle,
        /// <summary>
        /// A Spacer always reports a height of 32, whatever customHeight holds.
        /// </summary>
        Spacer,
        Image,
        Section,
        Title
    }

    /// <summary>
    /// A single entry in the end credits roll. Region entries fill both columns
    /// (names are distributed across two columns, left filled first), 
    /// Subtitle entries show a name on the left and the credit/role on the right.
    /// </summary>
    [System.Serializable]
    public class CreditsEntry
    {
        [SerializeField]
        private CreditsEntryType entryType;

        [Tooltip("Primary text. For Subtitle this is the name shown on the left side.")]
        [SerializeField]
        private string text;
        [SerializeField]
        private bool isTextLocKey;

        [Tooltip("Only used when EntryType is Subtitle. The credit/role shown on the right side, next to the name.")]
        [SerializeField]
        private string creditText;
        [SerializeField]
        private bool isCreditTextLocKey;

        [Tooltip("Localized font applied to the title/header text (region header, or the Subtitle name), so the correct font is used per language.")]
        [SerializeField]
        private LocalizedAsset<TMP_FontAsset> titleLocalizedFont;

        [Tooltip("Localized font applied to the content text (region column names, or the Subtitle credit), so the correct font is used per language.")]
        [SerializeField]
        private LocalizedAsset<TMP_FontAsset> contentLocalizedFont;

        /// <summary>
        /// Names are laid out in list order.
        /// </summary>
        [Tooltip("Used when EntryType is Region (distributed across two columns, left filled first) or RegionSingleColumn (all listed in one column).")]
        [SerializeField]
        private List<string> names = new();

        /// <summary>
        /// Left at the default Color (all zero, transparent), the views keep the text's existing
        /// color.
        /// </summary>
        [SerializeField]
        private Color nameColor;

        /// <summary>
        /// Neither private field below has SerializeField, so the Inspector cannot change them.
        /// Every entry keeps 48.
        /// </summary>
        private float customHeight = 48f;

        private float fontSize = 48;

        [Tooltip("Only used when EntryType is Image")]
        [SerializeField]
        private Sprite image;

        public CreditsEntryType EntryType       => entryType;
        public string Text                      => text;
        public bool IsTextLocKey                => isTextLocKey;
        public string CreditText                => creditText;
        public bool IsCreditTextLocKey          => isCreditTextLocKey;
        public IReadOnlyList<string> Names      => names;
        public Color NameColor                  => nameColor;
        public LocalizedAsset<TMP_FontAsset> TitleLocalizedFont   => titleLocalizedFont;
        public LocalizedAsset<TMP_FontAsset> ContentLocalizedFont => contentLocalizedFont;
        public Sprite Image                     => image;
        /// <summary>
        /// Example: a Spacer returns 32, and every other type returns customHeight, which is 48.
        /// </summary>
        public float CustomHeight               => entryType == CreditsEntryType.Spacer ? 32 : customHeight;
        public float FontSize                   => fontSize;
    }

    /// <summary>
    /// Applies a per-language font to a TMP text target
    /// through a LocalizedAsset. Used by the credits views so they don't each duplicate
    /// the same async load + apply code.
    /// </summary>
    internal static class CreditsFontUtils
    {
        /// <summary>
        /// Does nothing for a missing target or an unset localized font, so the current font stays.
        /// </summary>
        public static void ApplyLocalizedFont(TMP_Text target, LocalizedAsset<TMP_FontAsset> localizedFont)
        {
            if (!target || localizedFont == null || localizedFont.IsEmpty)
                return;
            
            // Makes the load finish synchronously, so the font is normally set before this call
            // returns.
            localizedFont.WaitForCompletion = true;
            localizedFont.LoadAssetAsync().Completed += operation =>
            {
                // The target is checked again because it may be destroyed by the time the load
                // completes. A failed load leaves the current font.
                if (operation.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded &&
                    operation.Result && target)
                    target.font = operation.Result;
            };
        }
    }

    /// <summary>
    /// Renders a CreditsEntry with the RegionSingleColumn type, whose names are all
    /// listed in one column.
    /// </summary>
    public class CreditsRegionSingleColumnView : MonoBehaviour
    {
        private const string LineSeparator = "\n";

        [Tooltip("Optional header shown above the column. Hidden automatically when empty.")]
        [SerializeField]
        private TMP_Text headerText;
        [Tooltip("Column text element that lists all names.")]
        [SerializeField]
        private TMP_Text column;

        /// <summary>
        /// Applies the region content to this view.
        /// </summary>
        /// <param name="header">The region header. The header element is hidden if this is empty.</param>
        /// <param name="names">Names to list in the column.</param>
        /// <param name="fontSize">Font size applied to the column. A non-positive value leaves the current size untouched.</param>
        /// <param name="nameColor">Color applied to the names. Transparent means the names keep their current color.</param>
        /// <param name="titleFont">Localized font applied to the header text (per language).</param>
        /// <param name="contentFont">Localized font applied to the names (per language).</param>
        public void SetContent(string header, IReadOnlyList<string> names, float fontSize, Color nameColor = default, LocalizedAsset<TMP_FontAsset> titleFont = null, LocalizedAsset<TMP_FontAsset> contentFont = null)
        {
            if (headerText)
            {
                // A whitespace-only header counts as empty and hides the header element.
                var hasHeader = !string.IsNullOrWhiteSpace(header);
                headerText.gameObject.SetActive(hasHeader);
                if (hasHeader)
                    headerText.text = header;
                // The font is applied even when the header is hidden.
                CreditsFontUtils.ApplyLocalizedFont(headerText, titleFont);
            }

            // The header is still updated when the column element is missing.
            if (!column)
                return;

            // Null names give an empty column.
            List<string> columnNames = new(names?.Count ?? 0);
            if (names != null)
                columnNames.AddRange(names);
            column.text = string.Join(LineSeparator, columnNames);
            // The default Color is transparent black, so that value cannot be applied and means
            // "keep the current color".
            if (nameColor != default)
                column.color = nameColor;
            // Zero or negative keeps the text's current size.
            if (fontSize > 0)
                column.fontSize = fontSize;
            CreditsFontUtils.ApplyLocalizedFont(column, contentFont);
        }
    }

    /// <summary>
    /// Renders a CreditsEntry with the Region type, whose names are split across
    /// two columns so the list looks more balanced.
    /// </summary>
    public class CreditsRegionView : MonoBehaviour
    {
        private const string LineSeparator = "\n";

        [Tooltip("Optional header shown above the two columns. Hidden automatically when empty.")]
        [SerializeField]
        private TMP_Text headerText;
        [Tooltip("Left column text element.")]
        [SerializeField]
        private TMP_Text leftColumn;
        [Tooltip("Right column text element.")]
        [SerializeField]
        private TMP_Text rightColumn;

        /// <summary>
        /// Applies the region content to this view.
        /// </summary>
        /// <param name="header">The region header. The header element is hidden if this is empty.</param>
        /// <param name="names">Names split across the two columns, left filled first.</param>
        /// <param name="fontSize">Font size applied to both columns. A non-positive value leaves the current size untouched.</param>
        /// <param name="nameColor">Color applied to the names. Transparent means the names keep their current color.</param>
        /// <param name="titleFont">Localized font applied to the header text (per language).</param>
        /// <param name="contentFont">Localized font applied to the name columns (per language).</param>
        public void SetContent(string header, IReadOnlyList<string> names, float fontSize, Color nameColor = default, LocalizedAsset<TMP_FontAsset> titleFont = null, LocalizedAsset<TMP_FontAsset> contentFont = null)
        {
            if (headerText)
            {
                var hasHeader = !string.IsNullOrWhiteSpace(header);
                headerText.gameObject.SetActive(hasHeader);
                if (hasHeader)
                    headerText.text = header;
                CreditsFontUtils.ApplyLocalizedFont(headerText, titleFont);
            }

            var nameCount = names?.Count ?? 0;
            // Left column takes the extra name when the count is odd.
            var leftCount = Mathf.CeilToInt(nameCount / 2f);

            List<string> leftNames = new(leftCount);
            List<string> rightNames = new(Mathf.Max(0, nameCount - leftCount));
            // Order is kept: the list runs down the left column, then continues at the top of the
            // right column.
            for (var i = 0; i < nameCount; i++)
            {
                if (i < leftCount)
                    leftNames.Add(names[i]);
                else
                    rightNames.Add(names[i]);
            }

            // Both columns get the same size, color and content font.
            ApplyColumn(leftColumn, leftNames, fontSize, nameColor, contentFont);
            ApplyColumn(rightColumn, rightNames, fontSize, nameColor, contentFont);
        }

        private static void ApplyColumn(TMP_Text column, List<string> columnNames, float fontSize, Color columnColor, LocalizedAsset<TMP_FontAsset> contentFont)
        {
            // A missing column element is skipped, and its share of names is not moved to the
            // other column.
            if (!column)
                return;

            column.text = string.Join(LineSeparator, columnNames);
            if (columnColor != default)
                column.color = columnColor;
            if (fontSize > 0)
                column.fontSize = fontSize;
            CreditsFontUtils.ApplyLocalizedFont(column, contentFont);
        }
    }

    /// <summary>
    /// Renders a CreditsEntry with the Subtitle type, pairing a person's name
    /// with their credit/role on the right.
    /// </summary>
    public class CreditsSubtitleView : MonoBehaviour
    {
        [Tooltip("Left-hand text element that shows the person's name.")]
        [SerializeField]
        private TMP_Text nameText;
        [Tooltip("Right-hand text element that shows the credit/role.")]
        [SerializeField]
        private TMP_Text creditText;

        /// <summary>
        /// Applies the subtitle content to this view.
        /// </summary>
        /// <param name="name">The person's name shown on the left side.</param>
        /// <param name="credit">The credit/role shown on the right side.</param>
        /// <param name="fontSize">Font size applied to both text elements. A non-positive value leaves the current size untouched.</param>
        /// <param name="nameFont">Localized font applied to the name text (per language).</param>
        /// <param name="creditFont">Localized font applied to the credit text (per language).</param>
        public void SetContent(string name, string credit, float fontSize, LocalizedAsset<TMP_FontAsset> nameFont = null, LocalizedAsset<TMP_FontAsset> creditFont = null)
        {
            // Each element is optional and updated on its own. Unlike the region header, nothing
            // is hidden when the text is empty.
            if (nameText)
            {
                nameText.text = name;
                if (fontSize > 0)
                    nameText.fontSize = fontSize;
                CreditsFontUtils.ApplyLocalizedFont(nameText, nameFont);
            }

            if (creditText)
            {
                creditText.text = credit;
                if (fontSize > 0)
                    creditText.fontSize = fontSize;
                CreditsFontUtils.ApplyLocalizedFont(creditText, creditFont);
            }
        }
    }
}
