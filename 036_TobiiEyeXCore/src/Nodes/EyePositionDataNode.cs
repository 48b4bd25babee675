/*
 * Converts each incoming timestamped eye info sample into a timestamped eye position package and
 * pushes it to the node's output observer. The constructor wires the input observable through a
 * Select projection straight into OutputObserver. That subscription is kept in a composite
 * disposable, which DisposeManagedResources releases before the base class cleans up. Both the
 * outer package timestamp and the inner sample timestamp are copied across unchanged.
 */
namespace Tobii.EyeX.Core.Nodes
{
    using Tobii.EyeX.Common.Rx;
    using Tobii.EyeX.Core.Nodes.Base;
    using Tobii.EyeX.EyeTracking;
    using Tobii.EyeX.Framework;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    /// <summary>
    /// Creates a stream of EyePositionData from data produced by the eye tracking subsystem.
    /// </summary>
    internal class EyePositionDataNode : RxPropagatorNode<TimestampedEyeInfoData, TimestampedEyePositionPackage>
    {
        #region Data members

        /// <summary>
        /// Holds the input subscription, so disposing the node stops the projection.
        /// </summary>
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        #endregion Data members

        /// <summary>
        /// Initializes a new instance of the <see cref="EyePositionDataNode"/> class.
        /// </summary>
        public EyePositionDataNode(bool moreThanOneLink)
            : base(moreThanOneLink)
        {
            // The four flags come only from TrackedEyes. Both makes all four true, Left gives
            // true, false, true, false, and Right gives false, true, false, true; any other value
            // makes all four false. The fifth and seventh arguments are computed the same way, as
            // are the sixth and eighth, so each pair always matches.
            InputObservable
                .Select(eyeData => 
                new TimestampedEyePositionPackage
                {
                    Timestamp = eyeData.Timestamp,
                    Data =  new TimestampedEyePosition
                    {
                        Timestamp = eyeData.Data.Timestamp,
                        Data = new EyePosition(
                                    eyeData.Data.Left.EyePositionFromScreenCenterMM,
                                    eyeData.Data.Right.EyePositionFromScreenCenterMM,
                                    eyeData.Data.Left.EyePositionInTrackBoxNormalized,
                                    eyeData.Data.Right.EyePositionInTrackBoxNormalized, 
                                    eyeData.Data.TrackedEyes == EyeConfiguration.Both || eyeData.Data.TrackedEyes == EyeConfiguration.Left,
                                    eyeData.Data.TrackedEyes == EyeConfiguration.Both || eyeData.Data.TrackedEyes == EyeConfiguration.Right,
                                    eyeData.Data.TrackedEyes == EyeConfiguration.Both || eyeData.Data.TrackedEyes == EyeConfiguration.Left,
                                    eyeData.Data.TrackedEyes == EyeConfiguration.Both || eyeData.Data.TrackedEyes == EyeConfiguration.Right)
                    }
                })
                .Subscribe(OutputObserver)
                .AddToDisposable(_disposableResources);
        }

        protected override void DisposeManagedResources()
        {
            // The subscription is disposed before the base cleanup runs, so the projection stops
            // feeding OutputObserver first.
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }
}
