/*
 * Holds renderer settings as plain fields that JsonUtility fills from the config file. The
 * initializers serve as defaults for entries missing from the file.
 */
using UnityEngine;

namespace Tobii.Renderer.Capture.MonoBehaviours
{
    [System.Serializable]
    public class RendererConfiguration
    {
        public int width = 1280;
        public int height = 720;
        public bool active = true;
        public bool preview = true;

        public bool debugFileOutput = false;
        public string debugFileOutputFolder = "frames";

        public uint framerate = 30;
        /// <summary>
        /// Zero means the renderer captures with no frame limit.
        /// </summary>
        public uint timeLimitInFrames = 0;

        // Used within the rendering system
        public string gammaConversion = GammaConversion.None.ToString();
        public string orientation = Orientation.TopLeft.ToString();
        public string chromaSubsampleQuality = ChromaSubsampleQuality.HQ.ToString();

        // Properties with encapsulation on data from file parsing
        public GammaConversion GammaConversion
        {
            // Enum.Parse is case-sensitive and throws on an unknown name, for example "hq" instead
            // of "HQ". Each of these properties parses again on every read.
            get { return (GammaConversion)System.Enum.Parse(typeof(GammaConversion), gammaConversion);  }
        }

        public Orientation Orientation
        {
            get { return (Orientation)System.Enum.Parse(typeof(Orientation), orientation); }
        }        

        public ChromaSubsampleQuality ChromaSubsampleQuality
        {
            get { return (ChromaSubsampleQuality)System.Enum.Parse(typeof(ChromaSubsampleQuality), chromaSubsampleQuality); }
        }
    }
}
