namespace Tobii.GazeViewer.Common
{
    using System;
    using ZalreRia.SharedComponents.Localization;

    /// <summary>
    /// Holds the translations of the gaze viewer (this assembly's), which the program sets up at
    /// start for every part to read.
    /// </summary>
    public sealed class LocalizedResourceManagerWrapper
    {
        private static readonly Lazy<LocalizedResourceManagerWrapper> LazyInstance = new Lazy<LocalizedResourceManagerWrapper>(() => new LocalizedResourceManagerWrapper());

        private LocalizedResourceManagerWrapper()
        {
        }

        public static LocalizedResourceManagerWrapper Instance
        {
            get { return LazyInstance.Value; }
        }

        public LocalizedResourceManager LocalizedResourceManager { get; set; }
    }
}
