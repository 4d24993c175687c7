// Stand-in of DOTween (DG.Tweening) for running the game's scripts on .NET without Unity.
// This file: the stand-in's own value plug-ins that TweenerCore uses to turn start, end and an
// eased progress into a value: float/int/Vector2/Vector3/Color interpolation (optionally snapped to
// whole numbers), euler rotation (RotateMode Fast = shortest way per axis, FastBeyond360 = as
// given, LocalAxisAdd = added to the current angles), shake (a random zig-zag around the start
// value, fading out if asked, that ends at the start), punch (a decaying oscillation towards
// start + punch that returns to the start) and jump (a straight move plus numJumps parabolic
// hops of the given height). Rotations are worked on euler angles, which is exact for the
// single-axis (z) turns of a 2D game and an approximation for combined 3D rotations.
// Shake directions use UnityEngine.Random, as the engine's tweens do.
// Written from how the scripts call DOTween, not from DOTween's source.

using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Plugins
{
    /// <summary>Turns stored start/end values and a progress into the value a tween sets.</summary>
    internal abstract class ValuePlugin<T1, T2>
    {
        internal abstract T2 ToStored(T1 value);

        /// <summary>progress is the eased time (0 = start, 1 = end; beyond for overshoot or Incremental loops).</summary>
        internal abstract T1 Evaluate(T2 start, T2 end, float progress);

        internal abstract T2 Add(T2 a, T2 b);

        /// <summary>Called once when the tween starts, after start (and a relative end) are known.</summary>
        internal virtual void Startup(Tween tween, ref T2 start, ref T2 end)
        {
        }
    }

    internal sealed class FloatPlugin : ValuePlugin<float, float>
    {
        readonly bool snapping;

        internal FloatPlugin(bool snapping = false)
        {
            this.snapping = snapping;
        }

        internal override float ToStored(float value) => value;

        internal override float Add(float a, float b) => a + b;

        internal override float Evaluate(float start, float end, float progress)
        {
            float v = start + (end - start) * progress;
            return snapping ? MathF.Round(v) : v;
        }
    }

    internal sealed class IntPlugin : ValuePlugin<int, int>
    {
        internal override int ToStored(int value) => value;

        internal override int Add(int a, int b) => a + b;

        internal override int Evaluate(int start, int end, float progress)
        {
            return (int)Math.Round(start + (end - start) * (double)progress, MidpointRounding.AwayFromZero);
        }
    }

    internal sealed class Vector2Plugin : ValuePlugin<Vector2, Vector2>
    {
        readonly bool snapping;

        internal Vector2Plugin(bool snapping = false)
        {
            this.snapping = snapping;
        }

        internal override Vector2 ToStored(Vector2 value) => value;

        internal override Vector2 Add(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        internal override Vector2 Evaluate(Vector2 start, Vector2 end, float progress)
        {
            float x = start.x + (end.x - start.x) * progress;
            float y = start.y + (end.y - start.y) * progress;
            if (snapping)
            {
                x = MathF.Round(x);
                y = MathF.Round(y);
            }
            return new Vector2(x, y);
        }
    }

    internal class Vector3Plugin : ValuePlugin<Vector3, Vector3>
    {
        private readonly bool snapping;

        internal Vector3Plugin(bool snapping = false)
        {
            this.snapping = snapping;
        }

        internal override Vector3 ToStored(Vector3 value) => value;

        internal override Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        internal override Vector3 Evaluate(Vector3 start, Vector3 end, float progress)
        {
            return Snap(new Vector3(
                start.x + (end.x - start.x) * progress,
                start.y + (end.y - start.y) * progress,
                start.z + (end.z - start.z) * progress));
        }

        protected Vector3 Snap(Vector3 v)
        {
            if (!snapping) return v;
            return new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z));
        }
    }

    internal sealed class ColorPlugin : ValuePlugin<Color, Color>
    {
        internal override Color ToStored(Color value) => value;

        internal override Color Add(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);

        internal override Color Evaluate(Color start, Color end, float progress)
        {
            return new Color(
                start.r + (end.r - start.r) * progress,
                start.g + (end.g - start.g) * progress,
                start.b + (end.b - start.b) * progress,
                start.a + (end.a - start.a) * progress);
        }
    }

    /// <summary>Euler angles; the setter turns them into a rotation.</summary>
    internal sealed class RotationPlugin : Vector3Plugin
    {
        readonly RotateMode mode;

        internal RotationPlugin(RotateMode mode)
        {
            this.mode = mode;
        }

        internal override void Startup(Tween tween, ref Vector3 start, ref Vector3 end)
        {
            if (tween.isRelative) return;
            switch (mode)
            {
                case RotateMode.Fast:
                    end = new Vector3(
                        start.x + DeltaAngle(start.x, end.x),
                        start.y + DeltaAngle(start.y, end.y),
                        start.z + DeltaAngle(start.z, end.z));
                    break;
                case RotateMode.LocalAxisAdd:
                    end = Add(start, end);
                    break;
            }
        }

        static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            else if (d < -180f) d += 360f;
            return d;
        }
    }

    /// <summary>A random zig-zag around the start value; end is not used.</summary>
    internal sealed class ShakePlugin : Vector3Plugin
    {
        readonly Vector3 strength;
        readonly int vibrato;
        readonly float randomness;
        readonly bool fadeOut;
        Vector3[] path;

        internal ShakePlugin(Vector3 strength, int vibrato, float randomness, bool fadeOut, bool snapping)
            : base(snapping)
        {
            this.strength = strength;
            this.vibrato = vibrato;
            this.randomness = Math.Clamp(randomness, 0f, 180f);
            this.fadeOut = fadeOut;
        }

        internal override void Startup(Tween tween, ref Vector3 start, ref Vector3 end)
        {
            // Points are evenly spaced in time: zero, vibrato-per-second random offsets, zero.
            int segments = Math.Max(2, (int)Math.Round(Math.Max(1, vibrato) * tween.duration));
            path = new Vector3[segments + 1];
            path[0] = new Vector3(0f, 0f, 0f);
            path[segments] = new Vector3(0f, 0f, 0f);
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 1; i < segments; i++)
            {
                float magnitude = fadeOut ? 1f - (float)(i - 1) / (segments - 1) : 1f;
                float radians = angle * MathF.PI / 180f;
                float z = strength.z != 0f ? strength.z * UnityEngine.Random.Range(-1f, 1f) : 0f;
                path[i] = new Vector3(
                    MathF.Cos(radians) * strength.x * magnitude,
                    MathF.Sin(radians) * strength.y * magnitude,
                    z * magnitude);
                angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
            }
        }

        internal override Vector3 Evaluate(Vector3 start, Vector3 end, float progress)
        {
            if (path == null || progress <= 0f || progress >= 1f) return Snap(start);
            float f = progress * (path.Length - 1);
            int i = (int)f;
            float frac = f - i;
            Vector3 a = path[i];
            Vector3 b = path[i + 1];
            return Snap(new Vector3(
                start.x + a.x + (b.x - a.x) * frac,
                start.y + a.y + (b.y - a.y) * frac,
                start.z + a.z + (b.z - a.z) * frac));
        }
    }

    /// <summary>A decaying oscillation towards start + punch that ends at the start; end is not used.</summary>
    internal sealed class PunchPlugin : Vector3Plugin
    {
        readonly Vector3 punch;
        readonly int vibrato;
        readonly float elasticity;

        internal PunchPlugin(Vector3 punch, int vibrato, float elasticity, bool snapping = false)
            : base(snapping)
        {
            this.punch = punch;
            this.vibrato = Math.Max(0, vibrato);
            this.elasticity = Math.Clamp(elasticity, 0f, 1f);
        }

        internal override Vector3 Evaluate(Vector3 start, Vector3 end, float progress)
        {
            if (progress <= 0f || progress >= 1f) return Snap(start);
            // vibrato + 1 half-waves; the backswings are scaled by the elasticity.
            float wave = MathF.Sin(progress * MathF.PI * (vibrato + 1));
            if (wave < 0f) wave *= elasticity;
            float k = wave * (1f - progress);
            return Snap(new Vector3(start.x + punch.x * k, start.y + punch.y * k, start.z + punch.z * k));
        }
    }

    /// <summary>A straight move from start to end plus numJumps hops of jumpPower along world up.</summary>
    internal sealed class JumpPlugin : Vector3Plugin
    {
        readonly float jumpPower;
        readonly int numJumps;

        internal JumpPlugin(float jumpPower, int numJumps, bool snapping)
            : base(snapping)
        {
            this.jumpPower = jumpPower;
            this.numJumps = Math.Max(1, numJumps);
        }

        internal override Vector3 Evaluate(Vector3 start, Vector3 end, float progress)
        {
            float p = Math.Clamp(progress, 0f, 1f);
            float hop = p * numJumps;
            float phase = hop - MathF.Floor(hop);
            if (p >= 1f) phase = 0f;
            float height = jumpPower * 4f * phase * (1f - phase);
            return Snap(new Vector3(
                start.x + (end.x - start.x) * progress,
                start.y + (end.y - start.y) * progress + height,
                start.z + (end.z - start.z) * progress));
        }
    }
}
