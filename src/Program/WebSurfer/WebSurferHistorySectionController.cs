/*
 * Fills one host section of the history page. It sets a capitalized title, then adds one link per
 * saved page and registers each link's button with the website controller, so clicking it
 * navigates to that page's url.
 */
using System.Collections.Generic;
using Progress.SaveData.WebSurfer;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

namespace Program.WebSurfer
{
    public class WebSurferHistorySectionController : SerializedMonoBehaviour
    {
        [SerializeField] private TMP_Text sectionTitle;
        [SerializeField] private GameObject hyperLinkPrefab;
        [SerializeField] private Transform hyperLinkParentRoot;

        public void SetupSection(string domain, List<WebsiteMetadata> websiteMetadatas,
            WebsiteController webSurferController)
        {
            // Needs a non-empty domain, since domain[0] has no character to read otherwise. Only
            // the first character changes: "site.com" becomes "Site.com".
            var title = char.ToUpper(domain[0]) + domain[1..];
            sectionTitle.text = title;
            foreach (var websiteMetadata in websiteMetadatas)
            {
                var hyperLinkGo = Instantiate(hyperLinkPrefab, hyperLinkParentRoot);
                var hyperLink = hyperLinkGo.GetComponent<WebSurferHistoryLink>();
                hyperLink.InitializeHyperLink(websiteMetadata);
                // The route is keyed to the button instance, so each link navigates to its own
                // url, even when two entries share a host.
                webSurferController.AddWebsiteRoute(hyperLink.GetHyperLinkButton(), websiteMetadata.url);
            }
        }
    }
}
