namespace ZalreRia.EyeAssist.Common.Functions
{
    using System;
    using EyeTracker;
    using SharedComponents.Utilities;

    /// <summary>
    /// Which EyeAssist functions can be used now.
    /// </summary>
    public interface IFunctionsProvider
    {
        /// <summary>
        /// True while an eye tracker that the EyeAssist functions can use is connected.
        /// </summary>
        bool IsEyeTrackingAvailable { get; }
    }

    /// <summary>
    /// Decides what <see cref="IFunctionsProvider"/> tells.
    /// </summary>
    public interface IFunctionsControl
    {
        bool IsEyeTrackingAvailable { get; }
    }

    /// <summary>
    /// Decides the functions from the eye tracker: eye tracking is available while it is connected.
    /// </summary>
    public class FunctionsManager : IFunctionsControl
    {
        private readonly IEyeTracker _eyeTracker;

        public FunctionsManager(IEyeTracker eyeTracker)
        {
            _eyeTracker = eyeTracker;
        }

        public bool IsEyeTrackingAvailable
        {
            get { return _eyeTracker.IsConnected; }
        }
    }

    /// <summary>
    /// The process's functions provider: the one made last (and not yet disposed) is
    /// <see cref="Instance"/>; null while there is none.
    /// </summary>
    public class FunctionsProvider : DisposableBase, IFunctionsProvider
    {
        private static FunctionsProvider _instance;
        private readonly IFunctionsControl _functionsControl;

        public FunctionsProvider(IFunctionsControl functionsControl)
        {
            _functionsControl = functionsControl;
            _instance = this;
        }

        public static FunctionsProvider Instance
        {
            get { return _instance; }
        }

        public bool IsEyeTrackingAvailable
        {
            get { return _functionsControl.IsEyeTrackingAvailable; }
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
