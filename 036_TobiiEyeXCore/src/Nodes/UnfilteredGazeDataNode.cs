using System.Reactive.Disposables;
using System.Reactive.Linq;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.EyeTracking.Toolkit;
using Tobii.EyeX.Foundation;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// The combined gaze point of each valid sample, unfiltered.
    /// </summary>
    internal class UnfilteredGazeDataNode : RxPropagatorNode<TimestampedEyeInfoData, TimestampedVector2Package>
    {
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        public UnfilteredGazeDataNode(bool moreThanOneLink) : base(moreThanOneLink)
        {
            InputObservable
                .Where(eyeData => GazeDataValidityClassifier.IsValid(eyeData.Data))
                .Select(eyeData => new TimestampedVector2Package(GazePointCalculator.ToCombinedGazePoint(eyeData.Data), eyeData.Timestamp, eyeData.Data.Timestamp))
                .Subscribe(OutputObserver)
                .AddToDisposable(_disposableResources);
        }

        protected override void DisposeManagedResources()
        {
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }
    }
}
