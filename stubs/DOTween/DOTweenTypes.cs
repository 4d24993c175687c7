// Stand-in of DOTween (DG.Tweening) for running the game's scripts on .NET without Unity.
// This file: the enums and delegate types the scripts name (Ease, LoopType, RotateMode,
// ShakeRandomnessMode, TweenCallback, DOGetter/DOSetter) and the plug-in option structs that fill
// TweenerCore's third type argument. Only the enum members the scripts use exist; the option
// structs carry no settings (snapping and the like live in the stand-in's own value plug-ins).
// Written from how the scripts call DOTween, not from DOTween's source.

namespace DG.Tweening
{
    /// <summary>Easing curves (Robert Penner's formulas), evaluated by EaseCurves.</summary>
    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        OutQuart,
        OutExpo,
        OutCirc,
        OutElastic,
        InBack,
        OutBack,
        OutBounce
    }

    /// <summary>How a tween with more than one loop repeats.</summary>
    public enum LoopType
    {
        /// <summary>Each loop starts again from the start value.</summary>
        Restart,
        /// <summary>Each loop plays the previous one backwards.</summary>
        Yoyo,
        /// <summary>Each loop continues from where the previous ended, by the same change.</summary>
        Incremental
    }

    /// <summary>How DORotate/DOLocalRotate reach their end rotation.</summary>
    public enum RotateMode
    {
        /// <summary>Shortest way to the end angles (never more than 180 degrees per axis).</summary>
        Fast,
        /// <summary>From the current angles to the given ones, turns beyond 360 included.</summary>
        FastBeyond360,
        /// <summary>Adds the given angles to the current rotation.</summary>
        LocalAxisAdd
    }

    /// <summary>Shake direction randomness (only the full random mode exists here).</summary>
    public enum ShakeRandomnessMode
    {
        Full
    }

    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>Options marker of float tweens.</summary>
    public struct FloatOptions
    {
    }

    /// <summary>Options marker of tweens without options (int).</summary>
    public struct NoOptions
    {
    }

    /// <summary>Options marker of Vector2/Vector3 tweens.</summary>
    public struct VectorOptions
    {
    }

    /// <summary>Options marker of Color tweens.</summary>
    public struct ColorOptions
    {
    }
}
