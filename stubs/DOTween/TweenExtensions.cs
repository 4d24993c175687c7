// Stand-in of DOTween (DG.Tweening) for running the game's scripts on .NET without Unity.
// This file: the controls on a tween: IsActive, Kill(complete), Pause, Play and Restart. A tween
// nested in a Sequence is controlled through its sequence only; these calls leave it alone, as in
// DOTween. A null or killed tween is ignored (IsActive is false). No Complete/Rewind/Goto/
// PlayBackwards and no queries (Elapsed, Duration ...) because the scripts call none.
// Written from how the scripts call DOTween, not from DOTween's source.

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        /// <summary>True until the tween is killed (also after it completes with SetAutoKill(false)).</summary>
        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        /// <summary>Kills the tween; complete = true first jumps to its end and fires OnComplete. OnKill fires.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active || t.sequenceParent != null) return;
            if (complete) t.Complete();
            t.DoKill();
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active && t.sequenceParent == null) t.isPlaying = false;
            return t;
        }

        /// <summary>Resumes a paused tween (a completed one stays at its end).</summary>
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && t.sequenceParent == null && !t.isComplete) t.isPlaying = true;
            return t;
        }

        /// <summary>Back to the start value and plays again (its delay again unless includeDelay is false).</summary>
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (t == null) return;
            t.DoRestart(includeDelay, changeDelayTo);
        }
    }
}
