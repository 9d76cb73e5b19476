/*
 * Displays one history entry as its full address, tinted with the visited color when the saved
 * entry is marked visited. The button is exposed so the section can attach navigation to it.
 */
using Progress.SaveData.WebSurfer;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Program.WebSurfer
{
    public class WebSurferHistoryLink : SerializedMonoBehaviour
    {
        [SerializeField] private TMP_Text hyperLinkLabel;
        [SerializeField] private Button hyperLinkButton;
        [SerializeField] private Color hyperLinkHasBeenVisitedColor = Color.magenta;

        public void InitializeHyperLink(WebsiteMetadata websiteMetadata)
        {
            hyperLinkLabel.text = websiteMetadata.url;
            // An entry that was not visited keeps whatever color the label prefab already has,
            // because nothing resets it here.
            if (websiteMetadata.hasBeenVisited)
                hyperLinkLabel.color = hyperLinkHasBeenVisitedColor;
        }

        public Button GetHyperLinkButton()
        {
            return hyperLinkButton;
        }
    }
}
