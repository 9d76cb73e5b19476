/*
 * Shows a number from 0 to 999 as three digit images by splitting it into hundreds, tens and units
 * sprites.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Program.Minigames.MineSnifferV2
{
    public class MineSnifferDisplayPanel : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("Assign the three digit images in order: Hundreds, Tens, Units")]
        [SerializeField] private Image[] digitImages;

        [Header("Sprite Set")]
        [Tooltip("Assign sprites for digits 0 through 9 in order")]
        [SerializeField] private Sprite[] digitSprites;

        public void SetValue(int value)
        {
            // Out-of-range values saturate: 1234 shows 999 and -5 shows 000. A value of 407 splits
            // into 4, 0 and 7.
            value = Mathf.Clamp(value, 0, 999);

            int hundreds = value / 100;
            int tens = (value / 10) % 10;
            int units = value % 10;
            
            UpdateDigit(0, hundreds);
            UpdateDigit(1, tens);
            UpdateDigit(2, units);
        }

        private void UpdateDigit(int imageIndex, int digitValue)
        {
            // A digit or image missing from the assigned arrays is skipped instead of indexing out
            // of range.
            if (imageIndex < digitImages.Length && digitValue < digitSprites.Length)
            {
                digitImages[imageIndex].sprite = digitSprites[digitValue];
            }
        }
    }
}
