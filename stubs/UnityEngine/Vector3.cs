// Stand-in for UnityEngine.Vector3 (Unity engine, math module).
// A plain 3D float vector with Unity's formulas (normalized is zero below a length of 1e-5,
// == compares with Unity's tolerance, RotateTowards as Unity defines it). No SIMD; only the members
// the game's scripts use plus the few (internal) helpers the other stand-ins need.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector3 : IEquatable<Vector3>
    {
        public float x;
        public float y;
        public float z;

        /// <summary>
        /// Both constants are internal here, while Unity's Vector3 exposes them as public
        /// constants.
        /// </summary>
        internal const float kEpsilon = 0.00001f;
        internal const float kEpsilonNormalSqrt = 1e-15f;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3(float x, float y)
        {
            this.x = x;
            this.y = y;
            z = 0f;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public float sqrMagnitude => x * x + y * y + z * z;

        public Vector3 normalized
        {
            get
            {
                float mag = magnitude;
                return mag > kEpsilon ? this / mag : zero;
            }
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        /// <summary>
        /// forward and back are internal here, though Unity's Vector3.forward and Vector3.back are
        /// public.
        /// </summary>
        internal static Vector3 forward => new Vector3(0f, 0f, 1f);
        internal static Vector3 back => new Vector3(0f, 0f, -1f);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        /// <summary>
        /// Turns current toward target by at most maxRadiansDelta (radians) and moves its length toward
        /// target's length by at most maxMagnitudeDelta.
        /// </summary>
        public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
        {
            float curMag = current.magnitude;
            float tgtMag = target.magnitude;
            if (curMag > kEpsilon && tgtMag > kEpsilon)
            {
                Vector3 curDir = current / curMag;
                Vector3 tgtDir = target / tgtMag;
                float dot = Mathf.Clamp(Dot(curDir, tgtDir), -1f, 1f);
                float newMag = Mathf.MoveTowards(curMag, tgtMag, maxMagnitudeDelta);
                if (dot > 1f - kEpsilon)
                    return MoveTowards(current, target, maxMagnitudeDelta);

                Vector3 axis;
                float angle = (float)Math.Acos(dot);
                if (dot < -1f + kEpsilon)
                {
                    // opposite directions: any axis at right angles will do
                    axis = Cross(curDir, right);
                    if (axis.sqrMagnitude < kEpsilon)
                        axis = Cross(curDir, up);
                    axis = axis.normalized;
                }
                else
                {
                    axis = Cross(curDir, tgtDir).normalized;
                }
                float step = Math.Min(maxRadiansDelta, angle);
                Quaternion q = Quaternion.AngleAxis(step * Mathf.Rad2Deg, axis);
                return (q * curDir) * newMag;
            }
            return MoveTowards(current, target, maxMagnitudeDelta);
        }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 d = target - current;
            float sqr = d.sqrMagnitude;
            if (sqr == 0f || (maxDistanceDelta >= 0f && sqr <= maxDistanceDelta * maxDistanceDelta))
                return target;
            float dist = (float)Math.Sqrt(sqr);
            return current + d / dist * maxDistanceDelta;
        }

        /// <summary>
        /// Dot, Cross and Scale are internal here, while Unity's Vector3 declares all three as
        /// public static methods.
        /// </summary>
        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        internal static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static bool operator ==(Vector3 lhs, Vector3 rhs)
        {
            float dx = lhs.x - rhs.x;
            float dy = lhs.y - rhs.y;
            float dz = lhs.z - rhs.z;
            return dx * dx + dy * dy + dz * dz < 9.99999944E-11f;
        }

        public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);

        public bool Equals(Vector3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object other) => other is Vector3 v && Equals(v);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }
}
