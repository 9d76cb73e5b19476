/*
 * Builds the browser's history page when the component starts. It picks the saved history for
 * whichever user owns the active scene and drops blank and special entries. The remaining pages
 * are grouped by host and turned into one section prefab per host, in sorted order. Each section
 * fills in its own links. On destroy, all children under the section parent are removed, including
 * any that were placed there by other means.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Progress;
using Progress.SaveData;
using Progress.SaveData.Tower;
using Progress.SaveData.WebSurfer;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Program.WebSurfer
{
    public class WebSurferHistoryController : SerializedMonoBehaviour
    {
        [SerializeField] private GameObject historySectionPrefab;
        [SerializeField] private Transform historySectionParent;
        [SerializeField] private WebsiteController websiteController;

        private void Start()
        {
            var scene = DesktopExplorerUtils.GetCurrentUserForActiveScene();
            Dictionary<string, WebsiteMetadata> websites;
            // Each user keeps history in a separate persistence repository. Any other user value
            // throws, so the history page cannot open for users not listed here.
            switch (scene)
            {
                case DEUser.Halibut:
                    websites = CavePersistenceRepository.Instance.GetWebSurferHistory();
                    break;
                case DEUser.Maximus:
                    websites = NextRoomsPersistenceRepository.Instance.GetWebSurferHistory();
                    break;
                case DEUser.Admin:
                    websites = TowerPersistenceRepository.Instance.GetWebSurferHistory();
                    break;
                case DEUser.Guppy:
                    websites = GuppyPersistenceRepository.Instance.GetWebSurferHistory();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            RenderSections(websites);
        }

        private void OnDestroy()
        {
            CleanupSections();
        }

        private void RenderSections(Dictionary<string, WebsiteMetadata> websites)
        {
            // Entries are filtered by url. Null or empty urls and the two special values are
            // dropped, so ExtractDomain never sees them. Groups are sorted by host; entries inside
            // a group keep the order in which the dictionary yields them.
            var groups = websites.Values.ToList()
                .Where(websiteMetadata =>
                    !string.IsNullOrEmpty(websiteMetadata.url) && websiteMetadata.url != WebSurferAddresses.NoInternet &&
                    websiteMetadata.url != WebSurferAddresses.History)
                .GroupBy(websiteMetadata => ExtractDomain(websiteMetadata.url))
                .OrderBy(group => group.Key)
                .ToList();
            foreach (var group in groups)
            {
                var domain = group.Key;
                var websiteMetadata = group.ToList();
                CreateDomainSection(domain, websiteMetadata);
            }
        }

        /// <summary>
        /// Strips AddressPrefix, then cuts at the first slash. For example, a prefixed "host/a/b"
        /// becomes "host/a/b" after the strip, the slash is found at index 4, and the result is
        /// "host".
        /// </summary>
        private string ExtractDomain(string url)
        {
            var urlWithoutPrefix = url.Replace(WebSurferAddresses.AddressPrefix, "");
            var indexOfPath = urlWithoutPrefix.IndexOf('/');
            // A slash at index 0 or no slash at all (IndexOf returns -1) returns the whole
            // stripped string. An address with no path therefore groups under its full text.
            return indexOfPath > 0 ? urlWithoutPrefix.Substring(0, indexOfPath) : urlWithoutPrefix;
        }

        private void CreateDomainSection(string domain, List<WebsiteMetadata> websiteMetadata)
        {
            var sectionGo = Instantiate(historySectionPrefab, historySectionParent);
            var section = sectionGo.GetComponent<WebSurferHistorySectionController>();
            if (section)
                section.SetupSection(domain, websiteMetadata, websiteController);
        }

        private void CleanupSections()
        {
            // Walks the children backwards so that each index stays valid while the loop runs.
            for (var i = historySectionParent.childCount - 1; i >= 0; i--)
            {
                Destroy(historySectionParent.GetChild(i).gameObject);
            }
        }
    }
}
