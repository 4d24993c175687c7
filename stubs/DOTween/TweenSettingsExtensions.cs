// Stand-in of DOTween (DG.Tweening) for running the game's scripts on .NET without Unity.
// This file: the chainable settings (SetEase, SetDelay, SetLoops, SetUpdate, SetAutoKill,
// SetRelative, SetTarget, SetLink, SetRecyclable, From), the callbacks (OnStart, OnUpdate,
// OnComplete, OnKill) and the Sequence builders (Append, Join, Insert, AppendInterval,
// AppendCallback). Each returns the tween it was given so chains keep their type. As in DOTween,
// settings that shape the timing (delay, loops, relative, From) have no effect once the tween has
// started, and nothing can be added to a sequence that has started. SetRecyclable is accepted and
// does nothing (there is no pooling here). SetLink only knows the "kill when destroyed" behaviour.
// Written from how the scripts call DOTween, not from DOTween's source.

using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null && t.active && !t.startupDone) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.active) t.target = target;
            return t;
        }

        /// <summary>Kills the tween when the GameObject is destroyed.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            if (t != null && t.active)
            {
                t.linkedGameObject = gameObject;
                t.hasLink = !ReferenceEquals(gameObject, null);
            }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null && t.active && !t.startupDone)
            {
                t.loops = loops < 0 ? -1 : (loops == 0 ? 1 : loops);
            }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && t.active && !t.startupDone)
            {
                t.loops = loops < 0 ? -1 : (loops == 0 ? 1 : loops);
                t.loopType = loopType;
            }
            return t;
        }

        /// <summary>Accepted for the scripts' sake; tweens are never pooled here.</summary>
        public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween
        {
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeType = ease;
                t.easeOvershootOrAmplitude = EaseCurves.DefaultOvershoot;
            }
            return t;
        }

        /// <summary>overshoot: how far Back eases go past the end, or the amplitude of Elastic eases.</summary>
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t != null && t.active)
            {
                t.easeType = ease;
                t.easeOvershootOrAmplitude = overshoot;
            }
            return t;
        }

        /// <summary>Seconds to wait before the tween starts (and reads its start value).</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && !t.startupDone) t.delay = delay < 0f ? 0f : delay;
            return t;
        }

        /// <summary>The end value becomes start + end.</summary>
        public static T SetRelative<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.startupDone) t.isRelative = true;
            return t;
        }

        /// <summary>isIndependentUpdate: play on unscaled time, ignoring Time.timeScale.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.active) t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onKill = action;
            return t;
        }

        /// <summary>Starts the tween at fromValue (or current + fromValue if isRelative) and tweens to its end value.</summary>
        public static TweenerCore<T1, T2, TPlugOptions> From<T1, T2, TPlugOptions>(
            this TweenerCore<T1, T2, TPlugOptions> t, T2 fromValue, bool setImmediately = true, bool isRelative = false)
            where TPlugOptions : struct
        {
            if (t != null && t.active && !t.startupDone) t.SetFrom(fromValue, setImmediately, isRelative);
            return t;
        }

        /// <summary>Adds t at the end of the sequence.</summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (CanBuild(s)) s.DoAppend(t);
            return s;
        }

        /// <summary>Adds t at the same time as the last tween added.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            if (CanBuild(s)) s.DoJoin(t);
            return s;
        }

        /// <summary>Adds t at the given time of the sequence.</summary>
        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (CanBuild(s)) s.DoInsert(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (CanBuild(s)) s.DoAppendInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (CanBuild(s)) s.DoAppendCallback(callback);
            return s;
        }

        static bool CanBuild(Sequence s)
        {
            return s != null && s.active && !s.startupDone;
        }
    }
}
