// Stand-in of DOTween (DG.Tweening) for running the game's scripts on .NET without Unity.
// This file: the easing curves the scripts use, as Robert Penner's standard formulas over a
// normalized time 0..1. Back uses the overshoot (default 1.70158); OutElastic uses it as its
// amplitude (below 1 counts as 1) with a period of 0.3. No custom curves (AnimationCurve) and no
// other eases. Written from the published easing formulas, not from DOTween's source.

using System;

namespace DG.Tweening
{
    internal static class EaseCurves
    {
        /// <summary>The overshoot (Back) or amplitude (Elastic) used when SetEase gives none.</summary>
        internal const float DefaultOvershoot = 1.70158f;

        const float HalfPi = MathF.PI * 0.5f;
        const float TwoPi = MathF.PI * 2f;
        const float ElasticPeriod = 0.3f;

        /// <summary>Eased progress for time t in 0..1 (may leave 0..1 for Back and Elastic).</summary>
        internal static float Evaluate(Ease ease, float t, float overshootOrAmplitude)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - MathF.Cos(t * HalfPi);
                case Ease.OutSine:
                    return MathF.Sin(t * HalfPi);
                case Ease.InOutSine:
                    return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.InOutQuad:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t;
                    t -= 1f;
                    return -0.5f * (t * (t - 2f) - 1f);
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    t -= 1f;
                    return t * t * t + 1f;
                case Ease.OutQuart:
                    t -= 1f;
                    return -(t * t * t * t - 1f);
                case Ease.OutExpo:
                    return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.OutCirc:
                    t -= 1f;
                    return MathF.Sqrt(MathF.Max(0f, 1f - t * t));
                case Ease.OutElastic:
                    return OutElastic(t, overshootOrAmplitude);
                case Ease.InBack:
                    return t * t * ((overshootOrAmplitude + 1f) * t - overshootOrAmplitude);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((overshootOrAmplitude + 1f) * t + overshootOrAmplitude) + 1f;
                case Ease.OutBounce:
                    return OutBounce(t);
                default:
                    return t;
            }
        }

        static float OutElastic(float t, float amplitude)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float s;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                s = ElasticPeriod / 4f;
            }
            else
            {
                s = ElasticPeriod / TwoPi * MathF.Asin(1f / amplitude);
            }
            return amplitude * MathF.Pow(2f, -10f * t) * MathF.Sin((t - s) * TwoPi / ElasticPeriod) + 1f;
        }

        static float OutBounce(float t)
        {
            if (t < 1f / 2.75f)
            {
                return 7.5625f * t * t;
            }
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
