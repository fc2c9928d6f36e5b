// Stand-in for the maths types of Microsoft.Xna.Framework: right-handed, row vectors (v * M),
// Vector3.Backward = (0,0,1). System.Numerics, which has the same conventions, does the
// arithmetic. Only the members the project calls.
using System;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Normalize(Vector2 value)
        {
            N.Vector2 normal = N.Vector2.Normalize(new N.Vector2(value.X, value.Y));
            return new Vector2(normal.X, normal.Y);
        }

        public static float Dot(Vector2 a, Vector2 b) { return a.X * b.X + a.Y * b.Y; }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        internal Vector3(N.Vector3 value) : this(value.X, value.Y, value.Z) { }

        internal N.Vector3 Numerics { get { return new N.Vector3(X, Y, Z); } }

        public static Vector3 Up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 Backward { get { return new Vector3(0, 0, 1); } }

        public float Length() { return Numerics.Length(); }

        public static Vector3 Normalize(Vector3 value) { return new Vector3(N.Vector3.Normalize(value.Numerics)); }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(N.Vector3.Cross(a.Numerics, b.Numerics)); }
        public static Vector3 Transform(Vector3 position, Matrix matrix) { return new Vector3(N.Vector3.Transform(position.Numerics, matrix.Numerics)); }
        public static Vector3 Transform(Vector3 value, Quaternion rotation) { return new Vector3(N.Vector3.Transform(value.Numerics, rotation.Numerics)); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.Numerics + b.Numerics); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.Numerics - b.Numerics); }
        public static Vector3 operator -(Vector3 value) { return new Vector3(-value.Numerics); }
        public static Vector3 operator *(Vector3 a, Vector3 b) { return new Vector3(a.Numerics * b.Numerics); }
        public static Vector3 operator *(Vector3 value, float scale) { return new Vector3(value.Numerics * scale); }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(Vector3 value, float w) { X = value.X; Y = value.Y; Z = value.Z; W = w; }
    }

    public struct Quaternion
    {
        internal N.Quaternion Numerics;

        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return new Quaternion { Numerics = N.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll) };
        }
    }

    public struct Matrix
    {
        internal N.Matrix4x4 Numerics;

        internal Matrix(N.Matrix4x4 value) { Numerics = value; }

        public static Matrix Identity { get { return new Matrix(N.Matrix4x4.Identity); } }

        public Vector3 Right { get { return new Vector3(Numerics.M11, Numerics.M12, Numerics.M13); } }
        public Vector3 Up { get { return new Vector3(Numerics.M21, Numerics.M22, Numerics.M23); } }
        public Vector3 Backward { get { return new Vector3(Numerics.M31, Numerics.M32, Numerics.M33); } }
        public Vector3 Translation { get { return new Vector3(Numerics.Translation); } }

        public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a.Numerics * b.Numerics); }

        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return new Matrix(N.Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return new Matrix(N.Matrix4x4.CreateLookAt(cameraPosition.Numerics, cameraTarget.Numerics, cameraUpVector.Numerics));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return new Matrix(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }
    }

    /// <summary>
    /// The points p with Normal . p + D = 0.
    /// </summary>
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d) { Normal = normal; D = d; }
    }

    public struct BoundingBox
    {
        public Vector3 Min, Max;

        public BoundingBox(Vector3 min, Vector3 max) { Min = min; Max = max; }
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }

        /// <summary>
        /// False when the sphere lies wholly behind one of the six planes of the clip volume
        /// (-w &lt;= x, y &lt;= w and 0 &lt;= z &lt;= w), each a sum of columns of the
        /// view-projection matrix.
        /// </summary>
        public bool Intersects(BoundingFrustum frustum)
        {
            N.Matrix4x4 m = frustum.Matrix.Numerics;
            N.Vector4 x = new N.Vector4(m.M11, m.M21, m.M31, m.M41);
            N.Vector4 y = new N.Vector4(m.M12, m.M22, m.M32, m.M42);
            N.Vector4 z = new N.Vector4(m.M13, m.M23, m.M33, m.M43);
            N.Vector4 w = new N.Vector4(m.M14, m.M24, m.M34, m.M44);
            foreach (N.Vector4 plane in new[] { w + x, w - x, w + y, w - y, z, w - z })
            {
                float normalLength = new N.Vector3(plane.X, plane.Y, plane.Z).Length();
                if (N.Vector4.Dot(plane, new N.Vector4(Center.Numerics, 1)) < -Radius * normalLength)
                    return false;
            }
            return true;
        }
    }

    public class BoundingFrustum
    {
        public BoundingFrustum(Matrix value) { Matrix = value; }

        /// <summary>
        /// The view-projection matrix whose clip volume this frustum is.
        /// </summary>
        public Matrix Matrix { get; set; }
    }

    public static class MathHelper
    {
        public const float PiOver2 = (float)(Math.PI / 2);

        public static float ToRadians(float degrees) { return (float)(degrees * Math.PI / 180); }
    }

    /// <summary>
    /// Keeps only red, green and blue bytes, unlike the XNA Color, which also holds an alpha byte
    /// and sets it to 255 when made from a Vector3.
    /// </summary>
    public struct Color
    {
        private readonly byte r, g, b;

        public Color(Vector3 color)
        {
            r = ToByte(color.X);
            g = ToByte(color.Y);
            b = ToByte(color.Z);
        }

        public static Color Aqua { get { return new Color(new Vector3(0, 1, 1)); } }

        public Vector3 ToVector3() { return new Vector3(r / 255f, g / 255f, b / 255f); }

        private static byte ToByte(float value) { return (byte)Math.Round(Math.Min(Math.Max(value, 0), 1) * 255); }
    }
}
