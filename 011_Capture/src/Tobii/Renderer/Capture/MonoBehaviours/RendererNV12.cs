using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Tobii.Renderer.Capture.MonoBehaviours
{
    /// <summary>
    /// Renders a scene with NV12 output.
    /// </summary>
    public class RendererNV12 : OffscreenRenderer
    {
        // render output configuration

        [field: SerializeField]
        public GammaConversion GammaConversion { get; set; }
        [field: SerializeField]
        public Orientation Orientation { get; set; } = Orientation.BottomLeft; // Image is flipped
        [field: SerializeField]
        public ChromaSubsampleQuality ChromaSubsampleQuality { get; set; }

        // compute shader processing
        private ComputeShader computeShader;
        private int computeKernel;

        // Render textures to store results from compute shader run
        private RenderTexture lumaRenderTarget;
        private RenderTexture chromaRenderTarget;

        // Staging textures to "serialise" data to be fetched to RAM.
        private Texture2D stagingTextureLuma;
        private Texture2D stagingTextureChroma;

        // Dictionary to store output planes.
        private Dictionary<OutputPlane, Texture2D> outputTexturePlanes = new Dictionary<OutputPlane, Texture2D>();
        private Dictionary<OutputPlane, NativeArray<byte>> outputBufferPlanes = new Dictionary<OutputPlane, NativeArray<byte>>();

        override public void Awake()
        {
            base.Awake();

            // Setup textures and support data structures
            stagingTextureLuma = new Texture2D(source.targetTexture.width, source.targetTexture.height, TextureFormat.R8, false);

            // Half resolution for chroma, rounded down for odd sizes.
            var chromaDimensions = Dimensions / 2;
            stagingTextureChroma = new Texture2D(chromaDimensions.x, chromaDimensions.y, TextureFormat.RG16, false);

            // Filled here so the dictionary has both keys; they are fetched again after each
            // readback.
            outputBufferPlanes[OutputPlane.Luma] = stagingTextureLuma.GetRawTextureData<byte>();
            outputBufferPlanes[OutputPlane.Chroma] = stagingTextureChroma.GetRawTextureData<byte>();

            // Setup compute shader and its kernel
            computeShader = Resources.Load("Compute/RGBtoNV12") as ComputeShader;
            // The kernel is picked once here, so changing ChromaSubsampleQuality later changes the
            // dispatch size but not the kernel.
            switch (ChromaSubsampleQuality)
            {
                case ChromaSubsampleQuality.Fast:
                    computeKernel = computeShader.FindKernel("RGBtoNV12Fast");
                    break;
                case ChromaSubsampleQuality.HQ:
                    computeKernel = computeShader.FindKernel("RGBtoNV12HQ");
                    break;
            }

            lumaRenderTarget = new RenderTexture(Dimensions.x, Dimensions.y, 0, UnityEngine.Experimental.Rendering.GraphicsFormat.R8_UNorm);
            // Random write must be enabled before Create so the compute shader can write to the
            // texture.
            lumaRenderTarget.enableRandomWrite = true;
            lumaRenderTarget.Create();

            chromaRenderTarget = new RenderTexture(chromaDimensions.x, chromaDimensions.y, 0, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8_UNorm);
            chromaRenderTarget.enableRandomWrite = true;
            chromaRenderTarget.Create();
        }

        private void OnDestroy()
        {
            if (lumaRenderTarget != null) { lumaRenderTarget.Release(); Destroy(lumaRenderTarget); }
            if (chromaRenderTarget != null) { chromaRenderTarget.Release(); Destroy(chromaRenderTarget); }
            if (stagingTextureLuma != null) Destroy(stagingTextureLuma);
            if (stagingTextureChroma != null) Destroy(stagingTextureChroma);
        }

        /// <summary>
        /// Same fields as the base plus the three enum settings. Enum.Parse throws on an unknown
        /// name; the exception is caught before any field is assigned.
        /// </summary>
        public override void Deserialise(string configFilePath)
        {
            // Override OffscreenRenderer configuration with json configuration
            try
            {
                var jsonText = System.IO.File.ReadAllText(configFilePath);
                var rendererConfiguration = JsonUtility.FromJson<RendererConfiguration>(jsonText);

                var gammaConversion = rendererConfiguration.GammaConversion;
                var orientation = rendererConfiguration.Orientation;
                var chromaSubsampleQuality = rendererConfiguration.ChromaSubsampleQuality;

                Active = rendererConfiguration.active;

                Preview = rendererConfiguration.preview;
                DebugFileOutput = rendererConfiguration.debugFileOutput;
                DebugFileOutputFolder = rendererConfiguration.debugFileOutputFolder;
                Dimensions = new Vector2Int(rendererConfiguration.width, rendererConfiguration.height);

                TimeLimitInFrames = rendererConfiguration.timeLimitInFrames;

                GammaConversion = gammaConversion;
                Orientation = orientation;
                ChromaSubsampleQuality = chromaSubsampleQuality;
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
                Debug.Log("Failed to parse renderer configuration file: '" + configFilePath + "', defaulting to scene renderer configuration");
            }
        }

        /// <summary>
        /// This function converts the rendered RGB frame to the NV12 planes with the compute shader
        /// </summary>
        private void RGBtoNV12()
        {
            computeShader.SetTexture(computeKernel, "inRGBA", source.targetTexture);
            computeShader.SetTexture(computeKernel, "luma", lumaRenderTarget);
            computeShader.SetTexture(computeKernel, "chroma", chromaRenderTarget);

            // Shader configuration parameters
            computeShader.SetInt("orientation", (int)Orientation);
            computeShader.SetInt("gammaConversion", (int)GammaConversion);

            // Fast dispatches one thread per pixel, HQ one thread per 2x2 block.
            Vector2Int dispatchSize = Vector2Int.zero;

            // Invoke render pipeline on the scene render via shader
            switch (ChromaSubsampleQuality)
            {
                case ChromaSubsampleQuality.Fast:
                    dispatchSize = Dimensions;
                    break;

                case ChromaSubsampleQuality.HQ:
                    dispatchSize = Dimensions / 2;
                    break;
            }

            computeShader.SetInts("workSize", new int[2] { dispatchSize.x, dispatchSize.y });

            // Get invocation alignments from compute shader and dispatch compute shader
            uint x, y, z;
            computeShader.GetKernelThreadGroupSizes(computeKernel, out x, out y, out z);

            // Rounded up, so a trailing partial thread group is dispatched too. Example:
            // 1280x720 with 8x8 groups gives 160x90 groups.
            var dispatchSizeAligned = new Vector2Int((int)((dispatchSize.x + x - 1) / x), (int)((dispatchSize.y + y - 1) / y));
            computeShader.Dispatch(computeKernel, dispatchSizeAligned.x, dispatchSizeAligned.y, 1);
        }

        // Called from the capture loop after the camera has rendered a frame
        protected override void OnCapture()
        {
            // The conversion must be queued before the readback below reads its results.
            RGBtoNV12();

            // Transfer the compute shader results in the render textures to the CPU buffers
            RenderTexture.active = lumaRenderTarget;
            // ReadPixels reads from RenderTexture.active, which is why the active target is
            // switched before each read.
            stagingTextureLuma.ReadPixels(new Rect(0, 0, RenderTexture.active.width, RenderTexture.active.height), 0, 0);

            RenderTexture.active = chromaRenderTarget;
            stagingTextureChroma.ReadPixels(new Rect(0, 0, RenderTexture.active.width, RenderTexture.active.height), 0, 0);

            // The capture loop relies on this being the active texture.
            RenderTexture.active = source.targetTexture; // Restore targetTexture so rendering can continue

            // Add rendering outputs to dictionary.
            outputTexturePlanes[OutputPlane.Luma] = stagingTextureLuma;
            outputTexturePlanes[OutputPlane.Chroma] = stagingTextureChroma;

            // Add byte buffers to dictionary.
            outputBufferPlanes[OutputPlane.Luma] = stagingTextureLuma.GetRawTextureData<byte>();
            outputBufferPlanes[OutputPlane.Chroma] = stagingTextureChroma.GetRawTextureData<byte>();

            // Publish to all registered outputs. Append new outputs by AddOutput(IOutput output) call.
            foreach (IOutput output in Outputs)
            {
                // Byte outputs are matched first, so an output that implements both interfaces
                // only gets the byte planes.
                switch (output)
                {
                    case IByteOutput byteOutput:
                    {
                        byteOutput.Blit(frameId, outputBufferPlanes, Dimensions, OutputFormat.NV12);
                        break;
                    }
                    
                    case ITextureOutput textureOutput:
                    {
                        textureOutput.Blit(frameId, outputTexturePlanes, Dimensions, OutputFormat.NV12);
                        break;
                    }
                }
            }
        }
    }
}
