using System;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Program.Chronolog
{
    /// <summary>
    /// A button on the journal page that writes an entry when clicked (once).
    /// </summary>
    public class JournalWriteButtonController : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private TMP_Text buttonText;

        public async UniTask SetupButton(Func<UniTask> onClick, string buttonTitleLocKey)
        {
            // The button disables itself before starting onClick, so a click writes only once.
            // Nothing here turns it back on. Calling SetupButton again adds a second listener.
            button.onClick.AddListener(() =>
            {
                button.interactable = false;
                onClick().Forget();
            });
            // The label is set only after localization finishes, so the button keeps its previous
            // text until then.
            buttonText.text = await LocalizationUtils.GetLocalizedChronologString(buttonTitleLocKey);
        }
    }
}
