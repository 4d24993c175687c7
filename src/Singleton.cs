/*
 * Generic MonoBehaviour singleton. Instance returns the cached component; otherwise it finds one
 * in the scene or creates a new GameObject for it. Awake claims the slot for the first instance
 * and destroys the GameObject of any later duplicate, while OnDestroy clears the slot for
 * non-persistent instances. Once application quit begins, Instance returns null.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;
    private static object _lock = new object();
    /// <summary>
    /// These fields are static per closed type T, so each singleton type has its own instance, lock
    /// and quitting flag.
    /// </summary>
    private static bool _applicationIsQuitting = false;

    [SerializeField]
    private bool persistAcrossScenes = false; // 是否跨场景保留

    /// <summary>
    /// 获取实例
    /// </summary>
    public static T Instance
    {
        get
        {
            if (_applicationIsQuitting) // 如果应用正在退出
            {
                Debug.LogWarning($"[Singleton] Instance '{typeof(T)}' already destroyed on application quit.");
                return null;
            }

            lock (_lock) // 确保线程安全
            {
                if (_instance == null)
                {
                    // 尝试查找现有实例
                    _instance = FindObjectOfType<T>();

                    // An auto-created instance has persistAcrossScenes at its default of false, so
                    // it is not kept across scenes.
                    if (_instance == null) // 如果没有则自动创建
                    {
                        var singletonGameObject = new GameObject("[Singleton] " + typeof(T).Name);
                        _instance = singletonGameObject.AddComponent<T>();
                    }
                    else
                    {
                        // 如果设置了跨场景保留，则标记为 DontDestroyOnLoad
                        var singletonInstance = _instance as Singleton<T>;
                        if (singletonInstance != null && singletonInstance.persistAcrossScenes)
                        {
                            // Only a found instance with the flag set is marked here; Awake does
                            // the same for the first instance it sees.
                            DontDestroyOnLoad(singletonInstance.gameObject);
                        }
                    }
                }
                return _instance;
            }
        }
    }

    /// <summary>
    /// A duplicate's whole GameObject is destroyed, not just this component.
    /// </summary>
    protected virtual void Awake()
    {
        if (_instance == null)
        {
            _instance = this as T;

            // 如果启用了跨场景保留
            if (persistAcrossScenes)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
        else if (_instance != this)
        {
            // 如果已经存在一个实例并且不是当前实例，则销毁当前实例
            Destroy(gameObject);
        }
    }
    
    protected virtual void OnDestroy()
    {
        // A non-persistent singleton's destruction, including a scene unload, clears the cached
        // instance so that the next access finds or creates a new one.
        if (!persistAcrossScenes && _instance == this)
        {
            _instance = null;
        }
    }

    private void OnApplicationQuit()
    {
        _applicationIsQuitting = true; // 标记应用即将退出
    }
}
