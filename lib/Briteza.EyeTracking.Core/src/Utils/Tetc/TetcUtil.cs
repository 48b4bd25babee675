using System.Diagnostics;

namespace Briteza.EyeTracking.Core.Utils.Tetc
{
    /// <summary>
    /// Facts about the eye-tracking core (TETC) software on this machine.
    /// </summary>
    public sealed class TetcUtil
    {
        private const string EngineProcessName = "Tobii.EyeX.Engine";

        private TetcUtil()
        {
        }

        public static TetcUtil Instance { get; } = new TetcUtil();

        /// <summary>True while the core's engine process runs.</summary>
        public bool IsTetcRunning => Process.GetProcessesByName(EngineProcessName).Length > 0;
    }
}
