using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.Renderer.Capture.MonoBehaviours
{
    public class RendererRGB : OffscreenRenderer
    {
        private Texture2D stagingTexture;

        override public void Awake()
        {
            base.Awake();

            // Setup textures and support data structures
            stagingTexture = new Texture2D(source.targetTexture.width, source.targetTexture.height, TextureFormat.RGB24, false);
        }

        private void OnDestroy()
        {
            if (stagingTexture != null) Destroy(stagingTexture);
        }

        // Called from the capture loop after the camera has rendered a frame
        protected override void OnCapture()
        {
            // Transfer the rendered frame to the CPU buffer
            RenderTexture.active = source.targetTexture;
            // Reads the whole target texture into the RGB24 staging texture, three bytes per
            // pixel.
            stagingTexture.ReadPixels(new Rect(0, 0, RenderTexture.active.width, RenderTexture.active.height), 0, 0);

            // Add texture and byte buffers to dictionaries.
            var outputTexturePlanes = new Dictionary<OutputPlane, Texture2D>() { { OutputPlane.RGB, stagingTexture } };
            // New dictionaries are built every frame, but they point at the same staging texture
            // each time.
            var outputBufferPlanes = new Dictionary<OutputPlane, Unity.Collections.NativeArray<byte>>() { { OutputPlane.RGB, stagingTexture.GetRawTextureData<byte>() } };

            // Publish to all registered outputs. Append new outputs by AddOutput(IOutput output) call.
            foreach (IOutput output in Outputs)
            {
                switch (output)
                {
                    case IByteOutput byteOutput:
                        // Output order follows the order in which outputs were added.
                        byteOutput.Blit(frameId, outputBufferPlanes, Dimensions, OutputFormat.RGB24);
                        break;

                    case ITextureOutput textureOutput:
                        textureOutput.Blit(frameId, outputTexturePlanes, Dimensions, OutputFormat.RGB24);
                        break;
                }
            }
        }
    }
}
