using System.Threading;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Program.Terminal
{
    /// <summary>
    /// Manages the output and prompt text items.
    /// </summary>
    /// 
    // This class is a MonoBehaviour that is placed in the scroll view of the Terminal prefab as an "output block"
    // ConfigureOutput sets up the command prompt and output text of the instantiated output block
    public class TerminalOutputController : MonoBehaviour
    {
        [SerializeField] private TMP_Text outputText;
        [SerializeField] private TMP_Text promptText;
        [SerializeField] private TMP_Text outputOverflowText;

        [SerializeField] private VerticalLayoutGroup verticalLayoutGroup;

        [SerializeField] private bool isTerminalColorCoded;
        [SerializeField] private Color baseColor;
        [SerializeField] private Color paramColor;
        [SerializeField] private Color cmdColor;
        
        private LayoutElement parentLayoutElement;
        private CancellationToken destroyToken;

        private void Awake()
        {
            parentLayoutElement = GetComponent<LayoutElement>();
            destroyToken = this.GetCancellationTokenOnDestroy();
        }

        // This is how we actually populate the command prompt and the output text
        public async UniTask ConfigureOutput(string output, string prompt = "")
        {
            // An empty prompt keeps the current one, which is how UpdateOutput swaps only the
            // output.
            if (prompt != "") promptText.text = prompt;

            outputText.text = isTerminalColorCoded ? ApplyColorCoding(output) : output;

            // Waits until the end of the frame before forcing the mesh. If the block is destroyed
            // meanwhile, the token cancels the wait and the rest never runs.
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate, destroyToken);
            // Force the text to generate its mesh
            outputText.ForceMeshUpdate();

            // A second frame lets the layout settle so the line count reflects the final width.
            await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate, destroyToken);
            if (!this || !outputText) return;
            AdjustHeightToContent();
        }

        // Method to apply color coding
        private string ApplyColorCoding(string input)
        {
            // Convert colors to hex strings
            string baseHex = ColorUtility.ToHtmlStringRGB(baseColor);
            string paramHex = ColorUtility.ToHtmlStringRGB(paramColor);
            string cmdHex = ColorUtility.ToHtmlStringRGB(cmdColor);

            // Replace <param> and </param> tags with appropriate color tags
            input = input.Replace("<param>", $"</color><color=#{paramHex}>");
            input = input.Replace("</param>", $"</color><color=#{baseHex}>");

            // Replace <cmd> and </cmd> tags with appropriate color tags
            input = input.Replace("<cmd>", $"</color><color=#{cmdHex}>");
            input = input.Replace("</cmd>", $"</color><color=#{baseHex}>");

            // Apply base color
            return $"<color=#{baseHex}>{input}</color>";
        }

        // Replaces the output text, keeping the current prompt
        public async UniTask UpdateOutput(string updatedOutput)
        {
            await ConfigureOutput(updatedOutput);
        }

        // This method is used to make sure each instantiated output block is the right height
        // For the scroll view to work correctly
        private void AdjustHeightToContent()
        {
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(verticalLayoutGroup.GetComponent<RectTransform>());

            int lineCount = GetLineCount();
            // Uses a fixed 32 units per line regardless of font size, so 3 lines give a preferred
            // height of 96.
            int newHeight = lineCount * 32;
            parentLayoutElement.preferredHeight = newHeight;

            // Rebuilt after the height change so the scroll view sees the new size this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }

        private int GetLineCount()
        {
            if (!outputText) return 0;
            TMP_TextInfo textInfo = outputText.GetTextInfo(outputText.text);
            return textInfo.lineCount;
        }
    }
}
