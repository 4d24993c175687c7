using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Edge-of-screen arrows that point at off-screen goals: magnets, mine carts and the exit
/// teleport. Each target gets one indicator made from the prefab of its kind; the indicator hides
/// while its target is on screen and otherwise sits on the screen border facing it. A child named
/// "Arrow" is turned towards the target so the icon itself stays upright.
/// </summary>
public class TargetIndicatorManager : MonoBehaviour
{
    private class Indicator
    {
        public Transform target;
        public GameObject view;
        public Transform arrow;
    }

    [Header("指示器容器")]
    [SerializeField] private RectTransform content;

    [Header("磁铁指示器")]
    [SerializeField] private GameObject magnetPrefab;
    [Header("矿车指示器")]
    [SerializeField] private GameObject mineCarPrefab;
    [Header("传送门指示器")]
    [SerializeField] private GameObject teleportPrefab;

    /// <summary>
    /// Distance kept from the screen border, as a fraction of the screen (0.05 = 5%).
    /// </summary>
    [Header("离屏幕边缘的距离（屏幕比例）")]
    [SerializeField] private float edgeMargin = 0.05f;

    private readonly List<Indicator> indicators = new List<Indicator>();

    public void AddIndicatorMagnet(Transform target)
    {
        AddIndicator(target, magnetPrefab);
    }

    public void AddIndicatorMineCar(Transform target)
    {
        AddIndicator(target, mineCarPrefab);
    }

    public void AddIndicatorTeleport(Transform target)
    {
        AddIndicator(target, teleportPrefab);
    }

    /// <summary>
    /// Drops the indicator of a target that was picked up or used.
    /// </summary>
    public void RemoveIndicator(Transform target)
    {
        for (int i = indicators.Count - 1; i >= 0; i--)
        {
            if (indicators[i].target == target)
            {
                DestroyIndicator(i);
            }
        }
    }

    public void RemoveAllIndicator()
    {
        for (int i = indicators.Count - 1; i >= 0; i--)
        {
            DestroyIndicator(i);
        }
    }

    /// <summary>
    /// A target already tracked keeps its single indicator.
    /// </summary>
    private void AddIndicator(Transform target, GameObject prefab)
    {
        foreach (Indicator item in indicators)
        {
            if (item.target == target)
            {
                return;
            }
        }
        Indicator indicator = new Indicator { target = target };
        if (prefab != null)
        {
            Transform parent = content != null ? content : transform;
            indicator.view = Instantiate(prefab, parent);
            indicator.view.SetActive(false);
            Transform arrow = indicator.view.transform.Find("Arrow");
            indicator.arrow = arrow != null ? arrow : indicator.view.transform;
        }
        indicators.Add(indicator);
    }

    private void DestroyIndicator(int index)
    {
        Indicator indicator = indicators[index];
        indicators.RemoveAt(index);
        if (indicator.view != null)
        {
            Destroy(indicator.view);
        }
    }

    /// <summary>
    /// Runs after the camera has followed the player, so the arrows match this frame's view.
    /// </summary>
    private void LateUpdate()
    {
        Camera cam = Camera.main;
        for (int i = indicators.Count - 1; i >= 0; i--)
        {
            Indicator indicator = indicators[i];
            // A destroyed target (a used cart) takes its indicator with it.
            if (indicator.target == null)
            {
                DestroyIndicator(i);
                continue;
            }
            if (indicator.view == null || cam == null)
            {
                continue;
            }
            UpdateIndicator(indicator, cam);
        }
    }

    private void UpdateIndicator(Indicator indicator, Camera cam)
    {
        // A pooled target that went back to its pool is not shown, but keeps its indicator until
        // it is removed.
        if (!indicator.target.gameObject.activeInHierarchy)
        {
            indicator.view.SetActive(false);
            return;
        }
        Vector3 viewport = cam.WorldToViewportPoint(indicator.target.position);
        bool onScreen = viewport.x >= 0f && viewport.x <= 1f && viewport.y >= 0f && viewport.y <= 1f;
        indicator.view.SetActive(!onScreen);
        if (onScreen)
        {
            return;
        }

        Vector2 dir = new Vector2(viewport.x - 0.5f, viewport.y - 0.5f);
        float max = Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
        // Scales the direction until it touches the border square, minus the margin.
        Vector2 edge = dir / max * (0.5f - edgeMargin);
        Vector3 screenPoint = cam.ViewportToScreenPoint(new Vector3(0.5f + edge.x, 0.5f + edge.y, 0f));

        RectTransform viewRect = indicator.view.transform as RectTransform;
        RectTransform parentRect = indicator.view.transform.parent as RectTransform;
        if (viewRect != null && parentRect != null)
        {
            Canvas canvas = parentRect.GetComponentInParent<Canvas>();
            Camera uiCamera = null;
            // Overlay canvases take a null camera; other modes use the canvas camera.
            if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                uiCamera = canvas.worldCamera != null ? canvas.worldCamera : cam;
            }
            Vector2 localPoint;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, screenPoint, uiCamera, out localPoint))
            {
                viewRect.anchoredPosition = localPoint;
            }
        }
        else
        {
            indicator.view.transform.position = screenPoint;
        }

        // The angle uses screen proportions, so the arrow points along the real screen direction.
        float angle = Mathf.Atan2(dir.y, dir.x * cam.aspect) * Mathf.Rad2Deg;
        indicator.arrow.localRotation = Quaternion.Euler(0f, 0f, angle);
    }
}
