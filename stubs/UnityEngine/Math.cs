// Stand-in for the Unity engine, which no registry serves: the math types that src/ calls. Unity's
// axes are left-handed (x right, y up, z forward); the quaternion arithmetic is the same.
using System;
using Num = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new(0, 0, 0);
        public float magnitude => Mathf.Sqrt(x * x + y * y + z * z);
        // A zero vector stays zero instead of dividing by zero.
        public Vector3 normalized => magnitude > 0 ? this * (1 / magnitude) : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float k) => new(a.x * k, a.y * k, a.z * k);
        public static Vector3 operator *(float k, Vector3 a) => a * k;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);

        // Degrees between the two directions; 0 when either is zero.
        public static float Angle(Vector3 from, Vector3 to)
        {
            float lengths = from.magnitude * to.magnitude;
            return lengths > 0 ? MathF.Acos(Mathf.Clamp(Num.Vector3.Dot(from.N, to.N) / lengths, -1, 1)) * 180 / Mathf.PI : 0;
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";

        internal Num.Vector3 N => new(x, y, z);
        internal static Vector3 From(Num.Vector3 v) => new(v.X, v.Y, v.Z);
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    }

    public struct Rect
    {
        public float width;
    }

    public struct Quaternion
    {
        private readonly Num.Quaternion q;

        internal Quaternion(Num.Quaternion q)
        {
            this.q = q;
        }

        internal static Quaternion identity => new(Num.Quaternion.Identity);
        internal Quaternion inverse => new(Num.Quaternion.Inverse(q));

        // Unity's order: z first, then x, then y; positive x pitches the nose down.
        public static Quaternion Euler(float x, float y, float z) => new(Num.Quaternion.CreateFromYawPitchRoll(y * Mathf.PI / 180, x * Mathf.PI / 180, z * Mathf.PI / 180));

        // Each angle in 0..360, read back in Euler's order from where the axes point.
        public Vector3 eulerAngles
        {
            get
            {
                Vector3 forward = this * new Vector3(0, 0, 1), right = this * new Vector3(1, 0, 0), up = this * new Vector3(0, 1, 0);
                // Straight up or down, yaw and roll turn about one axis: roll is taken as 0.
                bool locked = Mathf.Abs(forward.y) > 0.9999f;
                float yaw = locked ? MathF.Atan2(-right.z, right.x) : MathF.Atan2(forward.x, forward.z);
                return new(Degrees(MathF.Asin(Mathf.Clamp(-forward.y, -1, 1))), Degrees(yaw), locked ? 0 : Degrees(MathF.Atan2(right.y, up.y)));
            }
        }

        private static float Degrees(float radians) => (radians * 180 / Mathf.PI % 360 + 360) % 360;

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, new Vector3(0, 1, 0));

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            // A zero forward normalizes to NaN here, giving a NaN rotation; Unity instead logs a
            // warning and returns the identity.
            Num.Vector3 z = Num.Vector3.Normalize(forward.N);
            Num.Vector3 x = Num.Vector3.Normalize(Num.Vector3.Cross(upwards.N, z));
            Num.Vector3 y = Num.Vector3.Cross(z, x);
            return new(Num.Quaternion.CreateFromRotationMatrix(new(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1)));
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = MathF.Acos(MathF.Min(MathF.Abs(Num.Quaternion.Dot(from.q, to.q)), 1)) * 360 / Mathf.PI;
            return angle <= maxDegreesDelta ? to : new(Num.Quaternion.Slerp(from.q, to.q, maxDegreesDelta / angle));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.q * b.q);
        public static Vector3 operator *(Quaternion rotation, Vector3 point) => Vector3.From(Num.Vector3.Transform(point.N, rotation.q));

        internal static Quaternion AngleAxis(float radians, Vector3 axis) => new(Num.Quaternion.CreateFromAxisAngle(axis.N, radians));
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;

        /// <summary>
        /// Math.Clamp throws ArgumentException when min exceeds max; Unity's Mathf.Clamp does not
        /// throw.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Sin(float f) => MathF.Sin(f);
    }

    public static class Random
    {
        /// <summary>
        /// NextSingle stays below 1, so this never returns max; Unity's float Range can return max.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + System.Random.Shared.NextSingle() * (maxInclusive - minInclusive);
    }
}
