using UnityEngine;

/// <summary>
/// Sits on the main camera and follows the player in LateUpdate, keeping the camera's own z.
/// Guides and boss reveals set IsStopFollow while they move the camera themselves and clear it to
/// hand the camera back.
/// </summary>
public class CameraManager : MonoBehaviour
{
    public static CameraManager instance;

    [Header("跟随速度")]
    [SerializeField] private float followSpeed = 8f;

    /// <summary>
    /// While true the camera stays where it is, or wherever a tween moves it.
    /// </summary>
    [HideInInspector]
    public bool IsStopFollow;

    private Transform target;

    private void Awake()
    {
        // The camera of the current scene; a scene change brings its own camera.
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void LateUpdate()
    {
        if (IsStopFollow)
        {
            return;
        }
        if (target == null)
        {
            PlayerManager player = FindObjectOfType<PlayerManager>();
            if (player == null)
            {
                return;
            }
            target = player.transform;
        }
        Vector3 current = transform.position;
        Vector3 goal = new Vector3(target.position.x, target.position.y, current.z);
        // Eases towards the target each frame; a large step lands on it instead of overshooting.
        float t = Mathf.Clamp01(followSpeed * Time.deltaTime);
        transform.position = current + (goal - current) * t;
    }
}
