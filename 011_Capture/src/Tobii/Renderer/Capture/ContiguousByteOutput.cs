using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace Tobii.Renderer.Capture
{
    /// <summary>
    /// A byte IOutput, which merges all planes to one byte array
    /// </summary>
    internal class ContiguousByteOutput : IByteOutput
    {
        public string Name => "ContiguousByteOutput";

        // Event called when buffer is updated
        public delegate void BufferUpdate(byte[] buffer);
        public event BufferUpdate BufferUpdated;

        // Single byte array to be used by merged planes
        private byte[] contiguousBuffer;

        /// <summary>
        /// Only NV12 renderers are accepted; any other renderer throws NotSupportedException.
        /// </summary>
        public ContiguousByteOutput(MonoBehaviours.IOffscreenRenderer offscreenRenderer)
        {
            // Initialize byte array according to the properties of the given renderer
            switch (offscreenRenderer)
            {
                case MonoBehaviours.RendererNV12 nv12Renderer:

                    var lumaDimensions = nv12Renderer.Dimensions;
                    // Integer division, so odd dimensions lose the last row or column of chroma.
                    var chromaDimensions = nv12Renderer.Dimensions / 2;

                    // The chroma plane holds two bytes per sample. Example: 1280x720 gives 921600
                    // + 640*360*2 = 1382400 bytes.
                    var nv12BufferSize = lumaDimensions.x * lumaDimensions.y + chromaDimensions.x * chromaDimensions.y * 2;
                    contiguousBuffer = new byte[nv12BufferSize];
                    break;

                default:
                    throw new System.NotSupportedException();
            }
        }

        public void Blit(uint frameId, IReadOnlyDictionary<OutputPlane, NativeArray<byte>> bufferPlanes, Vector2Int dimensions, OutputFormat format)
        {
            // Luma goes first and chroma directly after it. If the planes together are larger than
            // the buffer, Copy throws.
            NativeArray<byte>.Copy(bufferPlanes[OutputPlane.Luma], contiguousBuffer, bufferPlanes[OutputPlane.Luma].Length);
            NativeArray<byte>.Copy(bufferPlanes[OutputPlane.Chroma], 0, contiguousBuffer, bufferPlanes[OutputPlane.Luma].Length, bufferPlanes[OutputPlane.Chroma].Length);

            // The same array is handed out every frame, so a subscriber that keeps the data must
            // copy it before the next frame.
            BufferUpdated?.Invoke(contiguousBuffer);
        }
    }
}
