/*
 * Tracks the index of the display that holds the eye tracker's screen, built on
 * ScreenManagerBase's display-configuration handling. A change in the provider's tracked bounds
 * calls Invalidate. The CreateEvent override finds the screen containing the bounds' centre, and
 * the OnDisplaySettingsChanged override stores that index. FireEvent then raises both public
 * events with the same args. The index is kept in an AtomicLong, and -1 means no screen was found.
 */
namespace Tobii.EyeX.Interaction.Foundation.States
{
    using System;
    using System.Windows;

    using Caliburn.Micro;

    using Core.Extensions;
    using Tech.NETCommon.Logging;

    using Interaction.TemporaryCommon;

    using Tech.NETCommon.Displays;
    using Tech.NETCommon.Threading;

    using Rectangle = Tech.NETCommon.Mathematics.Rectangle;

    [System.Diagnostics.DebuggerDisplay("TrackedScreen: {Current[TrackedScreenIndex].DeviceBounds}")]
    public sealed class EyeTrackingScreenManager : ScreenManagerBase<TrackedScreenAndDisplayConfigurationEventArgs>, IEyeTrackingScreenProvider, IScreenManager
    {
        private readonly IEyeTrackingScreenBoundsProvider _eyeTrackingScreenBoundsProvider;
        private readonly AtomicLong _trackedScreenIndex;

        public event EventHandler<ScreenAndDisplayConfigurationEventArgs> DisplaySettingsChanged;
        public event EventHandler<TrackedScreenAndDisplayConfigurationEventArgs> TrackedDisplaySettingsChanged;

        public EyeTrackingScreenManager(IEyeTrackingScreenBoundsProvider eyeTrackingScreenBoundsProvider)
                : this(eyeTrackingScreenBoundsProvider, new ScreenEnumeratorService())
        {
        }

        public EyeTrackingScreenManager(IEyeTrackingScreenBoundsProvider eyeTrackingScreenBoundsProvider, IScreenEnumerator screenEnumerator) 
                : base(screenEnumerator)
        {
            // -1 stands for "no tracked screen" until the lookup below replaces it.
            _trackedScreenIndex = new AtomicLong(-1);
            _eyeTrackingScreenBoundsProvider = eyeTrackingScreenBoundsProvider;
            _eyeTrackingScreenBoundsProvider.TrackedScreenBoundsChanged += TrackedScreenBoundsChanged;
            
            var trackedScreenBounds = eyeTrackingScreenBoundsProvider.ScreenBounds;
            // The starting index comes from the screen containing the tracked bounds' top-left
            // corner.
            var screenIndex = Current.TryGetScreenIndexFromPoint(trackedScreenBounds.TopLeft);
            _trackedScreenIndex.Set(screenIndex);
            
            this.LogDebug("EyeTrackingScreenManager: Init screen bounds to " + trackedScreenBounds);
            // Initialize runs only after the provider subscription and the starting index are in
            // place.
            Initialize();
        }

        public void Dispose()
        {
            // Unsubscribing drops the provider's reference to this manager through the event
            // delegate.
            _eyeTrackingScreenBoundsProvider.TrackedScreenBoundsChanged -= TrackedScreenBoundsChanged;
            base.Dispose();
        }
        
        /// <summary>
        /// The atomic value is held as a long and narrowed to int on read.
        /// </summary>
        public int TrackedScreenIndex => (int) _trackedScreenIndex.Get();

        protected override TrackedScreenAndDisplayConfigurationEventArgs CreateEvent(IScreenAndDisplayConfiguration previous, IScreenAndDisplayConfiguration current)
        {
            var trackedscreenBounds = _eyeTrackingScreenBoundsProvider.ScreenBounds;
            // Empty bounds give -1 at once; otherwise the screen under the bounds' centre is
            // chosen. A negative result is logged but still passed on in the event args.
            var screenIndex = trackedscreenBounds.IsEmpty ? -1 : current.TryGetScreenIndexFromPoint(trackedscreenBounds.Center);
            if (screenIndex < 0)
            {
                this.LogError("Failed to get tracking screen");
            }

            return new TrackedScreenAndDisplayConfigurationEventArgs(previous, current, screenIndex);
        }

        protected override void OnDisplaySettingsChanged(TrackedScreenAndDisplayConfigurationEventArgs eventArgs)
        {
            base.OnDisplaySettingsChanged(eventArgs);
            // The stored index is read from the args, so TrackedScreenIndex matches what
            // CreateEvent computed.
            _trackedScreenIndex.Set(eventArgs.TrackedScreenIndex);
        }

        private void TrackedScreenBoundsChanged(object sender, ScreenBoundsChangedEventArgs args)
        {
            var screenBounds = args.ScreenBounds.ToMathematicsRectangle();
            this.LogDebug($"EyeTrackingScreenManager: Update screen bounds to {screenBounds}");
            // The new bounds are only logged here; CreateEvent reads them again from the provider
            // when the configuration is rebuilt.
            Invalidate();
        }

        protected override void FireEvent(TrackedScreenAndDisplayConfigurationEventArgs eventArgs)
        {
            // Both events get the same args object, and DisplaySettingsChanged subscribers see it
            // as its base type.
            DisplaySettingsChanged?.Invoke(this, eventArgs);
            TrackedDisplaySettingsChanged?.Invoke(this, eventArgs);
        }
    }
}
