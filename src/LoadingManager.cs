/*
 * Runs in the loading scene: it raises the loading flag on start, loads the queued target scene a
 * frame later, and lowers the flag once this scene is replaced.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 加载场景：LoadingScene 的场景脚本。AppData.LoadingScene 记下目标场景后切到这里，
/// 这里再加载 AppData.nextLoadingScene；加载期间 isLoadingScene 保持为 true。
/// </summary>
public class LoadingManager : MonoBehaviour
{
    void Start()
    {
        AppData.isLoadingScene = true;
        StartCoroutine(LoadNextScene());
    }

    IEnumerator LoadNextScene()
    {
        // 等一帧，让加载画面先显示出来
        yield return null;
        // The enum value's name is the scene name, so it must match a scene in the build settings.
        SceneManager.LoadScene(AppData.nextLoadingScene.ToString());
    }

    void OnDestroy()
    {
        // 目标场景加载完成、本场景卸载时结束加载状态
        AppData.isLoadingScene = false;
    }
}
