/*
 * Defines the offscreen capture renderer contract and an abstract MonoBehaviour base for it. The
 * base renders the attached camera into a RenderTexture and calls OnCapture once per active frame
 * so subclasses can convert the image and publish it to registered outputs. Awake first applies an
 * optional JSON config from StreamingAssets over the inspector values, then sets the frame rate,
 * registers a PNG debug output if enabled, and creates the render target. Start launches the
 * capture coroutine. The frameId counter is shared with subclasses; when TimeLimitInFrames is
 * nonzero, the coroutine and Update both use it to stop capture and quit.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Unity.Collections;

namespace Tobii.Renderer.Capture.MonoBehaviours
{
    public interface IOffscreenRenderer
    {
        /// <summary>
        /// When false, the capture loop keeps waiting frame by frame but skips OnCapture and does
        /// not advance frameId.
        /// </summary>
        public bool Active { get; set; }

        public bool Preview { get; set; }
        /// <summary>
        /// Read in Awake to size the render target, so changing it afterwards does not resize the
        /// texture that already exists.
        /// </summary>
        public Vector2Int Dimensions { get; set; }

        public bool DebugFileOutput { get; set; }
        public string DebugFileOutputFolder { get; set; }

        // Render limiters

        public int Framerate { get; set; }
        /// <summary>
        /// Zero means unlimited. Otherwise capture stops and the application quits once that many
        /// frames have been captured.
        /// </summary>
        public uint TimeLimitInFrames { get; set; }

        public IReadOnlyList<IOutput> Outputs { get; }

        public void AddOutput(IOutput output);

        public void RemoveOutput(IOutput output);
        public void RemoveOutput(string outputName);
    }

    /// <summary>
    /// Offscreen render abstract base class with basic render lifetime management
    /// </summary>
    public abstract class OffscreenRenderer : MonoBehaviour, IOffscreenRenderer
    {
        // Renderer configuration

        [field: SerializeField]
        public bool Active { get; set; } = true;

        [field: SerializeField]
        public bool Preview { get; set; } = true;

        [field: SerializeField]
        public bool DebugFileOutput { get; set; } = true;
        [field: SerializeField]
        public string DebugFileOutputFolder { get; set; } = "frames";

        [field: SerializeField]
        public Vector2Int Dimensions { get; set; } = new Vector2Int(1280, 720);

        // Capture time limits

        [field: SerializeField]
        public int Framerate { get; set; } = 30;
        [field: SerializeField]
        public uint TimeLimitInFrames { get; set; }

        // Renderer output

        // List of assigned output publishers
        private List<IOutput> outputs = new List<IOutput>();
        public IReadOnlyList<IOutput> Outputs => outputs;

        protected Camera source;
        protected uint frameId;

        private static readonly string configFilename = "RendererConfig.json";

        /// <summary>
        /// Awake is called when the script instance is being loaded.
        /// </summary>
        virtual public void Awake()
        {
            // Read RendererConfig.json from streaming assets
            var configFilePath = Path.Combine(Application.streamingAssetsPath, configFilename);

            // If configFile present, deserialise configuration from file
            if (File.Exists(configFilePath))
            {
                // Runs before vSync, the frame rate, the debug output and the render target are
                // set up, so values from the file for Dimensions and DebugFileOutput take effect.
                // A subclass override is the one called here.
                this.Deserialise(configFilePath);
            }
            else
            {
                Debug.Log("Renderer configuration file: '" + configFilePath + "' not present, using scene renderer configuration");
            }

            // vSync is turned off so that targetFrameRate governs the frame rate.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = Framerate;

            // By default, debug file output publisher is registered. To unregister, unregister debug file output in the scene editor.
            if (DebugFileOutput && !string.IsNullOrEmpty(DebugFileOutputFolder))
            {
                // Added first, so it receives each frame before any outputs registered later, for
                // example in other components' Start.
                AddOutput(new DebugFileOutput(DebugFileOutputFolder, DebugFileOutputFormat.Png));
            }

            // Get camera sustaining this renderer
            source = gameObject.GetComponent<Camera>();           

            // Set camera render target to offscreen texture
            source.targetTexture = new RenderTexture(Dimensions.x, Dimensions.y, 32, UnityEngine.Experimental.Rendering.DefaultFormat.LDR);
        }

        /// <summary>
        /// Start runs after Awake, so the render target and any subclass textures exist before the
        /// loop begins.
        /// </summary>
        void Start()
        {
            StartCoroutine(Capture());
        }

        /// <summary>
        /// OffscreenRenderer file configuration deserializer method
        /// </summary>
        /// <param name="configFilePath">Configuration json file path</param>
        virtual public void Deserialise(string configFilePath)
        {
            // Override RendererOperatingMode configuration with json configuration
            try
            {
                var jsonText = System.IO.File.ReadAllText(configFilePath);
                // Fields absent from the JSON keep RendererConfiguration's initializer values. For
                // example, a file with only width 640 yields 640x720 and turns DebugFileOutput
                // off.
                var rendererConfiguration = JsonUtility.FromJson<RendererConfiguration>(jsonText);

                Active = rendererConfiguration.active;

                Preview = rendererConfiguration.preview;
                DebugFileOutput = rendererConfiguration.debugFileOutput;
                DebugFileOutputFolder = rendererConfiguration.debugFileOutputFolder;
                Dimensions = new Vector2Int(rendererConfiguration.width, rendererConfiguration.height);

                TimeLimitInFrames = rendererConfiguration.timeLimitInFrames;
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
                Debug.Log("Failed to parse renderer configuration file: '" + configFilePath + "', defaulting to scene renderer configuration");
            }
        }

        /// <summary>
        /// Main capturing loop
        /// </summary>
        private System.Collections.IEnumerator Capture()
        {
            // One instance is reused on every iteration. Each yield resumes after the frame's
            // rendering has finished.
            var waitForFrame = new WaitForEndOfFrame();

            // Keep the source target texture active
            RenderTexture.active = source.targetTexture;

            while (true)
            {
                yield return waitForFrame;

                if (!Active)
                {
                    continue;
                }

                // Outside batch mode, the camera's normal rendering is what fills targetTexture.
                if(Application.isBatchMode)
                {
                    source.Render();
                }

                OnCapture();

                // Only frames passed to OnCapture are counted, because inactive frames leave
                // through the continue above.
                frameId++;

                // For example, with TimeLimitInFrames 300, frames 0 to 299 are captured, the loop
                // ends, and Update then quits.
                if (TimeLimitInFrames > 0 && frameId >= TimeLimitInFrames)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Unity editor UI overlay callback
        /// </summary>
        void OnGUI()
        {
            if (Preview)
            {
                // Centred preview: for example, 1920x1080 gives a 960x540 rectangle at (480, 270).
                Vector2 position = new Vector2(Screen.width, Screen.height) * 0.25f;
                Vector2 size = new Vector2(Screen.width, Screen.height) * 0.5f;

                GUI.Label(new Rect(Screen.width / 2, position.y - 20, size.x, 20), "Preview");
                GUI.DrawTexture(new Rect(position, size), source.targetTexture, ScaleMode.ScaleToFit, false);
            }
        }

        void Update()
        {           
            // Check for render limiters
            if (TimeLimitInFrames > 0 && frameId >= TimeLimitInFrames)
            {
                // Application.Quit is ignored in the editor, so there the coroutine's break is
                // what stops capture. Quit is requested again on every frame after the limit.
                Application.Quit();
            }
        }

        /// <summary>
        /// Called at end of frame with targetTexture already holding the rendered image. frameId
        /// still holds this frame's number and is incremented only afterwards.
        /// </summary>
        abstract protected void OnCapture();

        #region Output publishing

        public void AddOutput(IOutput output)
        {
            outputs.Add(output);
        }

        public void RemoveOutput(IOutput output)
        {
            outputs.Remove(output);
        }

        /// <summary>
        /// Removes only the first output with that name, and does nothing when no output matches.
        /// </summary>
        public void RemoveOutput(string outputName)
        {
            IOutput output = outputs.Find(x => x.Name == outputName);
            if (output != null) RemoveOutput(output);
        }


        #endregion Output publishing
    }
}
