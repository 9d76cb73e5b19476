/*
 * Wraps Steam achievements in a scene-persistent singleton MonoBehaviour. Once Steam is
 * initialized, Start registers a UserStatsReceived callback. Update sends a single stats request
 * and then pumps Steam callbacks every frame until stats are ready. Readiness is set either by a
 * successful callback for this app or by Steam reporting a nonzero achievement count. Public
 * queries and changes do nothing, or return false, until that flag is set.
 */
using Steam;
using Steamworks;
using UnityEngine;

/// <summary>
/// Steam achievements: unlock, reset, and check by API name.
/// </summary>
public class SteamAchievementService : MonoBehaviour
{
    private static SteamAchievementService instance;
    public static SteamAchievementService Instance => instance;

    /// <summary>
    /// statsRequested ensures RequestUserStats is sent only once; statsReady gates every public
    /// operation.
    /// </summary>
    private bool statsRequested;
    private bool statsReady;

    // Steam callback handle kept alive for the lifetime of this object
    private Callback<UserStatsReceived_t> userStatsReceived;

    private void Awake()
    {
        // A later duplicate destroys its own GameObject, so the first instance remains the one
        // reachable through Instance.
        if (instance && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("[SteamAchievementService] Steam is not initialized.");
            return;
        }

        // Diagnostic: verify the running Steam context is our app
        var liveAppId = SteamUtils.GetAppID();
        Debug.Log($"[SteamAchievementService] SteamAPI running with AppID = {liveAppId.m_AppId} (expected YOUR_STEAM_APP_ID).");

        // Register callback so we find out if/when stats arrive
        userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
    }

    private void OnDestroy()
    {
        // Explicitly dispose to avoid the dispose log
        userStatsReceived?.Dispose();
    }

    private void Update()
    {
        // Once stats are ready, Update does no Steam work at all.
        if (statsReady || !SteamManager.Initialized)
            return;

        if (!statsRequested)
        {
            SteamUserStats.RequestUserStats(SteamUser.GetSteamID());
            statsRequested = true;
        }

        // Dispatches pending Steam callbacks, which is how OnUserStatsReceived gets invoked.
        SteamAPI.RunCallbacks();

        // A nonzero achievement count means the schema is loaded, so readiness is set even if the
        // callback never arrives.
        if (SteamUserStats.GetNumAchievements() > 0)
        {
            statsReady = true;
            Debug.Log($"[SteamAchievementService] Stats ready. {SteamUserStats.GetNumAchievements()} achievements loaded.");
        }
    }

    private void OnUserStatsReceived(UserStatsReceived_t callback)
    {
        // Only react to our app
        if (callback.m_nGameID != SteamUtils.GetAppID().m_AppId)
            return;

        // On failure, statsReady stays false and statsRequested stays true, so Update keeps
        // pumping callbacks without sending another request.
        if (callback.m_eResult != EResult.k_EResultOK)
        {
            Debug.LogWarning($"[SteamAchievementService] UserStatsReceived failed: {callback.m_eResult}");
            return;
        }

        statsReady = true;
        Debug.Log($"[SteamAchievementService] Stats received via callback. {SteamUserStats.GetNumAchievements()} achievements loaded.");
    }

    /// <summary>
    /// Checks whether an achievement is unlocked.
    /// </summary>
    public bool IsAchievementUnlocked(string achievementApiName)
    {
        if (!statsReady)
            return false;

        // Returns false when stats are not loaded, when Steam rejects the name, or when the
        // achievement is still locked; callers cannot tell these cases apart.
        return SteamUserStats.GetAchievement(achievementApiName, out bool achieved) && achieved;
    }

    /// <summary>
    /// Unlocks an achievement.
    /// </summary>
    public void UnlockAchievement(string achievementApiName)
    {
        if (!EnsureReady())
            return;

        // SetAchievement only changes the local state; StoreStats uploads it. Both results are
        // logged but not returned to the caller.
        bool setOk = SteamUserStats.SetAchievement(achievementApiName);
        bool storeOk = SteamUserStats.StoreStats();

        Debug.Log($"[SteamAchievementService] Unlock '{achievementApiName}' -> SetAchievement={setOk}, StoreStats={storeOk}");
    }

    /// <summary>
    /// Resets an achievement.
    /// </summary>
    public void ResetAchievement(string achievementApiName)
    {
        if (!EnsureReady())
            return;

        // Clears the achievement locally, then StoreStats uploads the cleared state in the same
        // way as an unlock.
        bool clearOk = SteamUserStats.ClearAchievement(achievementApiName);
        bool storeOk = SteamUserStats.StoreStats();

        Debug.Log($"[SteamAchievementService] Reset '{achievementApiName}' -> ClearAchievement={clearOk}, StoreStats={storeOk}");
    }

    /// <summary>
    /// Returns true if Steam is running and achievement stats are loaded.
    /// </summary>
    private bool EnsureReady()
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("[SteamAchievementService] Steam is not initialized.");
            return false;
        }

        if (!statsReady)
        {
            Debug.LogWarning("[SteamAchievementService] Achievement stats not loaded yet. Operation ignored.");
            return false;
        }

        return true;
    }

    //Tests

    private void IsAchievementUnlockedTest(string achievementApiName)
    {
        bool unlocked = IsAchievementUnlocked(achievementApiName);
        Debug.Log($"[SteamAchievementService] {achievementApiName} unlocked: {unlocked}");
    }

    private void UnlockAchievementTest(string achievementApiName) => UnlockAchievement(achievementApiName);
    private void ResetAchievementTest(string achievementApiName) => ResetAchievement(achievementApiName);
}
