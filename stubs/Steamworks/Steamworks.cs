// Stand-in for Steamworks.NET: the Steam client is not running, so every call fails softly (false, zero, empty) and callbacks never fire.
using System;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultNone = 0,
        k_EResultOK = 1,
        k_EResultFail = 2
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public override string ToString() => m_AppId.ToString();
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public override string ToString() => m_SteamID.ToString();
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public static class SteamAPI
    {
        public static void RunCallbacks() { }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() => default;
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => default;
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => "";
    }

    public static class SteamUserStats
    {
        public static SteamAPICall_t RequestUserStats(CSteamID steamIDUser) => default;
        /// <summary>
        /// These calls report nothing and fail every time here, whereas Steamworks.NET answers from
        /// the running client.
        /// </summary>
        public static uint GetNumAchievements() => 0;
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }
        public static bool SetAchievement(string pchName) => false;
        public static bool ClearAchievement(string pchName) => false;
        public static bool StoreStats() => false;
    }

    /// <summary>A registered Steam callback; with no client running it is never called.</summary>
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate func;

        private Callback(DispatchDelegate func) { this.func = func; }

        /// <summary>
        /// Nothing is registered, so func is never called, whereas Steamworks.NET hooks it into
        /// callback dispatch.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);

        public void Dispose() { func = null; }
    }
}
