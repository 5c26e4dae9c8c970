// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework), which no registry serves for net48.
// Only the members this project calls; the matrix math is real: right-handed, row vectors, M11..M44.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Up
        {
            get { return new Vector3(0, 1, 0); }
        }
    }

    public struct Color
    {
        readonly uint packedValue;

        Color(uint packedValue)
        {
            this.packedValue = packedValue;
        }

        public static Color Black
        {
            get { return new Color(0xFF000000); }
        }

        public static Color White
        {
            get { return new Color(0xFFFFFFFF); }
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        Matrix(float[] m)
        {
            M11 = m[0]; M12 = m[1]; M13 = m[2]; M14 = m[3];
            M21 = m[4]; M22 = m[5]; M23 = m[6]; M24 = m[7];
            M31 = m[8]; M32 = m[9]; M33 = m[10]; M34 = m[11];
            M41 = m[12]; M42 = m[13]; M43 = m[14]; M44 = m[15];
        }

        float[] ToArray()
        {
            return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            return new Matrix(new[] { c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1f });
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            var z = Normalize(new Vector3(cameraPosition.X - cameraTarget.X, cameraPosition.Y - cameraTarget.Y, cameraPosition.Z - cameraTarget.Z));
            var x = Normalize(Cross(cameraUpVector, z));
            var y = Cross(z, x);
            return new Matrix(new[] { x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -Dot(x, cameraPosition), -Dot(y, cameraPosition), -Dot(z, cameraPosition), 1 });
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            float yScale = 1 / (float)Math.Tan(fieldOfView / 2), depth = nearPlaneDistance - farPlaneDistance;
            return new Matrix(new[] { yScale / aspectRatio, 0, 0, 0, 0, yScale, 0, 0,
                0, 0, farPlaneDistance / depth, -1, 0, 0, nearPlaneDistance * farPlaneDistance / depth, 0 });
        }

        public static Matrix operator *(Matrix matrix1, Matrix matrix2)
        {
            float[] a = matrix1.ToArray(), b = matrix2.ToArray(), r = new float[16];
            for (int i = 0; i < 16; i++)
            {
                for (int k = 0; k < 4; k++)
                {
                    r[i] += a[i / 4 * 4 + k] * b[k * 4 + i % 4];
                }
            }
            return new Matrix(r);
        }

        static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        static Vector3 Normalize(Vector3 v)
        {
            float length = (float)Math.Sqrt(Dot(v, v));
            return new Vector3(v.X / length, v.Y / length, v.Z / length);
        }
    }
}
