/*
 * Serializable web history record pairing a URL with whether it has been visited, filled by the
 * constructor.
 */
using UnityEngine;

namespace Progress.SaveData.WebSurfer
{
    [System.Serializable]
    public class WebsiteMetadata
    {
        public string url;
        public bool hasBeenVisited;

        public WebsiteMetadata(string url, bool hasBeenVisited)
        {
            this.url = url;
            this.hasBeenVisited = hasBeenVisited;
        }
    }
}
