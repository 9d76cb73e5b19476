/*
 * Drives a browser-style address bar. It normalizes addresses, can write the result back into the
 * input field, and forwards the submit button to a supplied event. Its background is tinted from
 * theme events through a ThemeHandler that Awake creates and OnDestroy cleans up.
 */
using Event;
using SODefinitions.Themes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Windows
{
    public class ToolbarAddressController : MonoBehaviour, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField] public TMP_InputField addressBarInput;
        [SerializeField] private Button addressBarSubmit;
        [SerializeField] private Image backgroundImage;

        private ThemeHandler themeHandler;

        private void Awake()
        {
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }

        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public void SetupToolbarButton(UnityEvent action)
        {
            // Each call adds another listener, so calling it twice makes one submit invoke the
            // action twice.
            addressBarSubmit.onClick.AddListener(action.Invoke);
        }
        
        public string SetWebsiteAddressText(string address, bool autoComplete = true, bool skipSetAddressBarText = false)
        {
            string sanitizedString = autoComplete ? AutocompleteWebAddress(address) : address;
            // TrimEnd('/') runs before Trim, so with autoComplete off, "a/ " ends as "a/": the
            // trailing space hides the slash from TrimEnd.
            sanitizedString = sanitizedString.TrimEnd('/');
            sanitizedString = sanitizedString.Trim();
            
            // The skip flag lets a caller get the normalized string without touching the input
            // field.
            if(!skipSetAddressBarText) addressBarInput.text = sanitizedString;
            return sanitizedString;
        }
        
        private static string AutocompleteWebAddress(string url)
        {
            url = url.ToLowerInvariant().Replace("://www.", "://").Replace("www.", "");
            
            // append http only if there is no protocol
            if (url.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) || 
                url.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }
            
            // remove any existing protocol
            if (url.Contains("://"))
            {
                url = url[(url.IndexOf("://", System.StringComparison.Ordinal) + 3)..];
            }
            
            // remove leading slash
            url = url.TrimStart('/');
            
            // add default protocol
            return "http://" + url;
        }

        public void ApplyTheme(DETheme deTheme)
        {
            backgroundImage.color = deTheme.DefaultBg;
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }
    }
}
