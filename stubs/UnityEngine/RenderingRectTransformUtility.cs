// Stand-in for UnityEngine.RectTransformUtility (Unity engine, UI module).
// Maps screen points onto a RectTransform's plane and back. With no camera (a Screen Space - Overlay
// canvas) screen space is world space: the point is cast along +z onto the rect's plane. With a camera
// the camera's orthographic projection (see Camera) is used. No pixel snapping, no perspective.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>The world point where the screen point's ray meets the rect's plane; false if it does not.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin, dir;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
                dir = Vector3.forward;
            }
            else
            {
                origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
                dir = cam.forwardDirection;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(dir, normal);
            if (Mathf.Abs(denom) < 1e-6f)
                return false;
            float enter = Vector3.Dot(rect.position - origin, normal) / denom;
            if (enter < 0f)
                return false;
            worldPoint = origin + dir * enter;
            return true;
        }

        /// <summary>The screen point in the rect's local space (the space of rect.rect); false if its ray misses the rect's plane.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world))
                return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            RectangleContainsScreenPoint(rect, screenPoint, null);

        /// <summary>True when the screen point falls inside rect.rect.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local))
                return false;
            return rect.rect.Contains(local);
        }

        /// <summary>Screen position of a world point: the point itself without a camera, else the camera's projection.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
                return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }
    }
}
