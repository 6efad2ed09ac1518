// Stand-in for Managed DirectX 9's math types (Microsoft.DirectX): real math, row-vector convention
// (a point is transformed as v * M; a world matrix is Rz * Ry * Rx * Translation).
using System;

namespace Microsoft.DirectX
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

        public static Vector3 Empty => new Vector3();

        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);

        public float LengthSq() => X * X + Y * Y + Z * Z;

        public void Normalize()
        {
            float l = Length();
            if (l > 0)
            {
                X /= l;
                Y /= l;
                Z /= l;
            }
        }

        public static Vector3 Normalize(Vector3 v)
        {
            v.Normalize();
            return v;
        }

        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
        {
            float x = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41;
            float y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42;
            float z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43;
            float w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
            // With w 0 the point comes back undivided in this stub, whereas D3DXVec3TransformCoord
            // divides by w regardless.
            if (w != 0 && w != 1)
            {
                x /= w;
                y /= w;
                z /= w;
            }
            return new Vector3(x, y, z);
        }

        public void TransformCoordinate(Matrix m)
        {
            this = TransformCoordinate(this, m);
        }

        // Screen point (X, Y in pixels, Z 0 near .. 1 far) back to world space.
        public void Unproject(object viewport, Matrix projection, Matrix view, Matrix world)
        {
            Direct3D.Viewport vp = (Direct3D.Viewport)viewport;
            Matrix inv = Matrix.Invert(world * view * projection);
            Vector3 ndc = new Vector3(
                (X - vp.X) / vp.Width * 2f - 1f,
                1f - (Y - vp.Y) / vp.Height * 2f,
                (Z - vp.MinZ) / (vp.MaxZ - vp.MinZ));
            this = TransformCoordinate(ndc, inv);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);

        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.X * f, a.Y * f, a.Z * f);

        public static Vector3 operator *(float f, Vector3 a) => a * f;

        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;

        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object o) => o is Vector3 v && v == this;

        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() * 7 ^ Z.GetHashCode() * 13;

        public override string ToString() => string.Format("X: {0} Y: {1} Z: {2}", X, Y, Z);
    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    public struct Plane
    {
        public float A, B, C, D;

        public Plane(float a, float b, float c, float d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity => new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };

        public static Matrix Zero => new Matrix();

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        public static Matrix Translation(Vector3 v) => Translation(v.X, v.Y, v.Z);

        public static Matrix Scaling(float x, float y, float z) => new Matrix { M11 = x, M22 = y, M33 = z, M44 = 1 };

        public static Matrix RotationX(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            Matrix m = Identity;
            m.M22 = c;
            m.M23 = s;
            m.M32 = -s;
            m.M33 = c;
            return m;
        }

        public static Matrix RotationY(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            Matrix m = Identity;
            m.M11 = c;
            m.M13 = -s;
            m.M31 = s;
            m.M33 = c;
            return m;
        }

        public static Matrix RotationZ(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            Matrix m = Identity;
            m.M11 = c;
            m.M12 = s;
            m.M21 = -s;
            m.M22 = c;
            return m;
        }

        public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(at - eye);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix
            {
                M11 = x.X, M12 = y.X, M13 = z.X,
                M21 = x.Y, M22 = y.Y, M23 = z.Y,
                M31 = x.Z, M32 = y.Z, M33 = z.Z,
                M41 = -Vector3.Dot(x, eye), M42 = -Vector3.Dot(y, eye), M43 = -Vector3.Dot(z, eye), M44 = 1
            };
        }

        public static Matrix PerspectiveFovLH(float fov, float aspect, float zn, float zf)
        {
            float ys = 1f / (float)Math.Tan(fov / 2), xs = ys / aspect;
            return new Matrix { M11 = xs, M22 = ys, M33 = zf / (zf - zn), M34 = 1, M43 = -zn * zf / (zf - zn) };
        }

        // Projects geometry onto the plane along the light (w = 0 directional), as D3DXMatrixShadow.
        public void Shadow(Vector4 light, Plane plane)
        {
            float l = (float)Math.Sqrt(plane.A * plane.A + plane.B * plane.B + plane.C * plane.C);
            float a = plane.A / l, b = plane.B / l, c = plane.C / l, d = plane.D / l;
            float dot = a * light.X + b * light.Y + c * light.Z + d * light.W;
            float[] p = { a, b, c, d };
            float[] lv = { light.X, light.Y, light.Z, light.W };
            float[,] r = new float[4, 4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    r[i, j] = (i == j ? dot : 0) - p[i] * lv[j];
                }
            }
            this = FromArray(r);
        }

        static Matrix FromArray(float[,] r) => new Matrix
        {
            M11 = r[0, 0], M12 = r[0, 1], M13 = r[0, 2], M14 = r[0, 3],
            M21 = r[1, 0], M22 = r[1, 1], M23 = r[1, 2], M24 = r[1, 3],
            M31 = r[2, 0], M32 = r[2, 1], M33 = r[2, 2], M34 = r[2, 3],
            M41 = r[3, 0], M42 = r[3, 1], M43 = r[3, 2], M44 = r[3, 3]
        };

        float[,] ToArray() => new float[,]
        {
            { M11, M12, M13, M14 }, { M21, M22, M23, M24 }, { M31, M32, M33, M34 }, { M41, M42, M43, M44 }
        };

        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[,] x = a.ToArray(), y = b.ToArray(), r = new float[4, 4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        r[i, j] += x[i, k] * y[k, j];
                    }
                }
            }
            return FromArray(r);
        }

        public static Matrix Invert(Matrix m)
        {
            // Gauss-Jordan elimination with partial pivoting.
            float[,] a = m.ToArray(), inv = Identity.ToArray();
            for (int c = 0; c < 4; c++)
            {
                int piv = c;
                for (int r = c + 1; r < 4; r++)
                {
                    if (Math.Abs(a[r, c]) > Math.Abs(a[piv, c]))
                        piv = r;
                }
                for (int k = 0; k < 4; k++)
                {
                    float t = a[c, k]; a[c, k] = a[piv, k]; a[piv, k] = t;
                    t = inv[c, k]; inv[c, k] = inv[piv, k]; inv[piv, k] = t;
                }
                float d = a[c, c];
                if (d == 0)
                    return m;
                for (int k = 0; k < 4; k++)
                {
                    a[c, k] /= d;
                    inv[c, k] /= d;
                }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c)
                        continue;
                    float f = a[r, c];
                    for (int k = 0; k < 4; k++)
                    {
                        a[r, k] -= f * a[c, k];
                        inv[r, k] -= f * inv[c, k];
                    }
                }
            }
            return FromArray(inv);
        }
    }
}
