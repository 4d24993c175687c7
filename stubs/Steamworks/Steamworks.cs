// Stand-in for Steamworks.NET (Steamworks namespace) and the global SteamManager script.
// What it does: reports that Steam is not available - no Steam client runs here. SteamManager.Initialized
// is false; SteamRemoteStorage has no files (FileExists false, GetFileSize 0, FileRead 0 bytes,
// FileWrite false); SteamUserStats unlocks nothing (false); SteamFriends.ActivateGameOverlayToStore logs
// that there is no overlay.
// What it does not do: no Steam API, cloud storage, overlay, achievements or callbacks.
using UnityEngine;

/// <summary>The scene script that would start the Steam API. Steam never initializes here.</summary>
public class SteamManager : MonoBehaviour
{
    /// <summary>Always false: no Steam client is running.</summary>
    public static bool Initialized => false;
}

namespace Steamworks
{
    /// <summary>A Steam application id.</summary>
    public struct AppId_t
    {
        internal uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public enum EOverlayToStoreFlag
    {
        k_EOverlayToStoreFlag_None = 0,
    }

    /// <summary>Steam achievements API: nothing is unlocked here, every call answers false.</summary>
    public static class SteamUserStats
    {
        public static bool SetAchievement(string pchName) => false;
        public static bool StoreStats() => false;
    }

    /// <summary>Steam friends/overlay API: no overlay exists here.</summary>
    public static class SteamFriends
    {
        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
        {
            Debug.Log("Steam is not available: store overlay for app " + nAppID.m_AppId + " not opened.");
        }
    }

    /// <summary>Steam cloud storage: not available, so it holds no files and writes none.</summary>
    public static class SteamRemoteStorage
    {
        public static bool FileExists(string pchFile)
        {
            return false;
        }

        public static int GetFileSize(string pchFile)
        {
            return 0;
        }

        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            return 0;
        }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            return false;
        }
    }
}
