using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.DependencyInjection;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Core.Nodes;
using Tobii.EyeX.Core.Nodes.InteractorSelection;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Xunit;
using Interactor = Tobii.EyeX.Foundation.Interactor;

namespace Tobii.EyeX.Core.Tests
{
    /// <summary>
    /// The engine's gaze nodes, linked as NodeGraph links them and fed as the engine feeds them.
    /// Under Mono the nodes that carry the visualiser's PresentationCore colours cannot load: the
    /// filtered gaze nodes and the interactor selection (its gaze helpers share a class with
    /// them). So the fixation graph takes raw gaze samples through the raw data module, and the
    /// gaze-aware graph takes the selection's output: the snapshot with the interactor in focus.
    /// The interaction agent records the events the directors send.
    /// </summary>
    public sealed class GazeGraphTests : IDisposable
    {
        private readonly Timestamper _timestamper = new Timestamper();
        private readonly Agent _world;
        private readonly Agent _global;
        private readonly RawData _rawData = new RawData();
        private readonly Random _noise = new Random(7);
        private readonly StateManager _stateManager = new StateManager(new CommandAndRegistryTests.NoInstrumentation());
        private readonly List<IDisposable> _nodes = new List<IDisposable>();

        public GazeGraphTests()
        {
            Composition.UnInitialize();
            Composition.Initialize(services => services.AddSingleton<IInstrumentation>(new CommandAndRegistryTests.NoInstrumentation()));
            _world = new Agent();
            _global = new Agent();
        }

        public void Dispose()
        {
            _nodes.ForEach(node => node.Dispose());
            Composition.UnInitialize();
        }

        private T Node<T>(T node) where T : IDisposable
        {
            _nodes.Add(node);
            return node;
        }

        /// <summary>
        /// The focus goes through the focused-interactor chain, enter/leave and gaze-aware to the
        /// director.
        /// </summary>
        private FocusedInteractorsNode BuildGazeAwareGraph()
        {
            var focused = Node(new FocusedInteractorsNode(true));
            var enterLeave = Node(new EnterLeaveNode(true));
            var gazeAware = Node(new GazeAwareNode(false));
            var director = Node(new GazeAwareDirector(_world));

            focused.LinkTo(enterLeave);
            enterLeave.LinkTo(gazeAware);
            gazeAware.LinkTo(director);
            director.WantsData = true;
            return focused;
        }

        /// <summary>
        /// Raw gaze to the sensitive fixation node, gated by the global interactors that ask for
        /// sensitive fixations, to the fixation director.
        /// </summary>
        private void BuildFixationGraph()
        {
            var raw = Node(new RawGazeDataNode(_rawData, _timestamper));
            var globalInteractors = Node(new GlobalInteractorsNode2(_global, true));
            var fixations = Node(new FixationDataSensitive(false, _stateManager));
            var gate = Node(new FixationDataGatedByModeNode(fixations.Mode, false));
            var director = Node(new FixationDataDirector(_world, fixations.Mode));

            globalInteractors.LinkTo(gate.Target2);
            raw.LinkTo(fixations);
            fixations.LinkTo(gate.Target3);
            gate.LinkTo(director);

            director.WantsData = true;
        }

        [Fact]
        public void Focus_on_a_gaze_aware_interactor_enters_it_and_focus_elsewhere_leaves_it()
        {
            var focused = BuildGazeAwareGraph();
            var window = Interactor.Create("app/window", "_RootId", "window", 0, Bounds.CreateRectangular(-200, -150, 400, 300));
            var button = Interactor.Create("app/button", "app/window", "window", 0, Bounds.CreateRectangular(-40, -40, 80, 80), new IBehavior[] { GazeAwareBehavior.Create() });
            var snapshot = Snapshot.Create(_timestamper.GetTimestampMs(), Bounds.CreateRectangular(-200, -150, 400, 300), new IInteractor[] { window, button }, new[] { "window" });

            focused.Target.Post(new TimestampedSnapshotWithGazeFocus(snapshot, "app/button", _timestamper.GetTimestampMs(), null));
            Assert.True(WaitFor(() => GazeAwareEvents("app/button").SequenceEqual(new[] { true })), "no gaze-aware enter");

            focused.Target.Post(new TimestampedSnapshotWithGazeFocus(snapshot, "app/window", _timestamper.GetTimestampMs(), null));
            Assert.True(WaitFor(() => GazeAwareEvents("app/button").SequenceEqual(new[] { true, false })), "no gaze-aware leave");
            Assert.Empty(GazeAwareEvents("app/window"));
        }

        /// <summary>
        /// The areas of the selection's normal scoring pattern, in the list the selection scores
        /// interactors with: every area counts, the centre circle first, and an area an interactor
        /// claims is left out until the list is reset for the next scoring.
        /// </summary>
        [Fact]
        public void The_interactor_selection_scores_every_pattern_area_from_the_centre_on()
        {
            var pattern = new CircularScoringPattern();
            pattern.Generate(1.0583333333333331, 1.3229166666666665, FocusedInteractorSelectionNode.NormalPatternRadius, r => 1.0);
            var areas = new ExcludingLinkedList<WeightedArea>(pattern.WeightedAreas);

            Assert.Equal(pattern.WeightedAreas, areas);

            var enumerator = (ExcludingLinkedListEnumerator<WeightedArea>)areas.GetEnumerator();
            Assert.True(enumerator.MoveNext());
            enumerator.ExcludeCurrentFromFutureEnumerations();
            Assert.Equal(pattern.WeightedAreas.Skip(1), areas);

            areas.Reset();
            Assert.Equal(pattern.WeightedAreas, areas);
        }

        [Fact]
        public void A_steady_gaze_begins_a_fixation_and_a_jump_ends_it()
        {
            BuildFixationGraph();
            var fixationStream = Interactor.Create("app/fixations", "_RootId", "GlobalInteractorWindowId", 0, Bounds.CreateNone(),
                new IBehavior[] { FixationDataBehavior.Create(FixationDataMode.Sensitive) });
            _global.Publish(Snapshot.Create(_timestamper.GetTimestampMs(), Bounds.CreateNone(), new IInteractor[] { fixationStream }, new[] { "GlobalInteractorWindowId" }));

            Assert.True(FeedUntil(new Vector2(0, 0), () => FixationEvents().Contains(FixationDataEventType.Begin)), "no fixation begin");
            var begun = FixationEvents().Count;
            Assert.True(FeedUntil(new Vector2(180, 120), () => FixationEvents().Skip(begun).Contains(FixationDataEventType.End)), "no fixation end after the jump");
        }

        [Fact]
        public void An_activate_command_activates_the_activatable_interactor_in_focus_and_is_reported_failed_without_one()
        {
            var commands = new CommandManager();
            var modes = BuildModeGraph(commands);
            var focused = Node(new FocusedInteractorsNode(true));
            var activationFocus = Node(new ActivationFocusNode());
            var director = Node(new ActivationDirector(_world, _stateManager, null));
            var failedActions = Node(new FailedActionDataDirector(_stateManager));
            modes.LinkTo(activationFocus.Target2);
            focused.LinkTo(activationFocus.Target1);
            activationFocus.LinkTo(director.Target1);
            director.ActivationMissedSource.LinkTo(failedActions);
            director.WantsData = true;
            var failed = new BlockingCollection<FailedActionType>();
            _stateManager.CreateSimpleStateChangedNotifier<FailedActionType>("failedAction", failed.Add);

            var window = Interactor.Create("app/window", "_RootId", "window", 0, Bounds.CreateRectangular(-200, -150, 400, 300));
            var button = Interactor.Create("app/button", "app/window", "window", 0, Bounds.CreateRectangular(-40, -40, 80, 80), new IBehavior[] { ActivatableBehavior.Create() });
            var snapshot = Snapshot.Create(_timestamper.GetTimestampMs(), Bounds.CreateRectangular(-200, -150, 400, 300), new IInteractor[] { window, button }, new[] { "window" });
            var activate = Command.Create(CommandType.ExecuteAction, new PropertyBagBuilder().Add("ActionType", ActionType.Activate).Build());

            // Commands sent before the focus reaches the activation node do nothing, so each one is
            // repeated until it takes effect.
            focused.Target.Post(new TimestampedSnapshotWithGazeFocus(snapshot, "app/window", _timestamper.GetTimestampMs(), null));
            Assert.True(RepeatUntil(() => commands.HandleCommand(activate), () => failed.Count > 0), "no failed action");
            Assert.Equal(FailedActionType.NoUserPresent, failed.Take());
            Assert.Empty(ActivatableEvents("app/button"));

            focused.Target.Post(new TimestampedSnapshotWithGazeFocus(snapshot, "app/button", _timestamper.GetTimestampMs(), null));
            Assert.True(RepeatUntil(() => commands.HandleCommand(activate), () => ActivatableEvents("app/button").Contains(ActivatableEventType.Activated)), "not activated");
        }

        [Fact]
        public void A_zoom_command_zooms_the_zoomable_interactor_in_focus()
        {
            var commands = new CommandManager();
            var modes = BuildModeGraph(commands);
            var focused = Node(new FocusedInteractorsNode(true));
            var zoom = Node(new ZoomNode(false));
            var director = Node(new ZoomDirector(_world));
            modes.LinkTo(zoom.Target3);
            focused.LinkTo(zoom.Target2);
            zoom.LinkTo(director.Target1);
            director.WantsData = true;

            var map = Interactor.Create("app/map", "_RootId", "window", 0, Bounds.CreateRectangular(-200, -150, 400, 300), new IBehavior[] { Behavior.Create(BehaviorType.ZoomableIntercation) });
            var snapshot = Snapshot.Create(_timestamper.GetTimestampMs(), Bounds.CreateRectangular(-200, -150, 400, 300), new IInteractor[] { map }, new[] { "window" });
            focused.Target.Post(new TimestampedSnapshotWithGazeFocus(snapshot, "app/map", _timestamper.GetTimestampMs(), null));
            var zoomIn = Command.Create(CommandType.ExecuteAction, new PropertyBagBuilder().Add("ActionType", ActionType.ZoomIn).Build());

            Assert.True(RepeatUntil(() => commands.HandleCommand(zoomIn), () => _world.Events.Any(e => e.InteractorId == "app/map")), "no zoom");
            var zoomed = _world.Events.First(e => e.InteractorId == "app/map").Behaviors.OfType<ZoomableEventBehavior>().Single();
            Assert.Equal(ZoomDirection.ZoomIn.ToString(), zoomed.Data.ZoomDirection);
        }

        /// <summary>
        /// Client action commands through the input node to the aggregated interaction mode.
        /// </summary>
        private AggregatingModeNode BuildModeGraph(ICommandManager commands)
        {
            var command = Node(new CommandNode(commands, _timestamper, false));
            var input = Node(new InputNode(true));
            var modes = Node(new AggregatingModeNode(true));
            command.LinkTo(input.Target2);
            input.LinkTo(modes);
            return modes;
        }

        private static bool RepeatUntil(Action action, Func<bool> condition)
        {
            return Enumerable.Range(0, 50).Any(_ =>
            {
                action();
                return WaitFor(condition, 200);
            });
        }

        private List<ActivatableEventType> ActivatableEvents(string interactorId)
        {
            return _world.Events.Where(e => e.InteractorId == interactorId)
                .SelectMany(e => e.Behaviors.OfType<ActivatableEventBehavior>())
                .Select(behavior => behavior.Data.ActivatableEventType).ToList();
        }

        [Fact]
        public void Gaze_samples_make_the_user_present_and_samples_without_eyes_make_the_user_absent()
        {
            var raw = Node(new RawGazeDataNode(_rawData, _timestamper));
            var presence = Node(new PresenceDataNode(_timestamper, _stateManager, true));
            var director = Node(new PresenceDataDirector(_stateManager));
            _stateManager.AddProvider(director);
            raw.LinkTo(presence.Target1);
            presence.LinkTo(director);
            director.WantsData = true;
            _stateManager.SetStateValue("signal.presence.useDedicatedStream", false);

            Assert.True(FeedUntil(new Vector2(0, 0), () => UserPresenceState() == UserPresence.Present), "not present");
            Assert.True(FeedUntil(new Vector2(0, 0), () => UserPresenceState() == UserPresence.NotPresent, EyeConfiguration.None), "still present");
        }

        private UserPresence UserPresenceState() => _stateManager.GetStateValueOrFallback(StatePaths.UserPresence, UserPresence.Unknown);

        /// <summary>
        /// Sends samples (60 a second, with some measurement noise) at one gaze point until the
        /// condition holds, for at most 10 s.
        /// </summary>
        private bool FeedUntil(Vector2 gazePoint, Func<bool> condition, EyeConfiguration detectedEyes = EyeConfiguration.Both)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline)
            {
                var noise = new Vector2(_noise.NextDouble() - 0.5, _noise.NextDouble() - 0.5);
                _rawData.Send(Sample(gazePoint + noise, _timestamper.GetTimestampMs(), detectedEyes));
                if (condition())
                {
                    return true;
                }

                Thread.Sleep(16);
            }

            return condition();
        }

        private static EyeInfoData Sample(Vector2 gazePointMm, double timestamp, EyeConfiguration detectedEyes)
        {
            var gaze = new Vector3(gazePointMm.X, gazePointMm.Y, 0);
            var left = new EyeInfo(new Vector2(0.5, 0.5), gaze, new Vector3(0.45, 0.5, 0.5), new Vector3(-32, 0, 600));
            var right = new EyeInfo(new Vector2(0.5, 0.5), gaze, new Vector3(0.55, 0.5, 0.5), new Vector3(32, 0, 600));
            return new EyeInfoData(left, right, EyeConfiguration.Both, EyeConfiguration.Both, detectedEyes, timestamp);
        }

        private static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(10);
            }

            return condition();
        }

        private List<bool> GazeAwareEvents(string interactorId)
        {
            return _world.Events.Where(e => e.InteractorId == interactorId)
                .SelectMany(e => e.Behaviors.OfType<GazeAwareEventBehavior>())
                .Select(behavior => behavior.Data.HasGaze).ToList();
        }

        private List<FixationDataEventType> FixationEvents()
        {
            return _world.Events.SelectMany(e => e.Behaviors.OfType<FixationDataEventBehavior>())
                .Select(behavior => behavior.Data.EventType).ToList();
        }

        private sealed class Agent : IInteractionAgent
        {
            private readonly ConcurrentQueue<IInteractionEvent> _events = new ConcurrentQueue<IInteractionEvent>();

            public IEnumerable<IInteractionEvent> Events => _events.ToArray();

            public event EventHandler<InteractorsUpdatedEventArgs> InteractorsUpdated;

            public void HandleQuery(IQuery query)
            {
            }

            public void HandleEvent(IInteractionEvent @event)
            {
                _events.Enqueue(@event);
            }

            public void Publish(ISnapshot snapshot)
            {
                InteractorsUpdated?.Invoke(this, new InteractorsUpdatedEventArgs(snapshot));
            }
        }

        private sealed class RawData : IRawDataModule
        {
            public event EventHandler<EyeDataEventArgs> EyeData;

            public void Send(EyeInfoData sample) => EyeData?.Invoke(this, new EyeDataEventArgs(sample));
        }

    }
}
