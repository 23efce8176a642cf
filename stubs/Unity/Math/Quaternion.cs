// Stand-in for UnityEngine.Quaternion (Unity's conventions: Euler order Z, then X, then Y; angles in degrees).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public partial struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float i_Angle, Vector3 i_Axis)
        {
            Vector3 l_Axis = Vector3.Normalize(i_Axis);
            float l_Half = i_Angle * Mathf.Deg2Rad * 0.5f;
            float l_Sin = MathF.Sin(l_Half);
            return new Quaternion(l_Axis.x * l_Sin, l_Axis.y * l_Sin, l_Axis.z * l_Sin, MathF.Cos(l_Half));
        }

        public static Quaternion Euler(float i_X, float i_Y, float i_Z)
        {
            return AngleAxis(i_Y, Vector3.up) * AngleAxis(i_X, Vector3.right) * AngleAxis(i_Z, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 i_Euler) => Euler(i_Euler.x, i_Euler.y, i_Euler.z);

        public Vector3 eulerAngles
        {
            get
            {
                float l_M12 = 2f * (y * z - w * x);
                float l_X, l_Y, l_Z;
                if (MathF.Abs(l_M12) < 0.999999f)
                {
                    l_X = MathF.Asin(-l_M12);
                    l_Y = MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
                    l_Z = MathF.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
                }
                else
                {
                    l_X = l_M12 < 0f ? MathF.PI * 0.5f : -MathF.PI * 0.5f;
                    l_Y = MathF.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
                    l_Z = 0f;
                }
                return new Vector3(WrapDegrees(l_X * Mathf.Rad2Deg), WrapDegrees(l_Y * Mathf.Rad2Deg), WrapDegrees(l_Z * Mathf.Rad2Deg));
            }
        }

        private static float WrapDegrees(float i_Angle)
        {
            float l_Result = i_Angle % 360f;
            if (l_Result < 0f)
            {
                l_Result += 360f;
            }
            return l_Result >= 359.9999f ? 0f : l_Result;
        }

        public static Quaternion FromToRotation(Vector3 i_From, Vector3 i_To)
        {
            Vector3 l_From = Vector3.Normalize(i_From);
            Vector3 l_To = Vector3.Normalize(i_To);
            float l_Dot = Vector3.Dot(l_From, l_To);
            if (l_Dot >= 0.999999f)
            {
                return identity;
            }
            if (l_Dot <= -0.999999f)
            {
                Vector3 l_Axis = Vector3.Cross(Vector3.right, l_From);
                if (l_Axis.sqrMagnitude < 1E-06f)
                {
                    l_Axis = Vector3.Cross(Vector3.up, l_From);
                }
                return AngleAxis(180f, l_Axis);
            }
            Vector3 l_Cross = Vector3.Cross(l_From, l_To);
            return Normalize(new Quaternion(l_Cross.x, l_Cross.y, l_Cross.z, 1f + l_Dot));
        }

        public static Quaternion LookRotation(Vector3 i_Forward, Vector3 i_Up)
        {
            Vector3 l_Z = Vector3.Normalize(i_Forward);
            // In this stub a zero forward vector returns identity without any message. Unity also
            // returns identity here, but it logs a message first.
            if (l_Z == Vector3.zero)
            {
                return identity;
            }
            Vector3 l_X = Vector3.Cross(i_Up, l_Z);
            if (l_X.sqrMagnitude < 1E-10f)
            {
                return FromToRotation(Vector3.forward, l_Z);
            }
            l_X = Vector3.Normalize(l_X);
            Vector3 l_Y = Vector3.Cross(l_Z, l_X);
            float l_Trace = l_X.x + l_Y.y + l_Z.z;
            Quaternion l_Q;
            if (l_Trace > 0f)
            {
                float l_S = MathF.Sqrt(l_Trace + 1f) * 2f;
                l_Q = new Quaternion((l_Y.z - l_Z.y) / l_S, (l_Z.x - l_X.z) / l_S, (l_X.y - l_Y.x) / l_S, 0.25f * l_S);
            }
            else if (l_X.x > l_Y.y && l_X.x > l_Z.z)
            {
                float l_S = MathF.Sqrt(1f + l_X.x - l_Y.y - l_Z.z) * 2f;
                l_Q = new Quaternion(0.25f * l_S, (l_Y.x + l_X.y) / l_S, (l_Z.x + l_X.z) / l_S, (l_Y.z - l_Z.y) / l_S);
            }
            else if (l_Y.y > l_Z.z)
            {
                float l_S = MathF.Sqrt(1f + l_Y.y - l_X.x - l_Z.z) * 2f;
                l_Q = new Quaternion((l_Y.x + l_X.y) / l_S, 0.25f * l_S, (l_Z.y + l_Y.z) / l_S, (l_Z.x - l_X.z) / l_S);
            }
            else
            {
                float l_S = MathF.Sqrt(1f + l_Z.z - l_X.x - l_Y.y) * 2f;
                l_Q = new Quaternion((l_Z.x + l_X.z) / l_S, (l_Z.y + l_Y.z) / l_S, 0.25f * l_S, (l_X.y - l_Y.x) / l_S);
            }
            return Normalize(l_Q);
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Quaternion Normalize(Quaternion q)
        {
            float l_Mag = MathF.Sqrt(Dot(q, q));
            return l_Mag < 1E-06f ? identity : new Quaternion(q.x / l_Mag, q.y / l_Mag, q.z / l_Mag, q.w / l_Mag);
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float l_Norm = Dot(q, q);
            return l_Norm < 1E-12f ? q : new Quaternion(-q.x / l_Norm, -q.y / l_Norm, -q.z / l_Norm, q.w / l_Norm);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float l_Sign = Dot(a, b) < 0f ? -1f : 1f;
            return Normalize(new Quaternion(a.x + (l_Sign * b.x - a.x) * t, a.y + (l_Sign * b.y - a.y) * t,
                                            a.z + (l_Sign * b.z - a.z) * t, a.w + (l_Sign * b.w - a.w) * t));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                                  a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                                  a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                                  a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 l_Q = new Vector3(q.x, q.y, q.z);
            Vector3 l_T = 2f * Vector3.Cross(l_Q, v);
            return v + q.w * l_T + Vector3.Cross(l_Q, l_T);
        }

        public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public bool Equals(Quaternion other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
    }
}
