/*
 * Playtest feedback window that collects a category, title and summary, validates them, and posts
 * them as a new page to a Notion database through its REST API. Start resolves the Steam persona
 * name, or "Anonymous", and the application version once. OnEnable resets the category to the
 * first option each time the window is shown. SendIntakeForm blocks re-entry with
 * sendingEntryToDatabase and the button's interactable flag, then awaits AddDatabaseEntry. Theme
 * events only recolor the background.
 */
using Cysharp.Threading.Tasks;
using Event;
using OS.UI;
using TMPro;
using UnityEngine;
using Windows;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using Steam;
using SODefinitions.Themes;
using UnityEngine.UI;

namespace Program.Playtest
{
    public class PlaytestFeedbackController : SoftwareController, IThemeable, IDESubscriber<DEThemeEvent>
    {
        [SerializeField] private string notionApiKey;
        /// <summary>
        /// Database id written into the payload's parent object; it and the key above are set in
        /// the inspector.
        /// </summary>
        [SerializeField] private string databaseId;
        private const string NOTION_URL = "https://api.notion.com/v1/pages";

        [SerializeField] private Image backgroundImage;
        
        [SerializeField] private DEDropdownController feedbackCategoryDropdown;
        [SerializeField] private TMP_InputField feedbackTitleInputField;
        [SerializeField] private TMP_InputField feedbackSummaryInputField;
        /// <summary>
        /// Must hold at least one entry, because OnEnable calls First() on it, which throws on an
        /// empty list.
        /// </summary>
        [SerializeField] private List<string> categoryOptions;

        [SerializeField] private TMP_Text errorLabel;

        [SerializeField] private Button sendFeedbackButton;

        private ThemeHandler themeHandler;
        private string currentSelectedCategory;
        private string steamUsername;

        /// <summary>
        /// True while a request is in flight, so repeated clicks do not post duplicate pages.
        /// </summary>
        private bool sendingEntryToDatabase;

        private string currentGameVersion;

        protected void Awake()
        {
            // Fills the inherited WindowController, which ConfigureDefaultState uses later.
            TryGetComponent(out WindowController);
            themeHandler = new ThemeHandler(this);
            themeHandler.Initialize();
        }

        private void Start()
        {
            // Steamworks calls are only made once the Steam API is initialized; otherwise the user
            // field falls back to a fixed name, so it is never empty.
            if (SteamManager.Initialized)
            {
                steamUsername = Steamworks.SteamFriends.GetPersonaName();
                Debug.Log("Steam Username: " + steamUsername);
            }
            else
            {
                Debug.LogWarning("Steam not initialized");
                steamUsername = "Anonymous";
            }

            sendingEntryToDatabase = false;
            currentGameVersion = Application.version;
        }

        private void OnEnable()
        {
            // Pre-selects the first option so that a submit without touching the dropdown still
            // has a category that matches the dropdown's index 0.
            currentSelectedCategory = categoryOptions.First();
            feedbackCategoryDropdown.InitializeDropdown(categoryOptions, 0);
            feedbackCategoryDropdown.SetOnValueChangedListener(OnFeedbackCategoryChanged);
        }

        private void OnFeedbackCategoryChanged(int index, string stringValue)
        {
            // Keeps the option text rather than the index, because the text is what gets sent as
            // the Category select name.
            currentSelectedCategory = stringValue;
        }

        private void OnDestroy()
        {
            themeHandler.Cleanup();
        }

        public override void ConfigureDefaultState()
        {
            WindowController.FinalizeFirstTimeSpawning();
        }

        public async void SendIntakeForm()
        {
            // A second call during a pending send returns silently, without clearing the label.
            if (sendingEntryToDatabase)
            {
                return;
            }
            
            // Refresh Error
            errorLabel.text = "";

            // Validate Category Selected
            if (string.IsNullOrWhiteSpace(currentSelectedCategory))
            {
                errorLabel.color = Color.red;
                errorLabel.text = "Please Select a Category";
                return;
            }
            
            // Validate Title
            if (string.IsNullOrWhiteSpace(feedbackTitleInputField.text))
            {
                errorLabel.color = Color.red;
                errorLabel.text = "Please add a Title to your report";
                return;
            }
            
            // Validate Summary
            if (string.IsNullOrWhiteSpace(feedbackSummaryInputField.text))
            {
                errorLabel.color = Color.red;
                errorLabel.text = "Please add a Summary to your report";
                return;
            }
            
            // Disabled before the await, so the button cannot start another send while this one is
            // pending.
            sendFeedbackButton.interactable = false;
            sendingEntryToDatabase = true;
            
            // Every entry is created with the status "Not Started".
            await AddDatabaseEntry(feedbackTitleInputField.text, feedbackSummaryInputField.text, currentSelectedCategory, steamUsername, currentGameVersion, "Not Started");

            // This point is reached even when the request fails, because AddDatabaseEntry swallows
            // the web request exception; the label then still reads "Feedback Sent".
            sendFeedbackButton.interactable = true;
            sendingEntryToDatabase = false;
            
            errorLabel.color = Color.green;
            errorLabel.text = "Feedback Sent";
        }
        
        // Helper to escape JSON strings
        private string EscapeJsonString(string str)
        {
            // Backslashes are doubled first so that the backslashes added by later replacements
            // are not doubled again. Example: a"b\c becomes a\"b\\c.
            return str.Replace("\\", "\\\\")
                      .Replace("\"", "\\\"")
                      .Replace("\n", "\\n")
                      .Replace("\r", "\\r");
        }

        public async UniTask AddDatabaseEntry(string title, string content, string category, string user, string gameVersion, string status)
        {
            var createdDate = System.DateTime.UtcNow;
            // Formats the UTC time as ISO 8601 with milliseconds and a literal Z, which is the
            // form the page's date property takes.
            string isoDate = createdDate.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

            // JSON payload
            string json = $@"
            {{
                ""parent"": {{ ""database_id"": ""{databaseId}"" }},
                ""properties"": {{
                    ""Title"": {{
                        ""title"": [
                            {{
                                ""text"": {{
                                    ""content"": ""{EscapeJsonString(title)}""
                                }}
                            }}
                        ]
                    }},
                    ""Content"": {{
                        ""rich_text"": [
                            {{
                                ""text"": {{
                                    ""content"": ""{EscapeJsonString(content)}""
                                }}
                            }}
                        ]
                    }},
                    ""User"": {{
                        ""rich_text"": [
                            {{
                                ""text"": {{
                                    ""content"": ""{EscapeJsonString(user)}""
                                }}
                            }}
                        ]
                    }},
                    ""Game Version"": {{
                        ""rich_text"": [
                            {{
                                ""text"": {{
                                    ""content"": ""{EscapeJsonString(gameVersion)}""
                                }}
                            }}
                        ]
                    }},
                    ""Created Time"": {{
                        ""date"": {{
                            ""start"": ""{EscapeJsonString(isoDate)}""
                        }}
                    }},
                    ""Category"": {{
                        ""select"": {{
                            ""name"": ""{EscapeJsonString(category)}""
                        }}
                    }},
                    ""Status"": {{
                        ""status"": {{
                            ""name"": ""{EscapeJsonString(status)}""
                        }}
                    }}
                }}
            }}";

            // Encoding as UTF-8 bytes lets non-ASCII feedback text reach the API unchanged.
            var bodyRaw = System.Text.Encoding.UTF8.GetBytes(json);
            var request = new UnityWebRequest(NOTION_URL, "POST");
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            // Notion needs a bearer token, a JSON content type and a Notion-Version header that
            // pins the API version.
            request.SetRequestHeader("Authorization", "Bearer " + notionApiKey);
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Notion-Version", "2022-06-28");

            // UniTask's await throws UnityWebRequestException on non-success results. Catching it
            // empty lets the result check below handle success and failure alike.
            try { await request.SendWebRequest(); }
            catch (UnityWebRequestException) { }

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("✅ Entry added to Notion database.");
            }
            else
            {
                Debug.LogError("❌ Error: " + request.error);
                // Logs the response body, which carries the API's error details.
                Debug.Log(request.downloadHandler.text);
            }
        }

        public void ReceiveMessage(DEThemeEvent deEvent)
        {
            ApplyTheme(deEvent.DETheme);
        }

        public void ApplyTheme(SODefinitions.Themes.DETheme deTheme)
        {
            // Of the theme, only the default background color is used here.
            backgroundImage.color = deTheme.DefaultBg;
        }
    }
}
