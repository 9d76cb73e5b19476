/*
 * Wires a website page's hyperlink buttons to a WebSurferController. Initialize must run first: it
 * stores the controller and adopts the serialized button-to-URL map. It then applies the page
 * background and attaches a click listener to each button. Links already visited are drawn in the
 * visited colour. A click broadcasts a hyperlink event and then submits the URL to the browser.
 */
using System.Collections.Generic;
using Event.WebSurfer;
using Program.WebSurfer;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class WebsiteController : SerializedMonoBehaviour {
    [SerializeField] private WebsiteBackgroundType backgroundType;
    [SerializeField] private Color websiteBgColor;
    [SerializeField] private Sprite websiteBgTile;
    private Color visitedWebsiteColor = DEColorExtensions.HexToColor("#8800FF");

    [OdinSerialize] private Dictionary<Button, string> websiteButtonInitialDictionary;
    private Dictionary<Button, string> websiteButtonDict;

    private WebSurferController webSurfer;

    public void Initialize(WebSurferController webSurferController) {
        webSurfer = webSurferController;

        // The serialized dictionary is used by reference, not copied, so AddWebsiteRoute and
        // FlushWebsiteRoutes change it directly.
        websiteButtonDict = websiteButtonInitialDictionary ?? new Dictionary<Button, string>();

        SetWebsiteBackground();

        if (websiteButtonDict == null) return;
        foreach (var (button, url) in websiteButtonDict) {
            button.onClick.AddListener(() => { DidClickOnHyperlink(url); });

            // The link text is recoloured only when the URL is valid and has been visited; the
            // first TMP_Text under the button receives the colour.
            if (webSurfer.IsValidWebsite(url) && webSurfer.HasVisitedWebsite(url)) {
                var text = button.GetComponentInChildren<TMP_Text>();
                if (text) {
                    text.color = visitedWebsiteColor;
                }
            }
        }
    }

    public void AddWebsiteRoute(Button button, string url) {
        // TryAdd keeps the first URL for a button; a duplicate button is ignored and gets no
        // second listener.
        if (websiteButtonDict.TryAdd(button, url)) {
            button.onClick.AddListener(() => { DidClickOnHyperlink(url); });
        }
    }

    public void FlushWebsiteRoutes() {
        websiteButtonDict.Clear();
    }

    private void DidClickOnHyperlink(string link) {
        // The event is sent before navigation, so subscribers see the click before BrowserSubmit
        // runs.
        DEWebSurferEvent.Sender.SendDidClickHyperlinkEvent(link);
        webSurfer.BrowserSubmit(link);
    }

    private void SetWebsiteBackground() {
        // Background types other than these two leave the browser background unchanged.
        switch (backgroundType) {
            case WebsiteBackgroundType.TiledSprite:
                webSurfer.ChangeWebsiteBackgroundTiling(websiteBgTile);
                break;
            case WebsiteBackgroundType.SolidColor:
                webSurfer.ChangeWebsiteBackgroundColor(websiteBgColor);
                break;
        }
    }
}
