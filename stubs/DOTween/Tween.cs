// Stand-in of DOTween (DG.Tweening) for running the game's scripts on .NET without Unity.
// This file: Tween, the common base of Tweener and Sequence, with the timing every tween shares:
// delay, duration, loops (Restart, Yoyo, Incremental; -1 = forever), play/pause, restart,
// completion, auto-kill, kill, target/link bookkeeping and the callbacks OnStart, OnUpdate,
// OnComplete and OnKill. Tweens are advanced only by TweenEngine.Update, which the engine's frame
// loop calls once per frame; there are no threads or timers. As in DOTween's safe mode, a tween
// whose UnityEngine.Object target (or SetLink GameObject) has been destroyed is killed, and an
// exception thrown by a callback is logged as a warning instead of stopping the frame.
// Not here: speed-based tweens, timeScale per tween, backwards play, OnStepComplete, ids,
// recycling (SetRecyclable is accepted and ignored). Written from how the scripts call DOTween,
// not from DOTween's source.

using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>A Tweener or a Sequence.</summary>
    public abstract class Tween
    {
        // Settings.
        internal object target;
        internal GameObject linkedGameObject;
        internal bool hasLink;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal float easeOvershootOrAmplitude = EaseCurves.DefaultOvershoot;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal bool isRelative;
        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;

        // State.
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal Sequence sequenceParent;
        internal bool delayComplete;
        internal float delayElapsed;
        internal bool startupDone;
        internal bool playedOnce;
        internal bool appliedOnce;
        /// <summary>Time played after the delay, loops included: 0..FullDuration.</summary>
        internal float elapsed;

        internal Tween()
        {
            TweenEngine.Add(this);
        }

        /// <summary>Length of all loops (infinite loops: infinity); 0 when duration is 0.</summary>
        internal float FullDuration
        {
            get
            {
                if (duration <= 0f) return 0f;
                if (loops < 0) return float.PositiveInfinity;
                return duration * Math.Max(1, loops);
            }
        }

        /// <summary>Place taken inside a Sequence: delay plus all loops.</summary>
        internal virtual float SequencedLength()
        {
            return delay + duration * Math.Max(1, loops);
        }

        /// <summary>Reads start values and the like, once, when the tween first plays after its delay.</summary>
        internal abstract bool Startup();

        /// <summary>Shows the tween at a position of the given loop cycle.</summary>
        internal abstract void Render(int cycle, float positionInCycle);

        /// <summary>Puts the tween back to its start (nested tweens in reverse order).</summary>
        internal abstract void RewindToStart();

        internal virtual void OnKilled()
        {
        }

        internal bool TargetIsDestroyed()
        {
            UnityEngine.Object unityTarget = target as UnityEngine.Object;
            return !ReferenceEquals(unityTarget, null) && unityTarget == null;
        }

        bool LinkIsDestroyed()
        {
            return hasLink && linkedGameObject == null;
        }

        /// <summary>One frame of a top-level tween.</summary>
        internal void Advance(float deltaTime)
        {
            if (!active || sequenceParent != null) return;
            if (LinkIsDestroyed() || TargetIsDestroyed())
            {
                DoKill();
                return;
            }
            if (!isPlaying) return;
            if (!delayComplete)
            {
                delayElapsed += deltaTime;
                if (delayElapsed < delay) return;
                deltaTime = delayElapsed - delay;
                delayComplete = true;
            }
            if (!EnsureStarted()) return;
            GotoElapsed(elapsed + deltaTime);
            if (!active) return;
            Fire(onUpdate);
            if (!active) return;
            if (isComplete)
            {
                isPlaying = false;
                Fire(onComplete);
                if (active && autoKill) DoKill();
            }
        }

        /// <summary>Startup (first time) and OnStart (first play); false if the tween got killed.</summary>
        internal bool EnsureStarted()
        {
            if (!startupDone)
            {
                startupDone = true;
                if (!Startup())
                {
                    DoKill();
                    return false;
                }
            }
            if (!playedOnce)
            {
                playedOnce = true;
                Fire(onStart);
                if (!active) return false;
            }
            return true;
        }

        /// <summary>Moves to a time after the delay (clamped to the loops) and shows it.</summary>
        internal void GotoElapsed(float time)
        {
            float full = FullDuration;
            if (time > full) time = full;
            if (time < 0f) time = 0f;
            elapsed = time;
            int cycle;
            float position;
            if (duration <= 0f)
            {
                cycle = Math.Max(1, loops) - 1;
                position = 0f;
            }
            else if (time >= full)
            {
                cycle = Math.Max(1, loops) - 1;
                position = duration;
            }
            else
            {
                cycle = (int)Math.Floor(time / duration);
                position = time - cycle * duration;
                if (position < 0f) position = 0f;
                if (position > duration) position = duration;
            }
            isComplete = time >= full;
            Render(cycle, position);
        }

        /// <summary>Driven by the parent Sequence: local is the time since this tween's insertion.</summary>
        internal void SequenceGoto(float local)
        {
            if (!active) return;
            float time = local - delay;
            if (time < 0f)
            {
                // Before its place in the sequence: untouched until first reached, back at its
                // start when the sequence goes back past it.
                if (startupDone && (elapsed > 0f || isComplete)) RewindToStart();
                return;
            }
            float full = FullDuration;
            if (time > full) time = full;
            if (appliedOnce && time == elapsed && (isComplete || time < full)) return;
            if (!EnsureStarted()) return;
            bool wasComplete = isComplete;
            appliedOnce = true;
            GotoElapsed(time);
            if (!active) return;
            Fire(onUpdate);
            if (active && isComplete && !wasComplete) Fire(onComplete);
        }

        /// <summary>Goes to the end (Kill(true)): for endless loops, the end of the current loop.</summary>
        internal void Complete()
        {
            if (!active || isComplete) return;
            if (!EnsureStarted()) return;
            if (loops < 0 && duration > 0f)
            {
                int cycle = (int)Math.Floor(elapsed / duration);
                elapsed = (cycle + 1) * duration;
                Render(cycle, duration);
                isComplete = true;
            }
            else
            {
                GotoElapsed(FullDuration);
            }
            if (!active) return;
            isPlaying = false;
            Fire(onComplete);
        }

        internal void DoKill()
        {
            if (!active) return;
            active = false;
            isPlaying = false;
            Fire(onKill);
            OnKilled();
        }

        internal void DoRestart(bool includeDelay, float changeDelayTo)
        {
            if (!active || sequenceParent != null) return;
            if (changeDelayTo >= 0f) delay = changeDelayTo;
            if (startupDone) RewindToStart();
            elapsed = 0f;
            isComplete = false;
            delayElapsed = 0f;
            delayComplete = !includeDelay;
            isPlaying = true;
        }

        /// <summary>Runs a callback; an exception is logged, as DOTween's safe mode does.</summary>
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was caught: " + e);
            }
        }
    }

    /// <summary>A tween that animates one value.</summary>
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }
    }
}
