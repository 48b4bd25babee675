/*
 * Turns pan data and engine interaction-mode messages into interaction events and hands them to an
 * event target. OnDataReceived1 and OnDataReceived2 push input into two subjects, and the
 * constructor wires three pipelines onto them: pan, jump, and auto-pan toggle. Each pipeline ends
 * in SendInteractionEvent. All subscriptions are held together and released when the node is
 * disposed.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Rx;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction.Framework;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Tobii.EyeX.Core.Nodes.Panning
{
  internal class PanDirector : LeafNode<TimestampedPanInfo, TimestampedEngineInteractionModeMessage[]>
  {
    /// <summary>
    /// Fed by OnDataReceived1, and shared by both the pan and jump pipelines.
    /// </summary>
    private readonly Subject<TimestampedPanInfo> _dataReceivedObservable1 = new Subject<TimestampedPanInfo>();
    private readonly Subject<TimestampedEngineInteractionModeMessage[]> _dataReceivedObservable2 = new Subject<TimestampedEngineInteractionModeMessage[]>();
    /// <summary>
    /// Owns the three pipeline subscriptions until DisposeManagedResources.
    /// </summary>
    private readonly CompositeDisposable _disposableResources = new CompositeDisposable();
    private readonly IInteractionEventTarget _interactionEventTarget;

    public PanDirector(IInteractionEventTarget interactionEventTarget)
    {
      _interactionEventTarget = interactionEventTarget;

      // Pan path. Only items with a zero jump and a non-empty interactor id pass. A zero jump with
      // an empty id sends nothing at all.
      _dataReceivedObservable1
            .Where(info => info.Jump == Vector2.Zero && !string.IsNullOrEmpty(info.Interactor.Id))
            .Select(CreatePanInteractionEvent)
            .Subscribe(SendInteractionEvent)
            .AddToDisposable(_disposableResources);

      // Jump path. Any non-zero jump becomes a step event, and the interactor id is not checked
      // here.
      _dataReceivedObservable1
            .Where(info => info.Jump != Vector2.Zero)
            .Select(CreateJumpInteractionEvent)
            .Subscribe(SendInteractionEvent)
            .AddToDisposable(_disposableResources);

      // Each array is flattened so each message is filtered on its own. Messages with null Data or
      // without the AutoPanToggle flag are dropped. Null results from CreateAutoPanToggleEvent are
      // removed before sending.
      _dataReceivedObservable2
            .SelectMany(messages => messages.ToObservable())
            .Where(message => message.Data != null && message.Data.Modes.HasFlag(EngineInteractionModes.AutoPanToggle))
            .Select(CreateAutoPanToggleEvent)
            .Where(@event => @event != null)
            .Subscribe(SendInteractionEvent)
            .AddToDisposable(_disposableResources);
    }

    public override void OnDataReceived1(TimestampedPanInfo data)
    {
      _dataReceivedObservable1.OnNext(data);
    }

    public override void OnDataReceived2(TimestampedEngineInteractionModeMessage[] data)
    {
      _dataReceivedObservable2.OnNext(data);
    }

    private IInteractionEvent CreatePanInteractionEvent(TimestampedPanInfo panInfo)
    {
      var behavior = PannableEventBehavior.CreatePanEvent(panInfo.Timestamp, panInfo.Velocity);
      return EngineInteractionEvent.Create(panInfo.Interactor, new IBehavior[] { behavior });
    }

    private IInteractionEvent CreateJumpInteractionEvent(TimestampedPanInfo jumpInfo)
    {
      var behavior = PannableEventBehavior.CreateStepEvent(jumpInfo.Timestamp, jumpInfo.Jump, jumpInfo.JumpDuration);
      return EngineInteractionEvent.Create(jumpInfo.Interactor, new IBehavior[] { behavior });
    }

    private IInteractionEvent CreateAutoPanToggleEvent(TimestampedEngineInteractionModeMessage message)
    {
      // Yields an empty id when Data or its property bag is null, or when the lookup returns null.
      // Such messages return null and are filtered out.
      var interactorId = message.Data?.Data?.GetValue<string>("InteractorId") ?? string.Empty;

      if (string.IsNullOrEmpty(interactorId))
      {
        return null;
      }

      // The hands-free behavior marks an Enter pan event and carries whether the modes are active
      // as PanHandsFree.
      var behavior = Behavior.Create(BehaviorType.TrackingHandsFree);
      behavior.Data = new PropertyBagBuilder()
                      .Add("PannableEventType", PannableEventType.Enter)
                      .Add("PanHandsFree", message.Data.AreActive)
                      .Build();
      behavior.SetValue("Timestamp", message.Timestamp);

      return InteractionEvent.Create(new[] { behavior }, interactorId);
    }

    private void SendInteractionEvent(IInteractionEvent interactionEvent)
    {
      // Exceptions from the target are logged and swallowed. This keeps them from travelling back
      // through the subject's OnNext into OnDataReceived1 or OnDataReceived2.
      try
      {
        _interactionEventTarget.HandleEvent(interactionEvent);
      }
      catch (InvalidEventException ex)
      {
        this.LogWarning("Send interaction event failed", ex);
      }
      catch (Exception ex)
      {
        this.LogWarning("Send interaction event failed", ex);
      }
    }

    protected override void DisposeManagedResources()
    {
      // Pipeline subscriptions are released before the base class cleans up.
      _disposableResources.Dispose();
      base.DisposeManagedResources();
    }
  }
}
