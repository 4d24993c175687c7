/*
 * Animates a pooled boss warning in one of three styles. Circle grows the sprite's scale, Sector
 * grows the shader's _Radius, and Rect grows X scale from 0. Each style calls finish when its
 * tween ends. OnEnable resets the circle and sector states, and Stop kills both tweens without
 * calling finish.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class BossSkillWarning : MonoBehaviour
{
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private SkillWarningType skillWarningType;

    /// <summary>
    /// Written by callers such as Boss1001Cs to record the warning's world length.
    /// </summary>
    public float radius = 0;

    private const float DefaultSectorAngleOffset = 270f;

    private void OnEnable()
    {
        if (skillWarningType == SkillWarningType.Circle)
        {
            spriteRenderer.transform.localScale = Vector3.zero;
        }
        else if (skillWarningType == SkillWarningType.Sector)
        {
            var material = spriteRenderer.material;
            material.SetFloat("_Radius", 0);
            // Sector defaults are a 30° span at a 270° offset with zero radius.
            material.SetFloat("_AngleRange", 30);
            material.SetFloat("_AngleOffset", DefaultSectorAngleOffset);
        }
    }

    public void PrepareSector(float sectorAngleDegrees)
    {
        // Calls on other warning types are ignored.
        if (skillWarningType != SkillWarningType.Sector) return;
        var material = spriteRenderer.material;
        material.SetFloat("_AngleRange", sectorAngleDegrees);
        material.SetFloat("_AngleOffset", DefaultSectorAngleOffset);
        material.SetFloat("_Radius", 0);

    }


    void Start()
    {
    }

    void Update()
    {
    }

    public void StartWaring(float duration, Action finish)
    {
        // Types other than these three start no tween and never call finish. finish is invoked
        // directly, so it must be non-null.
        if (skillWarningType == SkillWarningType.Circle)
        {
            spriteRenderer.transform.DOScale(1, duration).OnComplete(() =>
            {
                finish.Invoke();
            });
        }
        else if (skillWarningType == SkillWarningType.Sector)
        {
            spriteRenderer.material.DOFloat(1f, "_Radius", duration).SetEase(Ease.Linear).OnComplete(() =>
            {
                finish.Invoke();
            });
        }
        else if (skillWarningType == SkillWarningType.Rect)
        {
            //左边固定
            spriteRenderer.transform.localScale = new Vector3(0, 1, 1);
            spriteRenderer.transform.DOScaleX(1, duration).OnComplete(() =>
            {
                finish.Invoke();
            });
        }
    }

    public void Stop()
    {
        // Stops tweens on both transform and material, whichever style started them.
        spriteRenderer.transform.DOKill();
        spriteRenderer.material.DOKill();
    }
}
