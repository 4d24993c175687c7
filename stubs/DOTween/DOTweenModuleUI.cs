// Stand-in of DOTween (DG.Tweening) for running the game's scripts on .NET without Unity.
// This file: the DO... shortcuts on UI objects: RectTransform anchored position (and X/Y), size
// delta and anchored-position shake, Graphic/Image color and fade, Image fill amount, CanvasGroup
// fade, Slider value and ScrollRect horizontal position. The target of each tween is the object
// it was called on; the start value is read when the tween starts. Only the shortcuts and
// overloads the scripts call exist. Written from how the scripts call DOTween, not from
// DOTween's source.

using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        static TweenerCore<Vector2, Vector2, VectorOptions> Vector2Tween(object target, DOGetter<Vector2> getter,
            DOSetter<Vector2> setter, Vector2 endValue, float duration, bool snapping)
        {
            return new TweenerCore<Vector2, Vector2, VectorOptions>(target, getter, setter, endValue, duration,
                new Vector2Plugin(snapping));
        }

        static TweenerCore<float, float, FloatOptions> AlphaTween(Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.FloatTween(target, () => target.color.a, a =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue, duration);
        }

        static TweenerCore<Color, Color, ColorOptions> ColorTween(Graphic target, Color endValue, float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c,
                endValue, duration, new ColorPlugin());
        }

        // ---- RectTransform ----

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target,
            Vector2 endValue, float duration, bool snapping = false)
        {
            return Vector2Tween(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue,
                duration, snapping);
        }

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosX(this RectTransform target, float endValue,
            float duration, bool snapping = false)
        {
            return ShortcutExtensions.FloatTween(target, () => target.anchoredPosition.x, x =>
            {
                Vector2 p = target.anchoredPosition;
                target.anchoredPosition = new Vector2(x, p.y);
            }, endValue, duration, snapping);
        }

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosY(this RectTransform target, float endValue,
            float duration, bool snapping = false)
        {
            return ShortcutExtensions.FloatTween(target, () => target.anchoredPosition.y, y =>
            {
                Vector2 p = target.anchoredPosition;
                target.anchoredPosition = new Vector2(p.x, y);
            }, endValue, duration, snapping);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target,
            Vector2 endValue, float duration, bool snapping = false)
        {
            return Vector2Tween(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration,
                snapping);
        }

        /// <summary>Shakes the anchored position by up to strength per axis, back to the start at the end.</summary>
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength,
            int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true,
            ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return ShortcutExtensions.ShakeTween(target,
                () =>
                {
                    Vector2 p = target.anchoredPosition;
                    return new Vector3(p.x, p.y, 0f);
                },
                v => target.anchoredPosition = new Vector2(v.x, v.y),
                duration, new Vector3(strength.x, strength.y, 0f), vibrato, randomness, snapping, fadeOut);
        }

        // ---- Graphic / Image ----

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue,
            float duration)
        {
            return ColorTween(target, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue,
            float duration)
        {
            return ColorTween(target, endValue, duration);
        }

        /// <summary>Tweens the alpha of the graphic's color.</summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(this Graphic target, float endValue,
            float duration)
        {
            return AlphaTween(target, endValue, duration);
        }

        /// <summary>Tweens the alpha of the image's color.</summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(this Image target, float endValue,
            float duration)
        {
            return AlphaTween(target, endValue, duration);
        }

        /// <summary>Tweens the fill amount to endValue (kept within 0..1).</summary>
        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue,
            float duration)
        {
            if (endValue > 1f) endValue = 1f;
            else if (endValue < 0f) endValue = 0f;
            return ShortcutExtensions.FloatTween(target, () => target.fillAmount, v => target.fillAmount = v,
                endValue, duration);
        }

        // ---- CanvasGroup ----

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue,
            float duration)
        {
            return ShortcutExtensions.FloatTween(target, () => target.alpha, v => target.alpha = v, endValue,
                duration);
        }

        // ---- Slider / ScrollRect ----

        /// <summary>Tweens the slider's value (which raises its onValueChanged as a set value does).</summary>
        public static TweenerCore<float, float, FloatOptions> DOValue(this Slider target, float endValue,
            float duration, bool snapping = false)
        {
            return ShortcutExtensions.FloatTween(target, () => target.value, v => target.value = v, endValue,
                duration, snapping);
        }

        /// <summary>Tweens the horizontal normalized scroll position.</summary>
        public static TweenerCore<float, float, FloatOptions> DOHorizontalNormalizedPos(this ScrollRect target,
            float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.FloatTween(target, () => target.normalizedPosition.x, x =>
            {
                Vector2 p = target.normalizedPosition;
                target.normalizedPosition = new Vector2(x, p.y);
            }, endValue, duration, snapping);
        }
    }
}
