/*
 * Forwards each frame captured from the main camera's offscreen renderer to the external
 * communication handler as one merged byte array. The same array is refilled on every frame.
 */
using Tobii.Renderer.Capture.MonoBehaviours;
using UnityEngine;

namespace Tobii.Renderer.Capture
{
    public class ExampleCaptureComponent : MonoBehaviour
    {
        private ContiguousByteOutput contiguousRenderOutput;

        void Start()
        {
            // ContiguousByteOutput throws NotSupportedException unless the component found is a
            // RendererNV12, and also when none is found.
            IOffscreenRenderer renderer = Camera.main.gameObject.GetComponent<IOffscreenRenderer>();
            contiguousRenderOutput = new ContiguousByteOutput(renderer);
            contiguousRenderOutput.BufferUpdated += OnBufferUpdated;
            renderer.AddOutput(contiguousRenderOutput);
        }

        private void OnBufferUpdated(byte[] buffer)
        {
            ExternalCommunicationHandler.Instance?.SendImage(buffer);
        }
    }
}
