using UnityEngine;

/// <summary>
/// Scene singleton for UI panels and scene managers. Unlike Singleton, it never creates an
/// instance and never destroys a second one: a scene may hold several components of the same
/// type (the difficulty rows of the level select, for example), and the first one registered
/// stays Instance while it lives.
/// </summary>
public class UISingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    /// <summary>
    /// Panels are often inactive until opened, so their Awake has not run when another script
    /// first asks for them. In that case the scene is searched, inactive objects included. A
    /// destroyed instance (for example after a scene load) compares equal to null and is looked
    /// up again. Null when the scene has none.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>(true);
            }
            return _instance;
        }
    }

    /// <summary>
    /// Registers this component unless another live instance is already registered. Overrides
    /// must call base.Awake first so Instance is set before anything below reads it.
    /// </summary>
    protected virtual void Awake()
    {
        if (_instance == null)
        {
            _instance = this as T;
        }
    }
}
