// Stand-in for Microsoft XNA Framework 3.1: Matrix and Quaternion (row vectors, v * M; right-handed).
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct Matrix : IEquatable<Matrix>
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity => new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        public Vector3 Right { get => new Vector3(M11, M12, M13); set { M11 = value.X; M12 = value.Y; M13 = value.Z; } }
        public Vector3 Left { get => -Right; set => Right = -value; }
        public Vector3 Up { get => new Vector3(M21, M22, M23); set { M21 = value.X; M22 = value.Y; M23 = value.Z; } }
        public Vector3 Down { get => -Up; set => Up = -value; }
        public Vector3 Backward { get => new Vector3(M31, M32, M33); set { M31 = value.X; M32 = value.Y; M33 = value.Z; } }
        public Vector3 Forward { get => -Backward; set => Backward = -value; }
        public Vector3 Translation { get => new Vector3(M41, M42, M43); set { M41 = value.X; M42 = value.Y; M43 = value.Z; } }

        public static Matrix CreateTranslation(Vector3 p) => CreateTranslation(p.X, p.Y, p.Z);
        public static Matrix CreateTranslation(float x, float y, float z) => new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1);
        public static Matrix CreateScale(float s) => CreateScale(s, s, s);
        public static Matrix CreateScale(Vector3 s) => CreateScale(s.X, s.Y, s.Z);
        public static Matrix CreateScale(float x, float y, float z) => new Matrix(x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1);

        public static Matrix CreateRotationX(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return new Matrix(1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationY(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return new Matrix(c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationZ(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return new Matrix(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle), t = 1f - c;
            float x = axis.X, y = axis.Y, z = axis.Z;
            return new Matrix(
                x * x * t + c, x * y * t + z * s, x * z * t - y * s, 0,
                x * y * t - z * s, y * y * t + c, y * z * t + x * s, 0,
                x * z * t + y * s, y * z * t - x * s, z * z * t + c, 0,
                0, 0, 0, 1);
        }

        public static void CreateFromAxisAngle(ref Vector3 axis, float angle, out Matrix result) { result = CreateFromAxisAngle(axis, angle); }

        public static Matrix CreateFromQuaternion(Quaternion q)
        {
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z, xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
            float xw = q.X * q.W, yw = q.Y * q.W, zw = q.Z * q.W;
            return new Matrix(
                1 - 2 * (yy + zz), 2 * (xy + zw), 2 * (xz - yw), 0,
                2 * (xy - zw), 1 - 2 * (xx + zz), 2 * (yz + xw), 0,
                2 * (xz + yw), 2 * (yz - xw), 1 - 2 * (xx + yy), 0,
                0, 0, 0, 1);
        }

        public static void CreateFromQuaternion(ref Quaternion q, out Matrix result) { result = CreateFromQuaternion(q); }

        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll) =>
            CreateFromQuaternion(Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = Vector3.Normalize(cameraPosition - cameraTarget);
            Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -Vector3.Dot(x, cameraPosition), -Vector3.Dot(y, cameraPosition), -Vector3.Dot(z, cameraPosition), 1);
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            float ys = 1f / (float)Math.Tan(fieldOfView * 0.5f), d = nearPlaneDistance - farPlaneDistance;
            return new Matrix(ys / aspectRatio, 0, 0, 0, 0, ys, 0, 0, 0, 0, farPlaneDistance / d, -1,
                0, 0, nearPlaneDistance * farPlaneDistance / d, 0);
        }

        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane) =>
            new Matrix(2 / (right - left), 0, 0, 0, 0, 2 / (top - bottom), 0, 0, 0, 0, 1 / (zNearPlane - zFarPlane), 0,
                (left + right) / (left - right), (top + bottom) / (bottom - top), zNearPlane / (zNearPlane - zFarPlane), 1);

        public static Matrix CreateWorld(Vector3 position, Vector3 forward, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(-forward);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, position.X, position.Y, position.Z, 1);
        }

        public static Matrix CreateBillboard(Vector3 objectPosition, Vector3 cameraPosition, Vector3 cameraUpVector, Vector3? cameraForwardVector)
        {
            Vector3 z = objectPosition - cameraPosition;
            z = z.LengthSquared() < 1e-4f ? (cameraForwardVector.HasValue ? -cameraForwardVector.Value : Vector3.Forward) : Vector3.Normalize(z);
            Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, objectPosition.X, objectPosition.Y, objectPosition.Z, 1);
        }

        public static Matrix Transpose(Matrix m) => new Matrix(
            m.M11, m.M21, m.M31, m.M41, m.M12, m.M22, m.M32, m.M42, m.M13, m.M23, m.M33, m.M43, m.M14, m.M24, m.M34, m.M44);

        public static void Transpose(ref Matrix m, out Matrix result) { result = Transpose(m); }

        public static Matrix Invert(Matrix m)
        {
            float s0 = m.M11 * m.M22 - m.M21 * m.M12, s1 = m.M11 * m.M23 - m.M21 * m.M13, s2 = m.M11 * m.M24 - m.M21 * m.M14;
            float s3 = m.M12 * m.M23 - m.M22 * m.M13, s4 = m.M12 * m.M24 - m.M22 * m.M14, s5 = m.M13 * m.M24 - m.M23 * m.M14;
            float c5 = m.M33 * m.M44 - m.M43 * m.M34, c4 = m.M32 * m.M44 - m.M42 * m.M34, c3 = m.M32 * m.M43 - m.M42 * m.M33;
            float c2 = m.M31 * m.M44 - m.M41 * m.M34, c1 = m.M31 * m.M43 - m.M41 * m.M33, c0 = m.M31 * m.M42 - m.M41 * m.M32;
            float i = 1f / (s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0);
            return new Matrix(
                (m.M22 * c5 - m.M23 * c4 + m.M24 * c3) * i, (-m.M12 * c5 + m.M13 * c4 - m.M14 * c3) * i,
                (m.M42 * s5 - m.M43 * s4 + m.M44 * s3) * i, (-m.M32 * s5 + m.M33 * s4 - m.M34 * s3) * i,
                (-m.M21 * c5 + m.M23 * c2 - m.M24 * c1) * i, (m.M11 * c5 - m.M13 * c2 + m.M14 * c1) * i,
                (-m.M41 * s5 + m.M43 * s2 - m.M44 * s1) * i, (m.M31 * s5 - m.M33 * s2 + m.M34 * s1) * i,
                (m.M21 * c4 - m.M22 * c2 + m.M24 * c0) * i, (-m.M11 * c4 + m.M12 * c2 - m.M14 * c0) * i,
                (m.M41 * s4 - m.M42 * s2 + m.M44 * s0) * i, (-m.M31 * s4 + m.M32 * s2 - m.M34 * s0) * i,
                (-m.M21 * c3 + m.M22 * c1 - m.M23 * c0) * i, (m.M11 * c3 - m.M12 * c1 + m.M13 * c0) * i,
                (-m.M41 * s3 + m.M42 * s1 - m.M43 * s0) * i, (m.M31 * s3 - m.M32 * s1 + m.M33 * s0) * i);
        }

        public static void Invert(ref Matrix m, out Matrix result) { result = Invert(m); }

        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            translation = Translation;
            Vector3 r = Right, u = Up, b = Backward;
            scale = new Vector3(r.Length(), u.Length(), b.Length());
            if (Vector3.Dot(Vector3.Cross(r, u), b) < 0)
                scale.X = -scale.X;
            if (scale.X == 0 || scale.Y == 0 || scale.Z == 0)
            {
                rotation = Quaternion.Identity;
                return false;
            }
            Matrix m = Identity;
            m.Right = r / scale.X;
            m.Up = u / scale.Y;
            m.Backward = b / scale.Z;
            rotation = Quaternion.CreateFromRotationMatrix(m);
            return true;
        }

        public static Matrix Multiply(Matrix a, Matrix b) => new Matrix(
            a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41, a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
            a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43, a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
            a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41, a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
            a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43, a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
            a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41, a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
            a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43, a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
            a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41, a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
            a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43, a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44);

        public static void Multiply(ref Matrix a, ref Matrix b, out Matrix result) { result = Multiply(a, b); }
        public static Matrix Multiply(Matrix m, float s) => new Matrix(
            m.M11 * s, m.M12 * s, m.M13 * s, m.M14 * s, m.M21 * s, m.M22 * s, m.M23 * s, m.M24 * s,
            m.M31 * s, m.M32 * s, m.M33 * s, m.M34 * s, m.M41 * s, m.M42 * s, m.M43 * s, m.M44 * s);
        public static Matrix Add(Matrix a, Matrix b) => new Matrix(
            a.M11 + b.M11, a.M12 + b.M12, a.M13 + b.M13, a.M14 + b.M14, a.M21 + b.M21, a.M22 + b.M22, a.M23 + b.M23, a.M24 + b.M24,
            a.M31 + b.M31, a.M32 + b.M32, a.M33 + b.M33, a.M34 + b.M34, a.M41 + b.M41, a.M42 + b.M42, a.M43 + b.M43, a.M44 + b.M44);
        public static void Add(ref Matrix a, ref Matrix b, out Matrix result) { result = Add(a, b); }
        public static Matrix Subtract(Matrix a, Matrix b) => Add(a, -b);

        public static Matrix operator *(Matrix a, Matrix b) => Multiply(a, b);
        public static Matrix operator *(Matrix m, float s) => Multiply(m, s);
        public static Matrix operator *(float s, Matrix m) => Multiply(m, s);
        public static Matrix operator +(Matrix a, Matrix b) => Add(a, b);
        public static Matrix operator -(Matrix a, Matrix b) => Add(a, -b);
        public static Matrix operator -(Matrix m) => Multiply(m, -1f);
        public static bool operator ==(Matrix a, Matrix b) =>
            a.M11 == b.M11 && a.M12 == b.M12 && a.M13 == b.M13 && a.M14 == b.M14 && a.M21 == b.M21 && a.M22 == b.M22 && a.M23 == b.M23 && a.M24 == b.M24 &&
            a.M31 == b.M31 && a.M32 == b.M32 && a.M33 == b.M33 && a.M34 == b.M34 && a.M41 == b.M41 && a.M42 == b.M42 && a.M43 == b.M43 && a.M44 == b.M44;
        public static bool operator !=(Matrix a, Matrix b) => !(a == b);

        public bool Equals(Matrix other) => this == other;
        public override bool Equals(object obj) => obj is Matrix m && this == m;
        public override int GetHashCode() => Right.GetHashCode() ^ Up.GetHashCode() * 3 ^ Backward.GetHashCode() * 7 ^ Translation.GetHashCode() * 11
            ^ new Vector4(M14, M24, M34, M44).GetHashCode() * 13;
        public override string ToString() =>
            $"{{ {{M11:{M11} M12:{M12} M13:{M13} M14:{M14}}} {{M21:{M21} M22:{M22} M23:{M23} M24:{M24}}} " +
            $"{{M31:{M31} M32:{M32} M33:{M33} M34:{M34}}} {{M41:{M41} M42:{M42} M43:{M43} M44:{M44}}} }}";
    }

    [Serializable, StructLayout(LayoutKind.Sequential)]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X, Y, Z, W;

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Quaternion(Vector3 vectorPart, float scalarPart) { X = vectorPart.X; Y = vectorPart.Y; Z = vectorPart.Z; W = scalarPart; }

        public static Quaternion Identity => new Quaternion(0, 0, 0, 1);

        public float Length() => (float)Math.Sqrt(LengthSquared());
        public float LengthSquared() => X * X + Y * Y + Z * Z + W * W;
        public void Normalize() { this = Normalize(this); }
        public void Conjugate() { X = -X; Y = -Y; Z = -Z; }

        public static Quaternion Normalize(Quaternion q) => q * (1f / q.Length());
        public static Quaternion Conjugate(Quaternion q) => new Quaternion(-q.X, -q.Y, -q.Z, q.W);
        public static Quaternion Inverse(Quaternion q) => Conjugate(q) * (1f / q.LengthSquared());
        public static float Dot(Quaternion a, Quaternion b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float s = (float)Math.Sin(angle * 0.5f);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(angle * 0.5f));
        }

        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll) =>
            CreateFromAxisAngle(Vector3.UnitY, yaw) * CreateFromAxisAngle(Vector3.UnitX, pitch) * CreateFromAxisAngle(Vector3.UnitZ, roll);

        public static Quaternion CreateFromRotationMatrix(Matrix m)
        {
            float t = m.M11 + m.M22 + m.M33, s;
            if (t > 0)
            {
                s = (float)Math.Sqrt(t + 1f) * 2f;
                return new Quaternion((m.M23 - m.M32) / s, (m.M31 - m.M13) / s, (m.M12 - m.M21) / s, s * 0.25f);
            }
            if (m.M11 >= m.M22 && m.M11 >= m.M33)
            {
                s = (float)Math.Sqrt(1f + m.M11 - m.M22 - m.M33) * 2f;
                return new Quaternion(s * 0.25f, (m.M12 + m.M21) / s, (m.M13 + m.M31) / s, (m.M23 - m.M32) / s);
            }
            if (m.M22 > m.M33)
            {
                s = (float)Math.Sqrt(1f + m.M22 - m.M11 - m.M33) * 2f;
                return new Quaternion((m.M12 + m.M21) / s, s * 0.25f, (m.M23 + m.M32) / s, (m.M31 - m.M13) / s);
            }
            s = (float)Math.Sqrt(1f + m.M33 - m.M11 - m.M22) * 2f;
            return new Quaternion((m.M13 + m.M31) / s, (m.M23 + m.M32) / s, s * 0.25f, (m.M12 - m.M21) / s);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            float d = Dot(a, b), sign = 1f;
            if (d < 0) { d = -d; sign = -1f; }
            float wa = 1f - t, wb = t;
            if (d < 0.9999f)
            {
                float th = (float)Math.Acos(d), s = (float)Math.Sin(th);
                wa = (float)Math.Sin(wa * th) / s;
                wb = (float)Math.Sin(wb * th) / s;
            }
            return a * wa + b * (wb * sign);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) =>
            Normalize(a * (1f - t) + b * (Dot(a, b) < 0 ? -t : t));

        public static Quaternion Multiply(Quaternion a, Quaternion b) => new Quaternion(
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
            a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
            a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
            a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

        // Rotation by value1 followed by rotation by value2.
        public static Quaternion Concatenate(Quaternion value1, Quaternion value2) => Multiply(value2, value1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => Multiply(a, b);
        public static Quaternion operator *(Quaternion q, float s) => new Quaternion(q.X * s, q.Y * s, q.Z * s, q.W * s);
        public static Quaternion operator +(Quaternion a, Quaternion b) => new Quaternion(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        public static Quaternion operator -(Quaternion a, Quaternion b) => new Quaternion(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
        public static Quaternion operator -(Quaternion q) => new Quaternion(-q.X, -q.Y, -q.Z, -q.W);
        public static bool operator ==(Quaternion a, Quaternion b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public bool Equals(Quaternion other) => this == other;
        public override bool Equals(object obj) => obj is Quaternion q && this == q;
        public override int GetHashCode() => new Vector4(X, Y, Z, W).GetHashCode();
        public override string ToString() => $"{{X:{X} Y:{Y} Z:{Z} W:{W}}}";
    }
}
