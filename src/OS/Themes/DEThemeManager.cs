using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using SODefinitions.Themes;
using Settings;
using UnityEngine;
using UnityEngine.Serialization;

namespace OS.Themes
{
  /// <summary>
  /// The idea of this class is to manage themes and their sub-components.
  /// </summary>
  public class DEThemeManager : SceneBootstrappable
  {
    /// <summary>
    /// Set by the first instance to wake. Duplicates leave it unchanged.
    /// </summary>
    public static DEThemeManager Instance;

    [SerializeField] 
    private List<DEThemeMetadata>  themes;
    EnumDESetting<DEThemeId> currentTheme;

    public override DESceneType[] GetTargetScenes()
    {
      return new DESceneType[]
      {
        default(DESceneType)
      };
    }
    
    public override UniTask Initialize()
    {
      return UniTask.CompletedTask;
    }

    private void Awake()
    {
      // A second instance destroys its own GameObject but still runs the broadcast below.
      if (Instance && Instance != this)
      {
        Destroy(gameObject);
      }
      else
      {
        Instance = this;
      }

      // Every Awake broadcasts the current theme so subscribers receive initial colours.
      DEThemeObserver.Instance.SendMessage(new DEThemeEvent(GetTheme()));
    }

    /// <summary>
    /// Provides reference to the current DESO that represents applied theme.
    /// </summary>
    public DETheme GetTheme()
    {
      var currentUser = Progress.SaveDataManager.Instance.GetCurrentUserOverridingGuppy();
      // The setting is fetched once and cached. A user change does not refresh it unless SetTheme
      // with a setting replaces it.
      currentTheme ??= DESettingsProvider.GetSettingFromKey<DEThemeId>(DESettingKey.CurrentDETheme, currentUser) as EnumDESetting<DEThemeId>;
            
      return themes.FirstOrDefault(metadata => metadata.themeIdId == currentTheme.GetValue()).deThemeScriptableObject;
    }
    
    /// <summary>
    /// Provides reference to the current DESO based on DEThemeId.
    /// </summary>
    public DETheme GetThemeById(DEThemeId deThemeId)
    {
      return themes.FirstOrDefault(metadata => metadata.themeIdId == deThemeId).deThemeScriptableObject;
    }

    /// <summary>
    /// Sets new theme. Accepting themeIDs containing the last theme so that the colors still remain consistent, just
    /// changed to the new ones.
    /// </summary>
    /// <param name="themeId">DEThemeId in integer value</param>
    public async UniTask SetTheme(DEThemeId themeId)
    {
      // An id with no matching theme asset is rejected before anything is saved or broadcast.
      var selectedTheme = themes.FirstOrDefault(metadata => metadata.themeIdId == themeId);
      // ReSharper disable once Unity.NoNullPropagation
      if (!selectedTheme.deThemeScriptableObject)
      {
        Debug.LogWarning("DEThemeManager - Error: Received an invalid themeId");
        return;
      }

      // The new value is stored before subscribers are told, so anything reading GetTheme during
      // the event sees the new theme.
      await currentTheme.SetNewValue(themeId);
      DEThemeObserver.Instance.SendMessage(new DEThemeEvent(selectedTheme.deThemeScriptableObject));
    }
    
    
    /// <summary>
    /// Sets new theme. Accepting themeIDs containing the last theme so that the colors still remain consistent, just
    /// changed to the new ones.
    /// </summary>
    /// <param name="theme">DEThemeId</param>
    public void SetTheme(EnumDESetting<DEThemeId> theme)
    {
      var selectedTheme = themes.FirstOrDefault(metadata => metadata.themeIdId == theme.GetValue());
      // ReSharper disable once Unity.NoNullPropagation
      if (!selectedTheme.deThemeScriptableObject)
      {
        Debug.LogWarning("DEThemeManager - Error: Received an invalid themeId");
        return;
      }

      // Re-fetches the setting for the given user so the cached currentTheme follows that user.
      currentTheme = DESettingsProvider.GetSettingFromKey<DEThemeId>(DESettingKey.CurrentDETheme, theme.SettingUser) as EnumDESetting<DEThemeId>;
      // Not awaited: the event is sent without waiting for the value to be stored.
      currentTheme?.SetNewValue(theme.GetValue());
      DEThemeObserver.Instance.SendMessage(new DEThemeEvent(selectedTheme.deThemeScriptableObject));
    }
  }
}
