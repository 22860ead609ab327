// Stand-in for the math types of Managed DirectX (Microsoft.DirectX): Direct3D's conventions,
// left-handed, row vectors (v * M).
using System;
using Microsoft.DirectX.Direct3D;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X, Y;
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Empty { get { return new Vector3(); } }

        public void Add(Vector3 v) { X += v.X; Y += v.Y; Z += v.Z; }

        public void Scale(float s) { X *= s; Y *= s; Z *= s; }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }

        public static Vector3 operator *(Vector3 v, float s) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }

        internal static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }

        internal static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        internal Vector3 Normalized() { float l = (float)Math.Sqrt(Dot(this, this)); return l == 0 ? this : this * (1 / l); }

        /// <summary>Turns this vector from object space into the viewport's screen space.</summary>
        public void Project(Viewport viewport, Matrix projection, Matrix view, Matrix world)
        {
            float[,] m = (world * view * projection).Rows();
            float[] r = new float[4];
            for (int j = 0; j < 4; j++) r[j] = X * m[0, j] + Y * m[1, j] + Z * m[2, j] + m[3, j];
            X = viewport.X + (1 + r[0] / r[3]) * viewport.Width / 2;
            Y = viewport.Y + (1 - r[1] / r[3]) * viewport.Height / 2;
            Z = viewport.MinZ + r[2] / r[3] * (viewport.MaxZ - viewport.MinZ);
        }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        internal float[,] Rows()
        {
            return new float[,] { { M11, M12, M13, M14 }, { M21, M22, M23, M24 }, { M31, M32, M33, M34 }, { M41, M42, M43, M44 } };
        }

        private static Matrix FromRows(float[,] m)
        {
            return new Matrix
            {
                M11 = m[0, 0], M12 = m[0, 1], M13 = m[0, 2], M14 = m[0, 3],
                M21 = m[1, 0], M22 = m[1, 1], M23 = m[1, 2], M24 = m[1, 3],
                M31 = m[2, 0], M32 = m[2, 1], M33 = m[2, 2], M34 = m[2, 3],
                M41 = m[3, 0], M42 = m[3, 1], M43 = m[3, 2], M44 = m[3, 3]
            };
        }

        public static Matrix Identity { get { return new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 }; } }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[,] x = a.Rows(), y = b.Rows(), r = new float[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++) r[i, j] += x[i, k] * y[k, j];
            return FromRows(r);
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Identity; m.M41 = x; m.M42 = y; m.M43 = z; return m;
        }

        public static Matrix Scaling(float x, float y, float z)
        {
            return new Matrix { M11 = x, M22 = y, M33 = z, M44 = 1 };
        }

        public static Matrix RotationX(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            Matrix m = Identity; m.M22 = c; m.M23 = s; m.M32 = -s; m.M33 = c; return m;
        }

        public static Matrix RotationY(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            Matrix m = Identity; m.M11 = c; m.M13 = -s; m.M31 = s; m.M33 = c; return m;
        }

        public static Matrix RotationZ(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            Matrix m = Identity; m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c; return m;
        }

        public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            return RotationZ(roll) * RotationX(pitch) * RotationY(yaw);
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
        {
            Vector3 z = (at + eye * -1).Normalized();
            Vector3 x = Vector3.Cross(up, z).Normalized();
            Vector3 y = Vector3.Cross(z, x);
            return FromRows(new float[,] { { x.X, y.X, z.X, 0 }, { x.Y, y.Y, z.Y, 0 }, { x.Z, y.Z, z.Z, 0 },
                { -Vector3.Dot(x, eye), -Vector3.Dot(y, eye), -Vector3.Dot(z, eye), 1 } });
        }

        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
        {
            float ys = 1 / (float)Math.Tan(fieldOfViewY / 2), q = zfarPlane / (zfarPlane - znearPlane);
            return new Matrix { M11 = ys / aspectRatio, M22 = ys, M33 = q, M34 = 1, M43 = -znearPlane * q };
        }
    }
}
