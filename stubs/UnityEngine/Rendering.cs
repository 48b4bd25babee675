// Stands in for the game engine's rendering types (Camera, textures, compute shaders, renderers,
// meshes) and Unity.Collections.NativeArray. Textures hold real pixel bytes and ReadPixels copies
// them; there is no rasterizer, so a camera draws nothing into its target and a compute shader
// without a program leaves its outputs as they are.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Experimental.Rendering
{
    public enum DefaultFormat
    {
        LDR,
        HDR,
    }

    public enum GraphicsFormat
    {
        R8_UNorm,
        R8G8_UNorm,
    }
}

namespace Unity.Collections
{
    /// <summary>
    /// A view of an array; a texture's raw data hands out a view of its own bytes.
    /// </summary>
    public struct NativeArray<T> where T : struct
    {
        private readonly T[] items;

        internal NativeArray(T[] items)
        {
            this.items = items;
        }

        public int Length => items.Length;

        public static void Copy(NativeArray<T> src, T[] dst, int length)
        {
            Array.Copy(src.items, dst, length);
        }

        public static void Copy(NativeArray<T> src, int srcIndex, T[] dst, int dstIndex, int length)
        {
            Array.Copy(src.items, srcIndex, dst, dstIndex, length);
        }
    }
}

namespace UnityEngine
{
    public enum TextureFormat
    {
        R8,
        RG16,
        RGB24,
    }

    public class Texture : Object
    {
        internal byte[] data;
        internal int bytesPerPixel;

        internal Texture(int width, int height, int bytesPerPixel)
        {
            this.width = width;
            this.height = height;
            this.bytesPerPixel = bytesPerPixel;
        }

        public int width { get; }

        public int height { get; }

        internal byte[] Pixels => data ?? (data = new byte[width * height * bytesPerPixel]);
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, DefaultFormat format)
            : base(width, height, format == DefaultFormat.HDR ? 8 : 4)
        {
        }

        public RenderTexture(int width, int height, int depth, GraphicsFormat format)
            : base(width, height, format == GraphicsFormat.R8_UNorm ? 1 : 2)
        {
        }

        public static RenderTexture active { get; set; }

        public bool enableRandomWrite { get; set; }

        public bool Create()
        {
            return Pixels != null;
        }

        /// <summary>
        /// Frees the pixel bytes; they are made again, blank, when the texture is next used.
        /// </summary>
        public void Release()
        {
            data = null;
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : base(width, height, textureFormat == TextureFormat.R8 ? 1 : textureFormat == TextureFormat.RG16 ? 2 : 3)
        {
        }

        /// <summary>
        /// Copies the rectangle of the active render texture to (destX, destY), channel by
        /// channel as far as both formats have channels; a row at a time when the formats match.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            var channels = Math.Min(bytesPerPixel, from.bytesPerPixel);
            var columns = Math.Max(0, Math.Min((int)source.width, width - destX));
            for (var row = 0; row < (int)source.height && destY + row < height; row++)
            {
                if (bytesPerPixel == from.bytesPerPixel)
                {
                    Array.Copy(from.Pixels, (((int)source.y + row) * from.width + (int)source.x) * bytesPerPixel,
                        Pixels, ((destY + row) * width + destX) * bytesPerPixel, columns * bytesPerPixel);
                    continue;
                }
                for (var col = 0; col < (int)source.width && destX + col < width; col++)
                {
                    var src = (((int)source.y + row) * from.width + (int)source.x + col) * from.bytesPerPixel;
                    var dst = ((destY + row) * width + destX + col) * bytesPerPixel;
                    Array.Copy(from.Pixels, src, Pixels, dst, channels);
                }
            }
        }

        public NativeArray<T> GetRawTextureData<T>() where T : struct
        {
            if (typeof(T) != typeof(byte))
                throw new NotSupportedException("Raw texture data is handed out as bytes only.");
            return new NativeArray<T>((T[])(object)Pixels);
        }

        /// <summary>
        /// 8-bit PNG: one channel as grey, two as grey and alpha, three as RGB; rows top first.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            var stride = width * bytesPerPixel;
            var raw = new MemoryStream();
            for (var row = height - 1; row >= 0; row--)
            {
                raw.WriteByte(0);
                raw.Write(Pixels, row * stride, stride);
            }
            var idat = new MemoryStream();
            idat.Write(new byte[] { 0x78, 0x01 }, 0, 2);
            using (var deflate = new DeflateStream(idat, CompressionMode.Compress, true))
                raw.WriteTo(deflate);
            WriteBigEndian(idat, Adler32(raw.ToArray()));

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteBigEndian(header, (uint)width);
            WriteBigEndian(header, (uint)height);
            header.Write(new byte[] { 8, (byte)(bytesPerPixel == 1 ? 0 : bytesPerPixel == 2 ? 4 : 2), 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", idat.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public byte[] EncodeToJPG() => throw new NotSupportedException("JPG encoding is not available here.");

        public byte[] EncodeToTGA() => throw new NotSupportedException("TGA encoding is not available here.");

        public byte[] EncodeToEXR() => throw new NotSupportedException("EXR encoding is not available here.");

        private static void WriteChunk(Stream png, string type, byte[] body)
        {
            var typeAndBody = System.Text.Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
            WriteBigEndian(png, (uint)body.Length);
            png.Write(typeAndBody, 0, typeAndBody.Length);
            WriteBigEndian(png, Crc32(typeAndBody));
        }

        private static void WriteBigEndian(Stream stream, uint value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        private static uint Crc32(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        private static uint Adler32(byte[] bytes)
        {
            uint a = 1, b = 0;
            foreach (var x in bytes)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The first enabled, active camera tagged "MainCamera".
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// Draws nothing: the scene's art is not there, so the target stays blank.
        /// </summary>
        public void Render()
        {
        }
    }

    /// <summary>
    /// Kernels are named; with no shader program here, Dispatch computes nothing.
    /// </summary>
    public class ComputeShader : Object
    {
        private readonly List<string> kernels;

        internal ComputeShader(params string[] kernelNames)
        {
            kernels = kernelNames.ToList();
        }

        public int FindKernel(string name)
        {
            var index = kernels.IndexOf(name);
            if (index < 0)
                throw new ArgumentException("Kernel '" + name + "' not found.");
            return index;
        }

        public void SetTexture(int kernelIndex, string name, Texture texture)
        {
        }

        public void SetInt(string name, int value)
        {
        }

        public void SetInts(string name, params int[] values)
        {
        }

        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z)
        {
            x = 8;
            y = 8;
            z = 1;
        }

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
        }
    }

    public class Material : Object
    {
        public Color color { get; set; }
    }

    public class Renderer : Component
    {
        private Material ownMaterial;

        public Material material => ownMaterial ?? (ownMaterial = new Material());

        internal override Object Clone()
        {
            var copy = (Renderer)base.Clone();
            copy.ownMaterial = null;
            return copy;
        }
    }

    public class Mesh : Object
    {
        private readonly List<string> blendShapes = new List<string>();

        public int GetBlendShapeIndex(string blendShapeName) => blendShapes.IndexOf(blendShapeName);

        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!blendShapes.Contains(shapeName))
                blendShapes.Add(shapeName);
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }

        public void SetBlendShapeWeight(int index, float value)
        {
            weights[index] = value;
        }
    }
}
