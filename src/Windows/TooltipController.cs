/*
 * Shows the given text in an assigned TextMeshPro text element, replacing its previous text.
 */
using TMPro;
using UnityEngine;

namespace Windows
{
    public class TooltipController: MonoBehaviour
    {
        [SerializeField] TMP_Text tooltipContent;

        public void RenderToolTip(string tooltipText)
        {
            tooltipContent.text = tooltipText;
        }
        
    }
}
