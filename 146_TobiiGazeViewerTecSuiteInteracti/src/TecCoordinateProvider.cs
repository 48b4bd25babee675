namespace Tobii.GazeViewer.TecSuiteInteraction
{
    using System;

    using Tobii.GazeViewer.Common;
    using Tobii.GazeViewer.Common.Selection;
    using ZalreRia.SharedComponents.Utilities;

    /// <summary>
    /// Implementation of the <see cref="ICoordinateProvider"/> interface using raw gazedata.
    /// </summary>
    public class TecCoordinateProvider : DisposableBase, ICoordinateProvider
    {
        /// <summary>
        /// The underlying GazeDataProvider object.
        /// </summary>
        private readonly IGazeDataProvider _gazeDataProvider;

        /// <summary>
        /// The coordinate changed.
        /// </summary>
        private EventHandler<CoordinateChangedEventArgs> _coordinateChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="TecCoordinateProvider"/> class.
        /// </summary>
        /// <param name="gazeDataProvider">
        /// The underlying GazeDataProvider object.
        /// </param>
        public TecCoordinateProvider(IGazeDataProvider gazeDataProvider)
        {
            this._gazeDataProvider = gazeDataProvider;
        }

        /// <summary>
        /// Triggered when the coordinate changes.
        /// </summary>
        public event EventHandler<CoordinateChangedEventArgs> CoordinateChanged
        {
            add
            {
                // Checked before the handler is added, so the gaze subscription is made only for
                // the first listener.
                this.SubscribeToGazeDataIfNeeded();
                this._coordinateChanged += value;
            }

            remove
            {
                this._coordinateChanged -= value;
                // Checked after the handler is removed, so the gaze subscription is dropped when
                // the last listener leaves.
                this.CloseGazeDataSubscriptionIfUnused();
            }
        }

        /// <summary>
        /// Dispose the resources reference by this instance, such as event handlers.
        /// </summary>
        /// <param name="disposeManaged">
        /// Indicates whether managed resources should be disposed.
        /// </param>
        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                // Drops all listeners and then the gaze subscription.
                this._coordinateChanged = null;
                this.CloseGazeDataSubscriptionIfUnused();
            }
        }

        /// <summary>
        /// The on coordinate changed.
        /// </summary>
        /// <param name="coordinateData">
        /// The coordinate data.
        /// </param>
        protected virtual void OnCoordinateChanged(CoordinateData coordinateData)
        {
            var coordinateChanged = this._coordinateChanged;

            if (coordinateChanged != null)
            {
                coordinateChanged(this, new CoordinateChangedEventArgs(coordinateData));
            }
        }

        /// <summary>
        /// The close gazedata subscription if unused.
        /// </summary>
        private void CloseGazeDataSubscriptionIfUnused()
        {
            if (this._coordinateChanged == null)
            {
                this._gazeDataProvider.GazeDataChanged -= this.GazeDataChangedHandler;
            }
        }

        /// <summary>
        /// The subscribe to gazedata if needed.
        /// </summary>
        private void SubscribeToGazeDataIfNeeded()
        {
            if (this._coordinateChanged == null)
            {
                this._gazeDataProvider.GazeDataChanged += this.GazeDataChangedHandler;
            }
        }

        /// <summary>
        /// The gaze data changed handler.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void GazeDataChangedHandler(object sender, GazeDataChangedEventArgs e)
        {
            // Forwards every sample, whether valid or not, as coordinate data.
            this.OnCoordinateChanged(e.NewGazeData);
        }
    }
}
