/*
 * Lets a UI image accept raycasts only where its sprite is opaque enough. The screen point is
 * mapped to 0–1 coordinates in the image rect, then to a texel of the sprite's texture rect, and
 * that texel's alpha is tested against the threshold.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaRaycastFilter : MonoBehaviour, ICanvasRaycastFilter
{
    public Image targetImage;

    public float alphaThreshold = 0.1f;

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        // 转换局部坐标
        RectTransformUtility.ScreenPointToLocalPointInRectangle
            (targetImage.rectTransform, sp, eventCamera, out var localPointInRect);

        // 计算纹理坐标，并过滤掉超出 map 的点击
        Rect r = targetImage.rectTransform.rect;
        float u = (localPointInRect.x - r.x) / r.width;
        float v = (localPointInRect.y - r.y) / r.height;
        if (u < 0f || u > 1f || v < 0f || v > 1f)
            return false;

        // 采样 alpha
        var sprite = targetImage.sprite;
        Texture2D tex = sprite.texture;
        var rect = sprite.textureRect;
        // Example: with rect.x 64, width 32 and u 0.5, the sampled column is 64 + 16 = 80.
        int px = Mathf.FloorToInt(rect.x + rect.width * u);
        int py = Mathf.FloorToInt(rect.y + rect.height * v);
        float alpha = tex.GetPixel(px, py).a;

        return alpha >= alphaThreshold;
    }

}
