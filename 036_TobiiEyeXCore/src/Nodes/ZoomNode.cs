using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// On each zoom command, picks the innermost zoomable interactor in focus and emits a zoom at the
    /// latest gaze point; a zoom with none in focus is reported as a failed action.
    /// </summary>
    internal class ZoomNode : RxPropagatorNode<TimestampedVector2Package, FocusedInteractors, TimestampedEngineInteractionMode, TimestampedPresenceData, TimestampedZoomInfo>
    {
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        public ZoomNode(bool moreThanOneLink) : base(moreThanOneLink)
        {
            ZoomMissedSource = new ZoomMissedNode(false);

            var gazePoint = new BehaviorSubject<Vector2>(Vector2.Zero);
            var focused = new BehaviorSubject<FocusedInteractors>(new FocusedInteractors(new[] { Interactor.Default }));
            var presence = new BehaviorSubject<UserPresence>(UserPresence.Unknown);

            Input1Observable.Select(gaze => gaze.Data.Data).Subscribe(gazePoint).AddToDisposable(_disposableResources);
            Input2Observable.Subscribe(focused).AddToDisposable(_disposableResources);
            Input4Observable.Select(data => data.Data).Subscribe(presence).AddToDisposable(_disposableResources);

            Input3Observable
                .Where(mode => mode.Data.HasFlag(EngineInteractionModes.Zooming) && mode.ExtraData != null)
                .Subscribe(mode =>
                {
                    var zoomable = focused.Value.Vertical.FirstOrDefault(interactor =>
                        interactor.Behaviors.Any(behavior => behavior.BehaviorType == BehaviorType.ZoomableIntercation));
                    if (zoomable == null)
                    {
                        ZoomMissedSource.PostMessage(new FailedActionMessage(
                            presence.Value == UserPresence.Present ? FailedActionType.UserDidNotLookAtInteractor : FailedActionType.NoUserPresent, null));
                        return;
                    }

                    OutputObserver.OnNext(new TimestampedZoomInfo(zoomable, gazePoint.Value, mode.Timestamp,
                        mode.ExtraData.GetValue<ZoomDirection>("ZoomDirection")));
                })
                .AddToDisposable(_disposableResources);
        }

        public ZoomMissedNode ZoomMissedSource { get; private set; }

        protected override void DisposeManagedResources()
        {
            _disposableResources.Dispose();
            ZoomMissedSource.Dispose();
            base.DisposeManagedResources();
        }

        internal class ZoomMissedNode : SourceNode<FailedActionMessage>
        {
            public ZoomMissedNode(bool moreThanOneLink) : base(moreThanOneLink)
            {
            }

            public void PostMessage(FailedActionMessage message)
            {
                Post(message);
            }
        }
    }
}
