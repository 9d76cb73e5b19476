// Stand-in for TinyGiantStudio Modular 3D Text: the text it would build into 3D letters, kept as plain state.
using UnityEngine;

namespace TinyGiantStudio.Text
{
    public class Modular3DText : MonoBehaviour
    {
        [SerializeField] private string text = "";

        public string Text { get => text; set => text = value ?? ""; }

        public void UpdateText(string newText) => Text = newText;
    }
}
