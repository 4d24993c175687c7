// Stand-in of DOTween (DG.Tweening) for running the game's scripts on .NET without Unity.
// This file: the static entry points the scripts call: DOTween.To (float, int and Vector2 values
// through a getter and setter), DOTween.Sequence, DOTween.Kill(target[, complete]), and DOVirtual
// (DelayedCall, Int, Color). Tweens play automatically from the next engine frame. No global
// settings (DOTween.Init, defaults, capacities) and no other static controls.
// Written from how the scripts call DOTween, not from DOTween's source.

using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>Tweens a float from the getter's value (read when the tween starts) to endValue.</summary>
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter,
            float endValue, float duration)
        {
            return new TweenerCore<float, float, FloatOptions>(null, getter, setter, endValue, duration, new FloatPlugin());
        }

        /// <summary>Tweens an int (rounded each frame) from the getter's value to endValue.</summary>
        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter,
            int endValue, float duration)
        {
            return new TweenerCore<int, int, NoOptions>(null, getter, setter, endValue, duration, new IntPlugin());
        }

        /// <summary>Tweens a Vector2 from the getter's value to endValue.</summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter,
            DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2, Vector2, VectorOptions>(null, getter, setter, endValue, duration,
                new Vector2Plugin());
        }

        /// <summary>A new empty Sequence, playing from the next frame.</summary>
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Kills the tweens whose target is targetOrId (complete: jump to their end and fire OnComplete first).</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            return TweenEngine.KillByTarget(targetOrId, complete);
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls callback once after delay seconds (unscaled time unless ignoreTimeScale is false).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence s = new Sequence();
            s.DoAppendInterval(delay);
            s.DoAppendCallback(callback);
            s.isIndependentUpdate = ignoreTimeScale;
            return s;
        }

        /// <summary>Calls onVirtualUpdate each frame with an int going from from to to.</summary>
        public static Tweener Int(int from, int to, float duration, TweenCallback<int> onVirtualUpdate)
        {
            int value = from;
            return new TweenerCore<int, int, NoOptions>(null, () => value, x =>
            {
                value = x;
                onVirtualUpdate?.Invoke(x);
            }, to, duration, new IntPlugin());
        }

        /// <summary>Calls onVirtualUpdate each frame with a color going from from to to.</summary>
        public static Tweener Color(UnityEngine.Color from, UnityEngine.Color to, float duration,
            TweenCallback<UnityEngine.Color> onVirtualUpdate)
        {
            UnityEngine.Color value = from;
            return new TweenerCore<UnityEngine.Color, UnityEngine.Color, ColorOptions>(null, () => value, x =>
            {
                value = x;
                onVirtualUpdate?.Invoke(x);
            }, to, duration, new ColorPlugin());
        }
    }
}
