// Stands in for the eye-tracking framework client's host manager (ZalreRia.FrameworkAbstraction.Client),
// which connects a program to the framework's eye-tracking host program. Neither is in the tree, so
// the manager is created but its host never initializes.
using System;

namespace ZalreRia.FrameworkAbstraction.Client
{
    public sealed class HostManager : IDisposable
    {
        public HostManager()
        {
            IsCreated = true;
        }

        public bool IsCreated { get; private set; }

        /// <summary>
        /// Whether the connection to the eye-tracking host is up; there is no host here.
        /// </summary>
        public bool IsEyeTrackingHostInitialized
        {
            get { return EyeTrackingHost != null; }
        }

        public EyeTrackingHost EyeTrackingHost { get; private set; }

        /// <summary>
        /// Connects to the eye-tracking host when it runs; with no host this leaves the manager
        /// without one and returns false.
        /// </summary>
        public bool InitializeEyeTrackingHost()
        {
            return IsEyeTrackingHostInitialized;
        }

        public void Dispose()
        {
            EyeTrackingHost = null;
            IsCreated = false;
        }
    }
}
