/*
 * A demo-only wishlist button. It hides itself outside the demo or in the web build, and shakes
 * every two seconds. It opens the game's store page in the Steam overlay, or through a Steam or
 * web link when Steam is not initialized, and then records wishlist guide progress.
 */
using DG.Tweening;
using Steamworks;
using UnityEngine;

/// <summary>
/// 打开链接
/// </summary>
public class SteamAddToWhishlist : MonoBehaviour
{
    void Awake()
    {
        if (!AppData.isDemo || AppData.isWebGame)
        {
            gameObject.SetActive(false);
        }
    }

    void Start()
    {
        // ScaleButton is called by name, so renaming it silently stops the shake; the first call
        // comes after 1 second.
        InvokeRepeating("ScaleButton", 1f, 2f);
    }
    
    // Update is called once per frame
    void Update()
    {
        
    }

    public static void AddToWishlistStatic()
    {
        int appId = 0;
        
        if (SteamManager.Initialized)
        {
            SteamFriends.ActivateGameOverlayToStore(new AppId_t((uint)appId), EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
        }
        else
        {
            try
            {
                // If opening the steam link throws, the web store page is opened instead.
                Application.OpenURL($"steam://store/{appId}");
            }
            catch
            {
                Application.OpenURL($"https://store.steampowered.com/app/{appId}");
            }
        }
        
        // Progress is recorded whichever path opened the store.
        GuideTaskManager.UpdateProgress(GuideTaskType.AddToWishlist,0,1);
    }

    public void AddToWishlist()
    {
        AddToWishlistStatic();
    }

    
    private void ScaleButton()
    {
        transform.GetComponent<RectTransform>().DOShakePosition(0.5f, new Vector3(10, 0, 0), 10, 90f, false);
    }
}
