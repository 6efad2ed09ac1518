// Stand-in for Managed DirectX 9's Direct3D (Microsoft.DirectX.Direct3D): there is no graphics device here.
// Every type keeps the state it is given and draws nothing; TextureLoader fails on a missing file as a loader does.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    [Flags]
    public enum Usage { None = 0, WriteOnly = 8, Dynamic = 512 }

    public enum Pool { Default = 0, Managed = 1, SystemMemory = 2 }

    [Flags]
    public enum LockFlags { None = 0 }

    public enum PrimitiveType { PointList = 1, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }

    [Flags]
    public enum VertexFormats
    {
        None = 0, Position = 2, Normal = 16, Diffuse = 64, Texture0 = 0, Texture1 = 256, Texture = 256,
        PositionNormal = Position | Normal
    }

    [Flags]
    public enum MeshFlags { Managed = 544 }

    public enum Format { Unknown = 0, A8R8G8B8 = 21, X8R8G8B8 = 22, A8B8G8R8 = 32, D16 = 80 }

    public enum Filter { None = 0, Point = 1, Linear = 2 }

    public enum DeviceType { Hardware = 1, Reference = 2, Software = 3 }

    [Flags]
    public enum CreateFlags { SoftwareVertexProcessing = 32, HardwareVertexProcessing = 64 }

    [Flags]
    public enum ClearFlags { Target = 1, ZBuffer = 2, Stencil = 4 }

    public enum SwapEffect { Discard = 1, Flip = 2, Copy = 3 }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinZ, MaxZ;
    }

    public class PresentParameters
    {
        public bool Windowed = true;
        public SwapEffect SwapEffect = SwapEffect.Discard;
        public bool EnableAutoDepthStencil;
        public Format AutoDepthStencilFormat;
    }

    public struct Material
    {
        public Color Ambient, Diffuse, Specular, Emissive;
        public float SpecularSharpness;
    }

    public class Transforms
    {
        public Matrix World = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
    }

    public class RenderStates
    {
        public bool FogEnable, Lighting = true, ZBufferEnable = true, AlphaBlendEnable;
        public Color FogColor, Ambient;
        public float FogStart, FogEnd;
    }

    public class Device : IDisposable
    {
        public Transforms Transform = new Transforms();
        public RenderStates RenderState = new RenderStates();
        public Material Material;
        public VertexFormats VertexFormat;
        public Viewport Viewport;
        public Control target;

        /// <summary>
        /// No device is created here: the adapter, device type, flags and present parameters are
        /// ignored, while Managed DirectX creates a Direct3D device for the control. Only the
        /// viewport is set, from the control's client size and at least 1 by 1.
        /// </summary>
        public Device(int adapter, DeviceType type, Control target, CreateFlags flags, params PresentParameters[] pp)
        {
            this.target = target;
            Viewport = new Viewport { Width = Math.Max(1, target.ClientSize.Width), Height = Math.Max(1, target.ClientSize.Height), MaxZ = 1 };
        }

        /// <summary>
        /// Clear, BeginScene, EndScene, Present and the draw calls do nothing in this stub, while
        /// the real device clears, renders and shows the back buffer.
        /// </summary>
        public void Clear(ClearFlags flags, Color color, float z, int stencil) { }

        public void BeginScene() { }

        public void EndScene() { }

        public void Present() { }

        public void SetStreamSource(int stream, VertexBuffer vb, int offset) { }

        public void SetTexture(int stage, BaseTexture tex) { }

        public void DrawPrimitives(PrimitiveType type, int start, int count) { }

        public void Dispose() { }
    }

    public class BaseTexture : IDisposable
    {
        public bool disposed;

        public void Dispose()
        {
            disposed = true;
        }
    }

    public class Texture : BaseTexture
    {
        public string file;
        public int width, height;
    }

    public static class TextureLoader
    {
        public static Texture FromFile(Device device, string file)
        {
            return FromFile(device, file, 0, 0, 1, Usage.None, Format.Unknown, Pool.Managed, Filter.None, Filter.None, 0);
        }

        /// <summary>
        /// No image is read here. Format, pool, filters and color key go unused, and width and
        /// height are stored as passed, so the short overload leaves them 0; D3DX instead takes a
        /// zero size from the image file.
        /// </summary>
        public static Texture FromFile(Device device, string file, int w, int h, int levels, Usage usage, Format format,
            Pool pool, Filter filter, Filter mip_filter, int color_key)
        {
            if (!File.Exists(file))
                throw new FileNotFoundException("Texture not found", file);
            return new Texture { file = file, width = w, height = h };
        }
    }

    public class VertexBuffer : IDisposable
    {
        public Array data;

        public VertexBuffer(Type type, int count, Device device, Usage usage, VertexFormats format, Pool pool)
        {
            data = Array.CreateInstance(type, count);
        }

        public void SetData(object data, int offset, LockFlags flags)
        {
            Array a = data as Array;
            if (a != null)
                Array.Copy(a, 0, this.data, offset, Math.Min(a.Length, this.data.Length - offset));
        }

        public void Dispose() { }
    }

    public class Mesh : IDisposable
    {
        public int faces, vertices;

        public Mesh(int faces, int vertices, MeshFlags flags, VertexFormats format, Device device)
        {
            this.faces = faces;
            this.vertices = vertices;
        }

        /// <summary>
        /// No sphere geometry is built here: only the face and vertex counts are kept, and
        /// DrawSubset draws nothing.
        /// </summary>
        public static Mesh Sphere(Device device, float radius, int slices, int stacks)
        {
            return new Mesh(slices * stacks * 2, slices * (stacks + 1), MeshFlags.Managed, VertexFormats.PositionNormal, device);
        }

        public void DrawSubset(int i) { }

        public void Dispose() { }
    }

    public static class CustomVertex
    {
        public struct PositionColoredTextured
        {
            public float X, Y, Z, Tu, Tv;
            public int Color;
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;

            public PositionColoredTextured(float x, float y, float z, int color, float u, float v)
            {
                X = x; Y = y; Z = z; Color = color; Tu = u; Tv = v;
            }

            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }
        }

        public struct PositionNormalTextured
        {
            public float X, Y, Z, Nx, Ny, Nz, Tu, Tv;
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;

            public PositionNormalTextured(Vector3 pos, Vector3 nor, float u, float v)
            {
                X = pos.X; Y = pos.Y; Z = pos.Z; Nx = nor.X; Ny = nor.Y; Nz = nor.Z; Tu = u; Tv = v;
            }

            public PositionNormalTextured(float x, float y, float z, float nx, float ny, float nz, float u, float v)
            {
                X = x; Y = y; Z = z; Nx = nx; Ny = ny; Nz = nz; Tu = u; Tv = v;
            }

            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }

            public Vector3 Normal
            {
                get { return new Vector3(Nx, Ny, Nz); }
                set { Nx = value.X; Ny = value.Y; Nz = value.Z; }
            }
        }
    }
}
