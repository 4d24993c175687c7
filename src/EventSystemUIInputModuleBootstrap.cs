/*
 * Makes sure the active EventSystem drives UI through the Input System's UI module instead of the
 * legacy standalone module. It runs once after the first scene loads and again after every later
 * scene load, and Configure can also be called directly for any EventSystem.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;

public static class EventSystemUIInputModuleBootstrap
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    private static void AfterSceneLoad()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        Configure(EventSystem.current);
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Configure(EventSystem.current);
    }

    public static void Configure(EventSystem eventSystem)
    {
        if (eventSystem == null)
        {
            return;
        }

        var legacyModule = eventSystem.GetComponent<StandaloneInputModule>();
        if (legacyModule != null)
        {
            Object.Destroy(legacyModule);
        }

        var uiInputModule = eventSystem.GetComponent<InputSystemUIInputModule>();
        if (uiInputModule == null)
        {
            uiInputModule = eventSystem.gameObject.AddComponent<InputSystemUIInputModule>();
        }

        // Default actions are assigned only when the asset or the point action is missing, so a
        // module already set up in the scene keeps its own bindings.
        if (uiInputModule.actionsAsset == null || uiInputModule.point == null)
        {
            uiInputModule.AssignDefaultActions();
        }

        uiInputModule.enabled = true;
        uiInputModule.deselectOnBackgroundClick = true;
    }
}
