// Stand-in of DOTween (DG.Tweening) for running the game's scripts on .NET without Unity.
// This file: TweenEngine, the list of live top-level tweens. The engine's frame loop
// (UnityEngine.EngineLoop) calls Update once per frame after LateUpdate with the scaled and the
// unscaled frame time; each tween advances by the one its SetUpdate asks for. Tweens created
// during the pass (e.g. in OnComplete) first move in the next frame; killed, completed-and-killed
// and nested tweens leave the list at the end of the pass. No threads, no timers of its own.
// Written from how the scripts call DOTween, not from DOTween's source.

using System.Collections.Generic;

namespace DG.Tweening
{
    internal static class TweenEngine
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static Tween[] buffer = new Tween[64];

        internal static void Add(Tween tween)
        {
            tweens.Add(tween);
        }

        /// <summary>Advances every live top-level tween by one frame.</summary>
        internal static void Update(float scaledDelta, float unscaledDelta)
        {
            int count = tweens.Count;
            if (count == 0) return;
            if (buffer.Length < count) buffer = new Tween[count * 2];
            tweens.CopyTo(buffer);
            for (int i = 0; i < count; i++)
            {
                Tween t = buffer[i];
                buffer[i] = null;
                if (!t.active || t.sequenceParent != null) continue;
                t.Advance(t.isIndependentUpdate ? unscaledDelta : scaledDelta);
            }
            tweens.RemoveAll(t => !t.active || t.sequenceParent != null);
        }

        /// <summary>Kills the live top-level tweens whose target is the given object; returns how many.</summary>
        internal static int KillByTarget(object target, bool complete)
        {
            if (target == null) return 0;
            int killed = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || t.sequenceParent != null) continue;
                if (!ReferenceEquals(t.target, target)) continue;
                if (complete) t.Complete();
                t.DoKill();
                killed++;
            }
            return killed;
        }

        /// <summary>Drops every tween without callbacks (for the engine's reset between runs).</summary>
        internal static void Reset()
        {
            foreach (Tween t in tweens)
            {
                t.active = false;
                t.isPlaying = false;
            }
            tweens.Clear();
        }
    }
}
