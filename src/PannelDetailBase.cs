/*
 * Places a UI detail panel beside a target icon. ShowAni activates the panel and positions it, and
 * HideAni deactivates it. To position it, the code maps the target's corners into the parent's
 * local space and centres the panel horizontally on the target. It prefers a spot below the target
 * and switches to above when the panel's bottom would cross the padded lower bound, then clamps
 * the result inside the padded parent rect. Subclasses can measure a child instead of the root and
 * add a vertical nudge.
 */
using UnityEngine;
using UnityEngine.UI;

public class PannelDetailBase : MonoBehaviour
{
    [Header("偏移设置")]
    [SerializeField] private Vector2 padding = new Vector2(20f, 20f); // 边距
    [SerializeField] private Vector2 mouseOffset = new Vector2(0, 15f); // 鼠标偏移 (x, y)

    private RectTransform rectTransform;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void Start()
    {
    }
    void Update()
    {
    }
    /// <summary>
    /// 显示详情面板并摆放到目标图标旁（优先下方，放不下则上方）
    /// </summary>
    /// <param name="target">目标图标的RectTransform</param>
    public virtual void ShowAni(RectTransform target)
    {
        gameObject.SetActive(true);
        // The panel is activated before placement, so the layout rebuild runs on an active panel.
        UpdatePosition(target);
    }

    /// <summary>
    /// 隐藏详情面板
    /// </summary>
    public virtual void HideAni()
    {
        gameObject.SetActive(false);
    }

    private void UpdatePosition(RectTransform targetIcon)
    {
        RectTransform panel = GetComponent<RectTransform>();
        RectTransform parent = transform.parent as RectTransform;
        // If any rect is missing, the panel stays at its previous position.
        if (panel == null || parent == null || targetIcon == null)
        {
            return;
        }

        // 让面板先完成自身布局计算，拿到真实宽高
        LayoutRebuilder.ForceRebuildLayoutImmediate(panel);

        // 打开了 UseFirstChildAsVisualRect 的子类改用 child(0) 的真实尺寸
        // 做所有几何计算，锚点仍然落在根节点上。
        RectTransform visualRect = panel;
        if (UseFirstChildAsVisualRect && panel.childCount > 0 &&
            panel.GetChild(0) is RectTransform visualChild)
        {
            visualRect = visualChild;
        }
        if (visualRect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(visualRect);
        }
        else
        {
            visualRect = panel;
        }

        Canvas targetCanvas = targetIcon.GetComponentInParent<Canvas>();
        // Overlay canvases need a null camera for screen conversions, while other render modes use
        // the canvas's world camera.
        Camera cam = targetCanvas != null && targetCanvas.renderMode != RenderMode.ScreenSpaceOverlay
            ? targetCanvas.worldCamera
            : null;

        // 先拿目标的四个角在父节点坐标系下的位置，再换算到包围盒，
        // 这样父级缩放、倾斜后也能得到正确的水平/垂直范围。
        Vector3[] corners = new Vector3[4];
        targetIcon.GetWorldCorners(corners);
        Vector2[] localCorners = new Vector2[4];
        // Each corner goes world to screen to parent-local, so the bounds below match the space of
        // the panel's anchoredPosition.
        for (int i = 0; i < 4; i++)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                parent,
                RectTransformUtility.WorldToScreenPoint(cam, corners[i]),
                cam,
                out localCorners[i]);
        }

        float worldIconLeft   = Mathf.Min(localCorners[0].x, localCorners[1].x, localCorners[2].x, localCorners[3].x);
        float worldIconRight  = Mathf.Max(localCorners[0].x, localCorners[1].x, localCorners[2].x, localCorners[3].x);
        float worldIconBottom = Mathf.Min(localCorners[0].y, localCorners[1].y, localCorners[2].y, localCorners[3].y);
        float worldIconTop    = Mathf.Max(localCorners[0].y, localCorners[1].y, localCorners[2].y, localCorners[3].y);
        float worldIconCenterX = (worldIconLeft + worldIconRight) * 0.5f;

        float width = visualRect.rect.width;
        float height = visualRect.rect.height;

        // 面板左锚点在父节点里的位置（panel 本身有非零锚点，不一定贴着父节点边缘）
        float panelRectMinX = parent.rect.width * (panel.anchorMin.x - parent.pivot.x);

        // 使用可视区域相对根节点的偏移参与最终定位计算。
        Vector2 visualAnchorOffset = visualRect == panel
            ? Vector2.zero
            : visualRect.anchoredPosition;

        // X 轴：目标水平居中
        float adjustedInstanceX = worldIconCenterX;
        // Y 轴：目标下方与上方两种候选位置
        float sceneY = worldIconBottom - height / 2f - mouseOffset.y;
        float flippedSceneY = worldIconTop + height / 2f + mouseOffset.y;

        // 可视范围
        float minX = parent.rect.xMin + padding.x;
        float maxX = parent.rect.xMax - padding.x;
        float minY = parent.rect.yMin + padding.y;
        float maxY = parent.rect.yMax - padding.y;

        // 优先显示下方，否则上方
        bool fitsBelow = sceneY - height / 2f >= minY;
        // Only the below candidate is checked. If it overflows, the above spot is taken even if
        // that overflows too, and clamping then fixes it. Example: minY -380, sceneY -300, height
        // 200 gives a bottom of -400, so the panel flips above.
        float adjustedSceneY = fitsBelow ? sceneY : flippedSceneY;

        // 水平约束
        if (adjustedInstanceX - width / 2f < minX)
            adjustedInstanceX = minX + width / 2f;
        // This clamp runs after the left one, so a panel wider than the padded range is aligned to
        // the right edge.
        if (adjustedInstanceX + width / 2f > maxX)
            adjustedInstanceX = maxX - width / 2f;

        // 垂直约束
        if (adjustedSceneY + height / 2f > maxY)
            adjustedSceneY = maxY - height / 2f;
        // This clamp runs after the top one, so an over-tall panel keeps its bottom edge inside.
        if (adjustedSceneY - height / 2f < minY)
            adjustedSceneY = minY + height / 2f;

        // The nudge follows the original below/above choice, even when clamping has moved the
        // panel.
        float verticalNudge = fitsBelow ? VerticalNudgeBelow : VerticalNudgeAbove;

        // The centre is converted to an anchor-relative position. Example: parent width 800, pivot
        // 0.5, anchorMin.x 0 gives panelRectMinX -400, so an x centre of 0 becomes an
        // anchoredPosition.x of 400.
        Vector2 localPosition = new Vector2(
            adjustedInstanceX - visualAnchorOffset.x - panelRectMinX,
            adjustedSceneY - visualAnchorOffset.y + verticalNudge);
        panel.anchoredPosition = localPosition;
    }

    /// <summary>
    /// By default, all geometry is measured on the root rect.
    /// </summary>
    protected virtual bool UseFirstChildAsVisualRect => false;
    protected virtual float VerticalNudgeBelow => 0f;
    protected virtual float VerticalNudgeAbove => 0f;
}
