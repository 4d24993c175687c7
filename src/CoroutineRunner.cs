/*
 * Creates on first access a scene-persistent host for starting coroutines; if that object is
 * destroyed, the next access builds a new one.
 */
using UnityEngine;

public class CoroutineRunner : MonoBehaviour
{
    private static CoroutineRunner _instance;

    public static CoroutineRunner Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject runnerObj = new GameObject("CoroutineRunner");
                DontDestroyOnLoad(runnerObj);
                _instance = runnerObj.AddComponent<CoroutineRunner>();
            }
            return _instance;
        }
    }
}
