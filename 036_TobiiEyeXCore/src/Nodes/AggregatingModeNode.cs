/*
 * Merges interaction-mode messages from many sources into one stream of engine interaction modes.
 * Each message adds or removes its source name for every flag in its Modes. The current mode is
 * rebuilt after each message: every flag with at least one active source, adjusted by the panning
 * and jump-zoom rules. Within a batch, same-timestamp entries for non-temporary modes are
 * collapsed, and modes containing internal flags are dropped. The stream starts from Idle, and
 * repeated values are suppressed before posting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Rx;
using System.Reactive.Concurrency;

namespace Tobii.EyeX.Core.Nodes
{
    internal class AggregatingModeNode : PropagatorNode<TimestampedEngineInteractionModeMessage[], TimestampedEngineInteractionMode>
    {
        private readonly Subject<TimestampedEngineInteractionModeMessage[]> _inputSubject = new Subject<TimestampedEngineInteractionModeMessage[]>();
        /// <summary>
        /// A flag counts as active while its source set is non-empty; because it is a set, repeated
        /// activations from one source are stored once, so a single deactivation from that source
        /// removes it.
        /// </summary>
        private readonly Dictionary<EngineInteractionModes, InteractionModeCounter> _modes = new Dictionary<EngineInteractionModes, InteractionModeCounter>();
        private readonly CompositeDisposable _disposableResources = new CompositeDisposable();

        // Modes for which there should be a complete transition from old to new (i.e. shouldn't contain intermediate states)
        private static readonly HashSet<EngineInteractionModes> NonTemporaryModes = new HashSet<EngineInteractionModes>
        {
            EngineInteractionModes.Idle,
            EngineInteractionModes.ActivationMode,
            EngineInteractionModes.PanningMode
        };

        //Modes that should not be output externally, but should still contribute aggregated to the engine interaction mode
        private static readonly HashSet<EngineInteractionModes> InternalModes = new HashSet<EngineInteractionModes>
        {
            EngineInteractionModes.AutoPanToggle
        };

        public AggregatingModeNode(bool moreThanOneLink)
            : base(moreThanOneLink, singleProducerConstrained: false)
        {
            // Empty batches are ignored; the Idle seed plus DistinctUntilChanged means a batch
            // that leaves the aggregate unchanged posts nothing.
            _inputSubject
                .Where(messages => messages.Any())
                .Select(ModifyMode)
                .Select(RemoveUnnescesaryTransitions)
                .SelectMany(modes => modes.ToObservable())
                .Where(timestampedMode => InternalModes.Any(mode => timestampedMode.Data.HasFlag(mode)) == false)
                .StartWith(new[]
                {
                    new TimestampedEngineInteractionMode(double.NegativeInfinity, EngineInteractionModes.Idle, null)
                })
                .DistinctUntilChanged(mode => mode.Data)
                .Subscribe(Post).AddToDisposable(_disposableResources);
        }

        private TimestampedEngineInteractionMode GetCurrentMode(double timestamp, IPropertyBag data)
        {
            // Starts from Idle and ORs in each flag that still has a source, e.g. PanningMode with
            // one source and ActivationMode with none gives Idle | PanningMode.
            var aggregatedMode = _modes.Aggregate(
                EngineInteractionModes.Idle,
                (modes, next) => next.Value.Sources.Count > 0
                    ? modes | next.Key
                    : modes);

            if (aggregatedMode.HasFlag(EngineInteractionModes.PanningMode))
            {
                // Sources are matched by name prefix, so only the two named hands-free panning
                // nodes count here.
                bool isOnlyNodeHandsfreeOnPanningMode = _modes[EngineInteractionModes.PanningMode].Sources.All(source =>
                    source.StartsWith("AutoPanModeNode") ||
                    source.StartsWith("PanNodeHandsfree"));

                var shouldSuppressOtherInteractions = false;

                // When panning is active, ActivationMode, Activating and JumpZooming survive only
                // if every panning source is hands-free, and then NavigationMode is removed;
                // otherwise those three are cleared and panning wins.
                if (aggregatedMode.HasFlag(EngineInteractionModes.ActivationMode))
                {
                    if (isOnlyNodeHandsfreeOnPanningMode)
                    {
                        shouldSuppressOtherInteractions = true;
                    }
                    else
                    {
                        aggregatedMode = aggregatedMode & ~EngineInteractionModes.ActivationMode;
                    }
                }
                if (aggregatedMode.HasFlag(EngineInteractionModes.Activating))
                {
                    if (isOnlyNodeHandsfreeOnPanningMode)
                    {
                        shouldSuppressOtherInteractions = true;
                    }
                    else
                    {
                        aggregatedMode = aggregatedMode & ~EngineInteractionModes.Activating;
                    }
                }
                if (aggregatedMode.HasFlag(EngineInteractionModes.JumpZooming))
                {
                    if (isOnlyNodeHandsfreeOnPanningMode)
                    {
                        shouldSuppressOtherInteractions = true;
                    }
                    else
                    {
                        aggregatedMode = aggregatedMode & ~EngineInteractionModes.JumpZooming;
                    }
                }
                if (shouldSuppressOtherInteractions)
                {
                    aggregatedMode = aggregatedMode & ~EngineInteractionModes.NavigationMode;
                }
            }
            else if (aggregatedMode.HasFlag(EngineInteractionModes.JumpZooming))
            {
                // Without panning, jump-zooming replaces the whole mode, dropping Idle and any
                // other flags.
                aggregatedMode = EngineInteractionModes.JumpZooming;
            }
            
            return new TimestampedEngineInteractionMode(timestamp, aggregatedMode, data);
        }

        /// <summary>
        /// Produces one snapshot per message, in message order, so a batch of three messages yields
        /// three modes, each stamped with its message's timestamp and carrying its payload.
        /// </summary>
        List<TimestampedEngineInteractionMode> ModifyMode(TimestampedEngineInteractionModeMessage[] messages)
        {
            var result = new List<TimestampedEngineInteractionMode>();
            foreach (var timestampedMessage in messages)
            {
                // GetFlags yields every defined enum value whose bits are all set in Modes, so a
                // combined named value would get its own counter too.
                foreach (EngineInteractionModes flag in timestampedMessage.Data.Modes.GetFlags())
                {
                    InteractionModeCounter counter;
                    if (!_modes.TryGetValue(flag, out counter))
                    {
                        counter = new InteractionModeCounter
                        {
                            Sources = new HashSet<string>()
                        };
                        _modes.Add(flag, counter);
                    }
                    if (timestampedMessage.Data.AreActive)
                    {
                        counter.Sources.Add(timestampedMessage.Data.Source);
                    }
                    else
                    {
                        counter.Sources.Remove(timestampedMessage.Data.Source);
                    }
                }
                // The snapshot is taken after this message's counters are updated, so it includes
                // this message's effect.
                result.Add(GetCurrentMode(timestampedMessage.Timestamp, timestampedMessage.Data.Data));
            }
            return result;
        }

        // A weird situation might arise at the same (Timestamp i.e. one message that activates and another that deactivates the same mode
        // of which only one is in Non_Temporary_modes. In that case that mode takes precedence over other modes.
        private List<TimestampedEngineInteractionMode> RemoveUnnescesaryTransitions(List<TimestampedEngineInteractionMode> modes)
        {
            // Group modes by timestamp
            return modes.GroupBy(mode => mode.Timestamp)
                .Select(groupedModes =>
                    groupedModes.Where((mode, i) =>
                        !NonTemporaryModes.Contains(mode.Data) || i == groupedModes.Count() - 1))
                .SelectMany(list => list).ToList();
        }

        /// <summary>
        /// Counts the batch for instrumentation, then pushes it into the subject that drives the
        /// constructor's pipeline.
        /// </summary>
        public override void OnDataReceived(TimestampedEngineInteractionModeMessage[] inputData)
        {
            Instrumentation.Increment(CounterEnum.InteractionModeAggregatorInput, 1);
            _inputSubject.OnNext(inputData);
        }

        protected override void DisposeManagedResources()
        {
            _disposableResources.Dispose();
            base.DisposeManagedResources();
        }

        /// <summary>
        /// Holds the names of the sources currently asserting one mode flag.
        /// </summary>
        private class InteractionModeCounter
        {
            public HashSet<string> Sources { get; set; }
        }
    }

    internal static class EnumExtensions
    {
        /// <summary>
        /// Enum.GetValues lists every defined value of the enum's type, and HasFlag keeps those
        /// contained in input.
        /// </summary>
        public static IEnumerable<Enum> GetFlags(this Enum input) => Enum.GetValues(input.GetType()).Cast<Enum>().Where(input.HasFlag);
    }
}
