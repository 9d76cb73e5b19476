/*
 * Shows a localized start text, then applies a glitch effect and swaps to a localized end text,
 * once for each startTextLocId as recorded by CavePersistenceRepository. On later loads the
 * component jumps straight to the end text. When forceReloadWebsurfer is set, open browser windows
 * are refreshed half a second after the swap.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Utils;
using Windows;
using TMPro;
using System.Linq;
using Program.WebSurfer;
using Progress.SaveData;
using Cinemachine.Utility;
using UnityEngine.Serialization;

namespace OS.UI
{
  public class GlitchyText : MonoBehaviour
  {
    [SerializeField]
    private TMP_Text tmpText;
    [SerializeField]
    private TMPTextGlitchController glitchController;
    [SerializeField] private string startTextLocId;
    [SerializeField] private string endTextLocId;
    [SerializeField] private float initialDelay = 3f;
    [SerializeField] private float glitchDuration = 1f;
    [SerializeField] private bool forceReloadWebsurfer;

    private void Start()
    {
      // Falls back to a glitch controller on the same object when none was assigned in the
      // inspector.
      if (!glitchController)
      {
        glitchController = GetComponent<TMPTextGlitchController>();
      }

      PlayGlitchSequence().Forget();

    }

    private async UniTask PlayGlitchSequence()
    {
      // Fetched first because both the already-played path and the full sequence end on this text.
      var endText = await endTextLocId.GetLocalizedWebSurferString();
      
      // Check if this glitch has already been played
      
      if (CavePersistenceRepository.Instance.GetHasGlitchyTextPlayed(startTextLocId))
      {
        // Already played: skip both delays and make sure no glitch preset is left on the text.
        tmpText.text = endText;
        glitchController.RemoveGlitchPreset();
        return;
      }
      var startText = await startTextLocId.GetLocalizedWebSurferString();

      // Set start text and wait
      tmpText.text = startText;
      // Example: with the defaults of 3 and 1, the start text shows for three seconds and the
      // glitch for one second, so the end text appears four seconds after the start text is set.
      await UniTask.Delay(TimeSpan.FromSeconds(initialDelay));

      // Apply glitch effect
      glitchController.ApplyGlitchPreset();
      await UniTask.Delay(TimeSpan.FromSeconds(glitchDuration));

      // Set end text and remove glitch
      tmpText.text = endText;
      glitchController.RemoveGlitchPreset();
      
      // Mark glitch as played
      CavePersistenceRepository.Instance.SetHasGlitchyTextPlayed(startTextLocId);

      await UniTask.Delay(TimeSpan.FromSeconds(.5f));
      if (forceReloadWebsurfer)
      {
        // Finds every open browser window and refreshes the WebSurferController on each one.
        var browserWindows = DEWindowManager.Instance.GetAllWindowsOfSoftware(Program.DESoftwareType.Browser);
        var webSurfers = browserWindows.Select(window => window.GetComponent<WebSurferController>());

        foreach (var webSurfer in webSurfers)
        {        
          webSurfer.BrowserRefresh();
        }
      }
    }
  }
}
