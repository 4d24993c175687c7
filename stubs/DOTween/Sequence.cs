// Stand-in of DOTween (DG.Tweening) for running the game's scripts on .NET without Unity.
// This file: Sequence, a timeline of nested tweens and callbacks (Append, Join, Insert,
// AppendInterval, AppendCallback). A nested tween belongs to its sequence: the engine stops
// updating it on its own, it can no longer be killed, paused or restarted by itself (also not by
// DOTween.Kill(target)), its delay is idle time before it in the timeline, endless loops count as
// one, and it reads its start value when the sequence first reaches it. The sequence's own ease
// (Linear unless set) bends the timeline time; its loops replay it (Restart and Incremental
// rewind the nested tweens, last first, Yoyo plays the timeline backwards). Killing the sequence
// kills what it holds. Not here: Prepend, PrependInterval, InsertCallback.
// Written from how the scripts call DOTween, not from DOTween's source.

using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>Plays tweens and callbacks at set times of one timeline.</summary>
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            internal float time;
            internal Tween tween;
            internal TweenCallback callback;
            internal bool fired;
        }

        readonly List<Item> items = new List<Item>();
        float lastInsertTime;
        int renderedCycle;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal void DoInsert(float time, Tween t)
        {
            if (t == null || !t.active || t.sequenceParent != null || ReferenceEquals(t, this)) return;
            t.sequenceParent = this;
            t.isPlaying = true;
            if (t.loops < 0) t.loops = 1;
            if (time < 0f) time = 0f;
            items.Add(new Item { time = time, tween = t });
            lastInsertTime = time;
            duration = Math.Max(duration, time + t.SequencedLength());
        }

        internal void DoAppend(Tween t)
        {
            DoInsert(duration, t);
        }

        internal void DoJoin(Tween t)
        {
            DoInsert(lastInsertTime, t);
        }

        internal void DoAppendInterval(float interval)
        {
            if (interval > 0f) duration += interval;
        }

        internal void DoAppendCallback(TweenCallback callback)
        {
            if (callback == null) return;
            items.Add(new Item { time = duration, callback = callback });
        }

        internal override float SequencedLength()
        {
            Relayout();
            return base.SequencedLength();
        }

        /// <summary>Nested sequences may have grown after they were inserted.</summary>
        void Relayout()
        {
            foreach (Item item in items)
            {
                if (item.tween != null) duration = Math.Max(duration, item.time + item.tween.SequencedLength());
            }
        }

        internal override bool Startup()
        {
            Relayout();
            return true;
        }

        internal override void Render(int cycle, float positionInCycle)
        {
            // Finish each loop that was left, then start the next one.
            while (renderedCycle < cycle && active)
            {
                RenderInCycle(renderedCycle, duration);
                renderedCycle++;
                BeginCycle(renderedCycle);
            }
            if (!active) return;
            RenderInCycle(cycle, positionInCycle);
        }

        void RenderInCycle(int cycle, float positionInCycle)
        {
            bool backwards = loopType == LoopType.Yoyo && (cycle & 1) == 1;
            float t = duration > 0f ? positionInCycle / duration : 1f;
            if (backwards) t = 1f - t;
            float time = EaseCurves.Evaluate(easeType, t, easeOvershootOrAmplitude) * duration;
            if (!backwards)
            {
                for (int i = 0; i < items.Count && active; i++) RenderItem(items[i], time, false);
            }
            else
            {
                for (int i = items.Count - 1; i >= 0 && active; i--) RenderItem(items[i], time, true);
            }
        }

        void RenderItem(Item item, float time, bool backwards)
        {
            if (item.callback != null)
            {
                if (item.fired) return;
                if (backwards ? time <= item.time : time >= item.time)
                {
                    item.fired = true;
                    Fire(item.callback);
                }
                return;
            }
            item.tween.SequenceGoto(time - item.time);
        }

        void BeginCycle(int cycle)
        {
            if (loopType == LoopType.Yoyo)
            {
                // The turning point was just played; its callbacks don't fire twice.
                bool backwards = (cycle & 1) == 1;
                foreach (Item item in items)
                {
                    if (item.callback == null) continue;
                    item.fired = backwards ? item.time >= duration : item.time <= 0f;
                }
                return;
            }
            RewindItems();
        }

        void RewindItems()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Item item = items[i];
                if (item.callback != null)
                {
                    item.fired = false;
                }
                else if (item.tween.startupDone && item.tween.active)
                {
                    item.tween.RewindToStart();
                }
            }
        }

        internal override void RewindToStart()
        {
            RewindItems();
            renderedCycle = 0;
            elapsed = 0f;
            isComplete = false;
            appliedOnce = false;
        }

        internal override void OnKilled()
        {
            foreach (Item item in items)
            {
                if (item.tween != null) item.tween.DoKill();
            }
        }
    }
}
