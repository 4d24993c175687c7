// Stand-in of DOTween (DG.Tweening) for running the game's scripts on .NET without Unity.
// This file: TweenerCore, the tween of one value through a getter and a setter. The start value
// is read when the tween first plays (after its delay) unless From gave one; SetRelative makes the
// end value start + end. Each frame the value is start..end at the eased progress (Yoyo loops play
// the eased time backwards, Incremental loops add one change per loop). The kinds of value (float,
// int, Vector2, Vector3, Color, euler rotation, shake, punch, jump arc) are small plug-ins, see
// ValuePlugins.cs. A getter or setter that throws kills the tween with a warning (safe mode).
// Written from how the scripts call DOTween, not from DOTween's source.

using System;
using DG.Tweening.Plugins;
using UnityEngine;

namespace DG.Tweening.Core
{
    /// <summary>A tween of a T1 value stored as T2 start/end values.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal DOGetter<T1> getter;
        internal DOSetter<T1> setter;
        internal T2 startValue;
        internal T2 endValue;
        internal bool hasFromValue;
        internal ValuePlugin<T1, T2> plugin;
        bool failed;

        internal TweenerCore(object target, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
            ValuePlugin<T1, T2> plugin)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration < 0f ? 0f : duration;
            this.plugin = plugin;
        }

        internal override bool Startup()
        {
            try
            {
                if (!hasFromValue) startValue = plugin.ToStored(getter());
                if (isRelative) endValue = plugin.Add(startValue, endValue);
                plugin.Startup(this, ref startValue, ref endValue);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's target could not be read, the tween is killed: " + e.Message);
                return false;
            }
        }

        internal override void Render(int cycle, float positionInCycle)
        {
            float t = duration > 0f ? positionInCycle / duration : 1f;
            if (loopType == LoopType.Yoyo && (cycle & 1) == 1) t = 1f - t;
            float progress = EaseCurves.Evaluate(easeType, t, easeOvershootOrAmplitude);
            if (loopType == LoopType.Incremental) progress += cycle;
            ApplyProgress(progress);
        }

        internal override void RewindToStart()
        {
            elapsed = 0f;
            isComplete = false;
            appliedOnce = false;
            ApplyProgress(0f);
        }

        /// <summary>Sets the target to start..end at the given (eased) progress.</summary>
        internal void ApplyProgress(float progress)
        {
            if (failed || TargetIsDestroyed()) return;
            try
            {
                setter(plugin.Evaluate(startValue, endValue, progress));
            }
            catch (Exception e)
            {
                failed = true;
                Debug.LogWarning("DOTween: a tween's target could not be set, the tween is killed: " + e.Message);
                if (sequenceParent == null) DoKill();
            }
        }

        /// <summary>From(fromValue): the tween starts at fromValue (or current + fromValue) instead of the current value.</summary>
        internal void SetFrom(T2 fromValue, bool setImmediately, bool relative)
        {
            T2 from = fromValue;
            if (relative)
            {
                try
                {
                    from = plugin.Add(plugin.ToStored(getter()), fromValue);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: From could not read the target: " + e.Message);
                }
            }
            startValue = from;
            hasFromValue = true;
            if (setImmediately) ApplyProgress(0f);
        }
    }
}
