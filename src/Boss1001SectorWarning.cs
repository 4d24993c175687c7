/*
 * Plays a growing sector-shaped warning through shader properties on a fill sprite. Awake finds
 * and caches the fill's material. Play positions the warning and sets the angle properties, then
 * scales the sprite to the wanted radius. It tweens _Radius from 0 to 1 and invokes the callback
 * at the end.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class Boss1001SectorWarning : MonoBehaviour
{
    [SerializeField] private SpriteRenderer fillRenderer;

    private Material _material;
    private Tween _radiusTween;

    private void Awake()
    {
        if (fillRenderer == null)
        {
            fillRenderer = transform.Find("Fill")?.GetComponent<SpriteRenderer>();
        }

        if (fillRenderer != null)
        {
            // The renderer's own material, so changing its properties affects only this warning.
            _material = fillRenderer.material;
        }
    }

    private void OnDisable()
    {
        _radiusTween?.Kill();
        // Killing the tweens on disable leaves a pending onComplete uninvoked.
        _material?.DOKill();
    }

    public void Play(Vector3 origin, float shaderAngleOffsetDeg, float spanAngleDeg, float maxRadius, float duration, Action onComplete)
    {
        if (fillRenderer == null || _material == null)
        {
            // Without a renderer the callback fires at once, so callers still continue.
            onComplete?.Invoke();
            return;
        }

        transform.SetPositionAndRotation(origin, Quaternion.identity);

        if (fillRenderer.sprite != null)
        {
            _material.SetTexture("_MainTex", fillRenderer.sprite.texture);
        }

        // Wraps the offset into [0, 360). For example, -90 gives -90 % 360 = -90, then 270.
        float angleOffset = shaderAngleOffsetDeg % 360f;
        if (angleOffset < 0f)
        {
            angleOffset += 360f;
        }

        _material.SetFloat("_AngleRange", Mathf.Clamp(spanAngleDeg, 1f, 360f));
        _material.SetFloat("_AngleOffset", angleOffset);
        _material.SetFloat("_Radius", 0f);

        Bounds bounds = fillRenderer.sprite.bounds;
        float extent = Mathf.Max(bounds.extents.x, bounds.extents.y);
        if (extent > 0.0001f)
        {
            // Scales the sprite so its larger half-extent equals maxRadius. For example, an extent
            // of 0.5 and maxRadius 3 give a scale of 6.
            fillRenderer.transform.localScale = Vector3.one * (maxRadius / extent);
        }

        _radiusTween?.Kill();
        _radiusTween = _material
            .DOFloat(1f, "_Radius", duration)
            .SetEase(Ease.Linear)
            .OnComplete(() => onComplete?.Invoke());
    }
}
