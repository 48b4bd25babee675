/*
 * Output sinks for captured frames: texture outputs take Texture2D planes and byte outputs take
 * NativeArray buffers, both keyed by OutputPlane.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Tobii.Renderer.Capture
{
    public interface IOutput
    {
        string Name { get; }
    }

    public interface ITextureOutput : IOutput
    {
        void Blit(uint frameId, IReadOnlyDictionary<OutputPlane, Texture2D> texturePlanes, Vector2Int dimensions, OutputFormat format);
    }

    public interface IByteOutput : IOutput
    {
        void Blit(uint frameId, IReadOnlyDictionary<OutputPlane, NativeArray<byte>> bufferPlanes, Vector2Int dimensions, OutputFormat format);
    }

    public enum OutputPlane
    {
        RGB = 0,
        Luma = 1,
        Chroma = 2,
    }

    public enum OutputFormat
    {
        RGB24 = 0,
        RGBX32 = 1,
        /// <summary>
        /// NV12 keeps a full-size luma plane and an interleaved half-resolution chroma plane.
        /// </summary>
        NV12 = 2,
    }
}
