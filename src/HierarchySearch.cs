/*
 * Finds the first component of type T in the active scene, including ones on inactive objects, by
 * walking each root's hierarchy depth first, parent before children. Objects in other loaded
 * scenes are not searched.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public static class HierarchySearch
{
    public static T FindInActiveObjectByType<T>() where T : Component
    {
        try
        {
            // 获取当前场景对象
            Scene activeScene = SceneManager.GetActiveScene();

            // 遍历场景中的所有根物体
            GameObject[] rootObjects = activeScene.GetRootGameObjects();
            foreach (GameObject rootObj in rootObjects)
            {
                if (rootObj == null) continue;

                // 递归搜索所有子物体
                T result = FindInChildren<T>(rootObj.transform);
                if (result != null)
                {
                    return result;
                }
            }
        }
        catch (System.Exception e)
        {
            // Any exception is logged as a warning and turned into a null result instead of
            // propagating.
            Debug.LogWarning($"[HierarchySearch] FindInActiveObjectByType<{typeof(T).Name}> caught exception: {e.Message}");
        }

        return null;
    }

    // 递归搜索组件
    private static T FindInChildren<T>(Transform parent) where T : Component
    {
        if (parent == null) return null;

        // 检查当前父物体是否有指定组件
        T component = parent.GetComponent<T>();
        if (component != null)
        {
            return component;
        }

        // 递归搜索所有子物体
        foreach (Transform child in parent)
        {
            if (child == null) continue;

            // Recursion depth equals the hierarchy depth; the first match found in a subtree ends
            // the whole search.
            T result = FindInChildren<T>(child);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }
}
