// Stand-in of DOTween (DG.Tweening) for running the game's scripts on .NET without Unity.
// This file: the DO... shortcuts on engine objects (Transform move/rotate/scale/jump/punch/shake,
// Camera ortho size and shake, Material float, SpriteRenderer color and fade) and DOKill. Each
// shortcut makes a tween whose target is the object it was called on (so DOKill and
// DOTween.Kill(target) find it) and reads the start value when the tween starts. DOJump returns a
// Sequence, as DOTween does. Rotations and punches work on euler angles (see ValuePlugins.cs).
// Only the shortcuts and overloads the scripts call exist.
// Written from how the scripts call DOTween, not from DOTween's source.

using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // ---- helpers ----

        internal static TweenerCore<float, float, FloatOptions> FloatTween(object target, DOGetter<float> getter,
            DOSetter<float> setter, float endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<float, float, FloatOptions>(target, getter, setter, endValue, duration,
                new FloatPlugin(snapping));
        }

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector3Tween(object target,
            DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration,
            ValuePlugin<Vector3, Vector3> plugin)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(target, getter, setter, endValue, duration, plugin);
        }

        internal static Tweener ShakeTween(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter,
            float duration, Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            var t = Vector3Tween(target, getter, setter, new Vector3(0f, 0f, 0f), duration,
                new ShakePlugin(strength, vibrato, randomness, fadeOut, snapping));
            t.easeType = Ease.Linear;
            return t;
        }

        static Sequence JumpSequence(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter,
            Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping)
        {
            var jump = Vector3Tween(target, getter, setter, endValue, duration,
                new JumpPlugin(jumpPower, numJumps, snapping));
            jump.easeType = Ease.Linear;
            var s = new Sequence();
            s.target = target;
            s.easeType = Ease.OutQuad;
            s.DoAppend(jump);
            return s;
        }

        static void SetScaleAxis(Transform target, int axis, float value)
        {
            Vector3 s = target.localScale;
            target.localScale = new Vector3(axis == 0 ? value : s.x, axis == 1 ? value : s.y, s.z);
        }

        // ---- Transform: move ----

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue,
            float duration, bool snapping = false)
        {
            return Vector3Tween(target, () => target.position, v => target.position = v, endValue, duration,
                new Vector3Plugin(snapping));
        }

        public static TweenerCore<float, float, FloatOptions> DOMoveY(this Transform target, float endValue,
            float duration, bool snapping = false)
        {
            return FloatTween(target, () => target.position.y, y =>
            {
                Vector3 p = target.position;
                target.position = new Vector3(p.x, y, p.z);
            }, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target,
            Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector3Tween(target, () => target.localPosition, v => target.localPosition = v, endValue, duration,
                new Vector3Plugin(snapping));
        }

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveX(this Transform target, float endValue,
            float duration, bool snapping = false)
        {
            return FloatTween(target, () => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(x, p.y, p.z);
            }, endValue, duration, snapping);
        }

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveY(this Transform target, float endValue,
            float duration, bool snapping = false)
        {
            return FloatTween(target, () => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(p.x, y, p.z);
            }, endValue, duration, snapping);
        }

        /// <summary>Moves the local position by byValue through changes, so other moves (and other blendable tweens) add up.</summary>
        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration,
            bool snapping = false)
        {
            Vector3 applied = new Vector3(0f, 0f, 0f);
            return Vector3Tween(target, () => applied, v =>
            {
                Vector3 p = target.localPosition;
                target.localPosition = new Vector3(p.x + v.x - applied.x, p.y + v.y - applied.y, p.z + v.z - applied.z);
                applied = v;
            }, byValue, duration, new Vector3Plugin(snapping));
        }

        /// <summary>Moves (world position) to endValue in numJumps hops of height jumpPower. A Sequence, default ease OutQuad.</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps,
            float duration, bool snapping = false)
        {
            return JumpSequence(target, () => target.position, v => target.position = v, endValue, jumpPower,
                numJumps, duration, snapping);
        }

        /// <summary>DOJump on the local position.</summary>
        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps,
            float duration, bool snapping = false)
        {
            return JumpSequence(target, () => target.localPosition, v => target.localPosition = v, endValue,
                jumpPower, numJumps, duration, snapping);
        }

        // ---- Transform: rotate ----

        /// <summary>Rotates (world) to the euler angles endValue.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DORotate(this Transform target, Vector3 endValue,
            float duration, RotateMode mode = RotateMode.Fast)
        {
            return Vector3Tween(target, () => target.eulerAngles,
                v => target.rotation = Quaternion.Euler(v.x, v.y, v.z), endValue, duration, new RotationPlugin(mode));
        }

        /// <summary>Rotates (local) to the euler angles endValue.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalRotate(this Transform target,
            Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Vector3Tween(target, () => target.localEulerAngles,
                v => target.localRotation = Quaternion.Euler(v.x, v.y, v.z), endValue, duration,
                new RotationPlugin(mode));
        }

        /// <summary>Swings the local rotation by the euler angles punch and back to where it was.</summary>
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f)
        {
            var t = Vector3Tween(target, () => target.localEulerAngles,
                v => target.localRotation = Quaternion.Euler(v.x, v.y, v.z), new Vector3(0f, 0f, 0f), duration,
                new PunchPlugin(punch, vibrato, elasticity));
            t.easeType = Ease.Linear;
            return t;
        }

        // ---- Transform: scale ----

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue,
            float duration)
        {
            return Vector3Tween(target, () => target.localScale, v => target.localScale = v, endValue, duration,
                new Vector3Plugin());
        }

        /// <summary>Scales uniformly to endValue on all three axes.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue,
            float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static TweenerCore<float, float, FloatOptions> DOScaleX(this Transform target, float endValue,
            float duration)
        {
            return FloatTween(target, () => target.localScale.x, x => SetScaleAxis(target, 0, x), endValue, duration);
        }

        public static TweenerCore<float, float, FloatOptions> DOScaleY(this Transform target, float endValue,
            float duration)
        {
            return FloatTween(target, () => target.localScale.y, y => SetScaleAxis(target, 1, y), endValue, duration);
        }

        /// <summary>Pumps the local scale towards scale + punch and back to where it was.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f)
        {
            var t = Vector3Tween(target, () => target.localScale, v => target.localScale = v,
                new Vector3(0f, 0f, 0f), duration, new PunchPlugin(punch, vibrato, elasticity));
            t.easeType = Ease.Linear;
            return t;
        }

        // ---- Transform: shake ----

        /// <summary>Shakes the world position by up to strength in x and y, back to the start at the end.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f,
            int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true,
            ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return ShakeTween(target, () => target.position, v => target.position = v, duration,
                new Vector3(strength, strength, 0f), vibrato, randomness, snapping, fadeOut);
        }

        /// <summary>Shakes the world position by up to strength per axis, back to the start at the end.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength,
            int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true,
            ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return ShakeTween(target, () => target.position, v => target.position = v, duration, strength, vibrato,
                randomness, snapping, fadeOut);
        }

        // ---- Camera ----

        public static TweenerCore<float, float, FloatOptions> DOOrthoSize(this Camera target, float endValue,
            float duration)
        {
            return FloatTween(target, () => target.orthographicSize, v => target.orthographicSize = v, endValue,
                duration);
        }

        /// <summary>Shakes the camera's position by up to strength in x and y, back to the start at the end.</summary>
        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f,
            int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return ShakeTween(target, () => target.transform.position, v => target.transform.position = v, duration,
                new Vector3(strength, strength, 0f), vibrato, randomness, false, fadeOut);
        }

        // ---- Material ----

        /// <summary>Tweens the material's float property.</summary>
        public static TweenerCore<float, float, FloatOptions> DOFloat(this Material target, float endValue,
            string property, float duration)
        {
            return FloatTween(target, () => target.GetFloat(property), v => target.SetFloat(property, v), endValue,
                duration);
        }

        // ---- SpriteRenderer ----

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue,
            float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c,
                endValue, duration, new ColorPlugin());
        }

        /// <summary>Tweens the alpha of the sprite's color.</summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(this SpriteRenderer target, float endValue,
            float duration)
        {
            return FloatTween(target, () => target.color.a, a =>
            {
                Color c = target.color;
                target.color = new Color(c.r, c.g, c.b, a);
            }, endValue, duration);
        }

        // ---- Kill ----

        /// <summary>Kills the tweens whose target is this component (complete: to their end first, OnComplete fires).</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        /// <summary>Kills the tweens whose target is this material.</summary>
        public static int DOKill(this Material target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
