// Stand-in for UnityEngine.Camera (Unity engine, rendering).
// Nothing is drawn. A camera is taken as orthographic (a 2D game), looking down its +z axis from its
// transform, filling the whole screen (Screen.width x Screen.height). It does the projection maths:
// world <-> viewport <-> screen. Camera.main is the first active, enabled camera whose GameObject is
// tagged "MainCamera"; where no camera carries the tag (a scene built by the host or a test), it is the
// first active, enabled camera, and null when there is none. No perspective, culling, render targets
// or rects.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_OrthographicSize = 5f;

        /// <summary>The first enabled camera tagged "MainCamera" in an active GameObject, else the first
        /// enabled camera, else null.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera cam in FindObjectsOfType<Camera>())
                {
                    if (!cam.isActiveAndEnabled)
                        continue;
                    if (cam.gameObject.CompareTag("MainCamera"))
                        return cam;
                    if (first == null)
                        first = cam;
                }
                return first;
            }
        }

        /// <summary>Half the height of the view, in world units.</summary>
        public float orthographicSize
        {
            get => m_OrthographicSize;
            set => m_OrthographicSize = value;
        }

        /// <summary>Width over height of the view: the screen's.</summary>
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        /// <summary>x, y in 0..1 across the view (0,0 bottom-left); z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = m_OrthographicSize * 2f;
            float w = h * aspect;
            return new Vector3(local.x / w + 0.5f, local.y / h + 0.5f, local.z);
        }

        /// <summary>Viewport 0..1 to screen pixels; z is kept.</summary>
        public Vector3 ViewportToScreenPoint(Vector3 position) =>
            new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);

        internal Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);

        /// <summary>Viewport point to world, z being the distance in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = m_OrthographicSize * 2f;
            float w = h * aspect;
            Vector3 local = new Vector3((position.x - 0.5f) * w, (position.y - 0.5f) * h, position.z);
            return transform.position + transform.rotation * local;
        }

        internal Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        internal Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        /// <summary>The direction the camera looks (its +z), in world space.</summary>
        internal Vector3 forwardDirection => transform.rotation * Vector3.forward;
    }

    /// <summary>Lets a UI element accept or reject a raycast at a screen point.</summary>
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    // Stand-in for UnityEngine.Canvas: holds its render mode and camera. There is no batching or
    // drawing; ForceUpdateCanvases has no pending geometry to flush here.
    public class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_Camera;

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set => m_RenderMode = value;
        }

        public Camera worldCamera
        {
            get => m_Camera;
            set => m_Camera = value;
        }

        /// <summary>Unity rebuilds canvas geometry here; with nothing drawn there is nothing to rebuild.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    // Stand-in for UnityEngine.CanvasGroup: keeps alpha, interactable and blocksRaycasts for the UI
    // stand-ins to read.
    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }
    }

    // Stand-in for UnityEngine.CanvasRenderer: a marker component (UI objects are built with it); it
    // holds no mesh.
    public class CanvasRenderer : Component
    {
    }
}
