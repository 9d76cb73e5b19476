// Stand-in for Steamworks.NET's SteamManager component: the Steam client is not running, so it never initializes.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => false;
}
