/*
 * Plays a "ready" cue on a UI Image: a scale pop with a warm tint. When the image's shader name
 * contains "SkillFlash", it also adds a brightness boost and a highlight sweep driven through
 * shader properties. Awake finds the components and clones that material. PlayReadyEffect builds
 * one tween sequence from a reset state. ResetVisual restores the rest state both before playing
 * and when the sequence completes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 类英雄联盟技能CD修复提示：弹动 + 金光高光疾扫，提示技能可使用。
/// </summary>
public class LoLSkillEffect : MonoBehaviour
{
    private static readonly Color ReadyFlashColor = new Color(1f, 0.95f, 0.65f, 1f);

    [SerializeField] private float scalePeak = 1.28f;
    [SerializeField] private float scalePopDuration = 0.1f;
    [SerializeField] private float scaleSettleDuration = 0.22f;

    private Image iconImage;
    private Material skillMaterial;
    private RectTransform rectTransform;
    private Sequence activeSeq;
    private bool hasFlashMaterial;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        iconImage = GetComponent<Image>();

        if (iconImage.material != null && iconImage.material.shader.name.Contains("SkillFlash"))
        {
            // The clone keeps the property changes below on this icon only, not on other images
            // sharing the material; OnDestroy destroys it.
            skillMaterial = new Material(iconImage.material);
            iconImage.material = skillMaterial;
            skillMaterial.SetColor("_SweepColor", ReadyFlashColor);
            hasFlashMaterial = true;
        }
    }

    private void OnDestroy()
    {
        activeSeq?.Kill();
        rectTransform?.DOKill();
        iconImage?.DOKill();
        if (skillMaterial != null) Destroy(skillMaterial);
    }

    private void ResetVisual()
    {
        // The rest state is unit scale and a white tint, whatever the icon started with.
        rectTransform.localScale = Vector3.one;
        iconImage.color = Color.white;
        if (hasFlashMaterial)
        {
            skillMaterial.SetFloat("_SweepPos", -1f);
            skillMaterial.SetFloat("_Brightness", 0f);
            skillMaterial.SetFloat("_SweepWidth", 0.22f);
        }
    }

    [ContextMenu("Trigger Ready Effect")]
    public void PlayReadyEffect()
    {
        activeSeq?.Kill();
        rectTransform.DOKill();
        iconImage.DOKill();

        ResetVisual();

        const float sweepStart = -1f;
        const float sweepEnd = 2.4f;
        const float sweepDuration = 0.32f;

        // Unscaled time keeps the cue playing while the game is paused.
        activeSeq = DOTween.Sequence().SetUpdate(true);

        activeSeq.Append(rectTransform.DOScale(scalePeak, scalePopDuration).SetEase(Ease.OutQuad));
        activeSeq.Join(iconImage.DOColor(ReadyFlashColor, scalePopDuration));
        if (hasFlashMaterial)
        {
            activeSeq.Join(skillMaterial.DOFloat(1.10f, "_Brightness", scalePopDuration));
            activeSeq.Join(skillMaterial.DOFloat(0.30f, "_SweepWidth", scalePopDuration));
            activeSeq.Join(skillMaterial.DOFloat(sweepEnd, "_SweepPos", sweepDuration).From(sweepStart, true, false).SetEase(Ease.OutCubic));
        }

        // Append starts after everything so far has ended. With the flash material, the sweep
        // jumps to −1 and runs 0.32 s, so the settle waits for it and the peak holds from 0.1 s
        // (0.54 s in total); without it, the settle starts at 0.1 s.
        activeSeq.Append(rectTransform.DOScale(1f, scaleSettleDuration).SetEase(Ease.OutBack, 1.2f));
        activeSeq.Join(iconImage.DOColor(Color.white, scaleSettleDuration));
        if (hasFlashMaterial)
        {
            activeSeq.Join(skillMaterial.DOFloat(0f, "_Brightness", scaleSettleDuration));
            activeSeq.Join(skillMaterial.DOFloat(0.22f, "_SweepWidth", scaleSettleDuration));
        }

        activeSeq.OnComplete(ResetVisual);
    }
}
