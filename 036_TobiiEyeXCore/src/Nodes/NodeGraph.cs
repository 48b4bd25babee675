/*
 * Builds and owns a dataflow graph that carries raw gaze, head pose and presence data and command
 * input through filtering, interactor-selection and mode nodes to directors. Most directors are
 * built with the world interaction agent or the state manager. The constructor creates every
 * director and node, registers three directors as state providers, and then wires everything in
 * BuildGraph. Start then sets which consumers want data and pushes an initial PanningEnd command
 * into the input node, while UpdateInteractorRelatedWantsData switches the interactor-driven
 * consumers as a group. Disposal releases directors first, then the input and mode nodes, then the
 * remaining nodes and the per-mode gates held in dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Tobii.EyeX.Common.Threading;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Core.Nodes.InteractorSelection;
using Tobii.EyeX.Core.Nodes.Panning;
using Tobii.EyeX.Brokering;
using Tobii.EyeX.Core.Nodes.Diagnostics;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.World;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Mediation;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Core.Nodes
{
    public sealed class NodeGraph : DisposableBase, INodeGraph
    {
        private readonly ITimestamper _timestamper;

        /// <summary>
        /// Directors sit at the ends of the graph. Start and UpdateInteractorRelatedWantsData
        /// switch them on and off through WantsData.
        /// </summary>
        private readonly RawGazeDataDirector _rawGazeDataDirector;
        private readonly HeadPoseDataDirector _headPoseDataDirector;
        private readonly GazeAwareDirector _gazeAwareDirector;
        private readonly GazeDataDiagnosticsDirector _gazeDataDiagnosticsDirector;
        private readonly ActivationDirector _activationDirector;
        private readonly PanDirector _panDirector;
        private readonly FailedActionDataDirector _actionDataDirector;
        private readonly EyePositionDataDirector _eyePositionDataDirector;
        private readonly GazeTrackingDataDirector _gazeTrackingDataDirector;
        private readonly PresenceDataDirector _presenceDataDirector;
        private readonly CandidatesDirector _candidatesDirector;
        private readonly ZoomDirector _zoomDirector;
        private readonly ModeProvider _modeProvider;
        

        /// <summary>
        /// Filled only by BuildGraph, including the Unfiltered entry. Start and disposal iterate
        /// it, so every director added here is started and disposed without extra code.
        /// </summary>
        private readonly Dictionary<GazePointDataMode, GazePointDataDirector> _gazePointDataDirectors =
            new Dictionary<GazePointDataMode, GazePointDataDirector>();

        /// <summary>
        /// Filled by SetFixationDataNode, keyed by each fixation source node's Mode. Start and
        /// disposal iterate it the same way as the gaze point directors.
        /// </summary>
        private readonly Dictionary<FixationDataMode, FixationDataDirector> _fixationDataDirectors =
            new Dictionary<FixationDataMode, FixationDataDirector>();

        //// Nodes ////
        // Input nodes //
        private readonly KeyboardCommandInputNode _keyboardCommandInputNode;
        private readonly RawGazeDataNode _rawGazeDataNode;
        private readonly RawPresenceDataNode _rawPresenceDataNode;
        private readonly RawHeadPoseDataNode _rawHeadPoseDataNode;
        private readonly RawGazeDataGateNode _rawGazeDataGateNode;
        private readonly InteractorsWithHeadPoseNode _interactorsWithHeadPoseNode;
        private readonly UnfilteredGazeDataNode _unfilteredGazeDataNode;
        private readonly LightlyFilteredGazeDataNode _lightlyFilteredGazeDataNode;
        private readonly HeavilyFilteredGazeDataNode _heavilyFilteredGazeDataNode;
        /// <summary>
        /// Gate nodes created inside BuildGraph's per-mode lambda. This dictionary is their only
        /// reference, so disposal reaches them through it.
        /// </summary>
        private readonly Dictionary<GazePointDataMode, FilteredGazePointDataGatedByModeNode> _filteredGazePointDataNodes =
            new Dictionary<GazePointDataMode, FilteredGazePointDataGatedByModeNode>();
        private readonly InternalGazeDataNode _internalGazeDataNode;
        private readonly FixationDataSensitive _fixationDataNode1;
        private readonly FixationDataSlow _fixationDataNode2;
        /// <summary>
        /// Fixation gates created by SetFixationDataNode, keyed by the same Mode as the matching
        /// director.
        /// </summary>
        private readonly Dictionary<FixationDataMode, FixationDataGatedByModeNode> _fixationDataNodes =
            new Dictionary<FixationDataMode, FixationDataGatedByModeNode>();
        private readonly InteractorQueryingNode _interactorQueryingNode;
        private readonly InteractorSnapshotProviderNode _interactorSnapshotProviderNode;
        private readonly GlobalInteractorsNode2 _globalInteractorNode;

        // Selection nodes //
        private readonly FocusedInteractorSelectionNode _focusedInteractorSelectionNode;
        private readonly FocusedInteractorsNode _focusedInteractorsNode;
        private readonly EnterLeaveNode _enterLeaveNode;
        private readonly GazeAwareNode _gazeAwareNode;
        private readonly GazeDataDiagnosticsNode _gazeDataDiagnosticsNode;
        private readonly RawGazeDataVisualizationAndDiagnosticsNode _rawGazeDataVisualizationAndDiagnosticsNode;
        private readonly ActivationFocusNode _activationFocusNode;
        private readonly PanNode _panNode;
        private readonly EyePositionDataNode _eyePositionDataNode;
        private readonly InteractorsWithEyePositionNode _interactorsWithEyePositionNode;
        private readonly GazeTrackingDataNode _gazeTrackingDataNode;
        private readonly PresenceDataNode _presenceDataNode;
        private readonly InteractorsWithGazeDataDiagnosticsNode _interactorsWithGazeDataDiagnostics;
        private readonly UnfilteredGazePointDataGatedByModeNode _unfilteredGazeGateNode;
        private readonly InternalCommandNode _internalCommandNode;
        private readonly CommandNode _commandNode;
        private readonly InputNode _inputNode;
        private readonly AutoPanModeNode _autoPanModeNode;
        private readonly AggregatingModeNode _aggregatingModeNode;
        private readonly ZoomNode _zoomNode;
        private readonly StatisticsNode _statisticsNode;

        /// <summary>
        /// Order matters here. Every director and node must exist before BuildGraph links them, and
        /// ModeProvider registers itself with the state manager as soon as it is constructed.
        /// </summary>
        public NodeGraph(IUiDispatcherProvider uiDispatcherProvider,
            IStateManager stateManager,
            ICommandManager commandManager,
            IClientManager clientManager,
            ITimestamper timestamper,
            IQueriedWindowIdsProvider queriedWindowIdsProvider,
            IEyeTrackingHostManager eyeTrackingHostManager,
            IRawDataModule rawDataModule,
            IRawPresenceDataModule rawPresenceDataModule,
            IRawHeadPoseDataModule rawHeadPoseDataModule,
            Func<Type, IInteractionAgent> interactorAgentResolver,
            EyeTrackingScreenManager screenManager,
            IRecordAndReplayManager recordAndReplayManager,
            IWorldInfoProvider worldInfoProvider)
        {
            _timestamper = timestamper;
            // A single visualizer is shared by the lightly filtered, heavily filtered and raw
            // visualization nodes.
            var eyeDataVisualizer = new EyeDataVisualizer(uiDispatcherProvider, screenManager, recordAndReplayManager, stateManager);

            // The resolver is queried by type. The world agent goes to most directors, the
            // querying and snapshot nodes and BuildGraph, while the global agent is passed only to
            // the global interactors node.
            IInteractionAgent worldInteractorAgent = interactorAgentResolver(typeof(WorldManager));
            IInteractionAgent globalInteractorAgent = interactorAgentResolver(typeof(GlobalInteractorCache));

            _rawGazeDataDirector = new RawGazeDataDirector(worldInteractorAgent);
            _headPoseDataDirector = new HeadPoseDataDirector(worldInteractorAgent);
            _gazeAwareDirector = new GazeAwareDirector(worldInteractorAgent);
            _activationDirector = new ActivationDirector(worldInteractorAgent, stateManager, worldInfoProvider);
            _panDirector = new PanDirector(worldInteractorAgent);
            _zoomDirector = new ZoomDirector(worldInteractorAgent);
            _eyePositionDataDirector = new EyePositionDataDirector(worldInteractorAgent);
            _gazeTrackingDataDirector = new GazeTrackingDataDirector(stateManager);
            _presenceDataDirector = new PresenceDataDirector(stateManager);
            _candidatesDirector = new CandidatesDirector();
            _gazeDataDiagnosticsDirector = new GazeDataDiagnosticsDirector(worldInteractorAgent);
            _actionDataDirector = new FailedActionDataDirector(stateManager);

            // Input nodes //
            _keyboardCommandInputNode = new KeyboardCommandInputNode(commandManager, true);
            _inputNode = new InputNode(true);
            _autoPanModeNode = new AutoPanModeNode(stateManager, timestamper, true);
            _aggregatingModeNode = new AggregatingModeNode(true);

            _modeProvider = new ModeProvider(stateManager);

            _internalCommandNode = new InternalCommandNode(stateManager, recordAndReplayManager);
            _rawGazeDataNode = new RawGazeDataNode(rawDataModule, timestamper);
            _rawGazeDataGateNode = new RawGazeDataGateNode(false);
            _rawHeadPoseDataNode = new RawHeadPoseDataNode(rawHeadPoseDataModule, timestamper);
            _interactorsWithHeadPoseNode = new InteractorsWithHeadPoseNode(false);
            _rawPresenceDataNode = new RawPresenceDataNode(rawPresenceDataModule, timestamper);
            _unfilteredGazeDataNode = new UnfilteredGazeDataNode(true);
            _lightlyFilteredGazeDataNode =
                new LightlyFilteredGazeDataNode(eyeDataVisualizer, stateManager, true);
            _heavilyFilteredGazeDataNode =
                new HeavilyFilteredGazeDataNode(eyeDataVisualizer, stateManager, true);
            _internalGazeDataNode = new InternalGazeDataNode(stateManager, timestamper, true);
            _fixationDataNode1 = new FixationDataSensitive(false, stateManager);
            _fixationDataNode2 = new FixationDataSlow(false, stateManager);
            _rawGazeDataVisualizationAndDiagnosticsNode =
                new RawGazeDataVisualizationAndDiagnosticsNode(eyeDataVisualizer, stateManager);

            _interactorQueryingNode = new InteractorQueryingNode(worldInteractorAgent);
            _interactorSnapshotProviderNode = new InteractorSnapshotProviderNode(worldInteractorAgent, true);
            _globalInteractorNode = new GlobalInteractorsNode2(globalInteractorAgent, true);

            _focusedInteractorSelectionNode =
                new FocusedInteractorSelectionNode(false, stateManager, timestamper);
            _focusedInteractorsNode = new FocusedInteractorsNode(true);
            _enterLeaveNode = new EnterLeaveNode(true);
            _gazeAwareNode = new GazeAwareNode(false);
            _activationFocusNode = new ActivationFocusNode();
            _panNode = new PanNode(stateManager, timestamper, false);
            _zoomNode = new ZoomNode(false);
            _eyePositionDataNode = new EyePositionDataNode(false);
            _interactorsWithEyePositionNode = new InteractorsWithEyePositionNode(false);
            _gazeTrackingDataNode = new GazeTrackingDataNode(timestamper, stateManager, true);
            _presenceDataNode = new PresenceDataNode(timestamper, stateManager, true);
            _gazeDataDiagnosticsNode = new GazeDataDiagnosticsNode();
            _interactorsWithGazeDataDiagnostics = new InteractorsWithGazeDataDiagnosticsNode(false);
            _commandNode = new CommandNode(commandManager, timestamper, false);
            _statisticsNode = new StatisticsNode(stateManager, timestamper);
            _unfilteredGazeGateNode =
                new UnfilteredGazePointDataGatedByModeNode(GazePointDataMode.Unfiltered, false);

            // These three directors are registered here. ModeProvider registers itself inside its
            // own constructor instead.
            stateManager.AddProvider(_gazeTrackingDataDirector);
            stateManager.AddProvider(_presenceDataDirector);
            stateManager.AddProvider(_candidatesDirector);

            // The per-mode gates and directors are created inside BuildGraph, so their
            // dictionaries stay empty until this call returns.
            BuildGraph(worldInteractorAgent);
        }

        /// <summary>
        /// The interactor-related consumers start switched off and stay off until a later
        /// UpdateInteractorRelatedWantsData(true). The data-stream directors start switched on, and
        /// the two diagnostics consumers follow enableDiagnostics.
        /// </summary>
        public void Start(bool enableDiagnostics)
        {
            UpdateInteractorRelatedWantsData(false);
            _actionDataDirector.WantsData = true;
           _presenceDataDirector.WantsData = true;
            _eyePositionDataDirector.WantsData = true;
            _rawGazeDataDirector.WantsData = true;
            _headPoseDataDirector.WantsData = true;

            // Reaches every gaze point director built in BuildGraph, including Unfiltered, since
            // none of them has its own field.
            foreach (GazePointDataDirector gpdd in _gazePointDataDirectors.Values)
            {
                gpdd.WantsData = true;
            }
            // Reaches both fixation directors created by SetFixationDataNode.
            foreach (FixationDataDirector fdd in _fixationDataDirectors.Values)
            {
                fdd.WantsData = true;
            }

            // ModeProvider must want data for the aggregated mode to be published as state.
            _modeProvider.WantsData = true;
            
            _gazeTrackingDataDirector.WantsData = true;
            _rawGazeDataVisualizationAndDiagnosticsNode.WantsData = enableDiagnostics;
            _gazeDataDiagnosticsDirector.WantsData = enableDiagnostics;

            // This runs after the wants flags are set. The timestamped PanningEnd command goes
            // straight into the input node, so it flows on to the aggregating mode, auto-pan and
            // pan nodes linked from the input node in BuildGraph.
            _inputNode.OnDataReceived2(
                new TimestampedInteractionModeCommand(_timestamper.GetTimestampMs(),
                    InteractionModeCommand.Create(ActionType.PanningEnd)));
        }

        /// <summary>
        /// Switches the consumers that need interactors as one group. The focused interactor
        /// selection node is controlled through ProcessData rather than WantsData. Start calls this
        /// with false.
        /// </summary>
        public void UpdateInteractorRelatedWantsData(bool wantsData)
        {
            _gazeAwareDirector.WantsData = wantsData;
            _activationDirector.WantsData = wantsData;
            _panDirector.WantsData = wantsData;
            _zoomDirector.WantsData = wantsData;
            _candidatesDirector.WantsData = wantsData;
            _interactorQueryingNode.WantsData = wantsData;
            _focusedInteractorSelectionNode.ProcessData = wantsData;
        }

        /// <summary>
        /// Directors go first, then ModeProvider and the input and mode nodes, then the remaining
        /// nodes. The per-mode gates and directors are reached through their dictionaries, because
        /// those dictionaries hold the only references to them.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _rawGazeDataDirector?.Dispose();
            _headPoseDataDirector?.Dispose();
            _gazeAwareDirector?.Dispose();
            _gazeDataDiagnosticsDirector?.Dispose();
            _activationDirector?.Dispose();
            _panDirector?.Dispose();
            _actionDataDirector?.Dispose();
            _eyePositionDataDirector?.Dispose();
            _gazeTrackingDataDirector?.Dispose();
            _presenceDataDirector?.Dispose();
            _candidatesDirector?.Dispose();
            _zoomDirector?.Dispose();

            // These dictionaries are the only owners of the per-mode directors built in BuildGraph
            // and SetFixationDataNode.
            foreach (var node in _gazePointDataDirectors.Values)
            {
                node.Dispose();
            }

            foreach (var node in _fixationDataDirectors.Values)
            {
                node.Dispose();
            }

            _modeProvider?.Dispose();

            _keyboardCommandInputNode?.Dispose();
            _inputNode?.Dispose();
            _autoPanModeNode?.Dispose();
            _aggregatingModeNode?.Dispose();

            _modeProvider?.Dispose();

            // Single-instance nodes with their own fields are released one by one. Nodes that
            // could still be null after a failed construction are skipped by the ?. operator.
            _internalCommandNode?.Dispose();
            _rawGazeDataNode?.Dispose();
            _rawGazeDataGateNode?.Dispose();
            _rawHeadPoseDataNode?.Dispose();
            _interactorsWithHeadPoseNode?.Dispose();
            _rawPresenceDataNode?.Dispose();
            _unfilteredGazeDataNode?.Dispose();
            _lightlyFilteredGazeDataNode?.Dispose();
            _heavilyFilteredGazeDataNode?.Dispose();
            _internalGazeDataNode?.Dispose();
            _fixationDataNode1?.Dispose();
            _fixationDataNode2?.Dispose();
            _rawGazeDataVisualizationAndDiagnosticsNode?.Dispose();
            _interactorQueryingNode?.Dispose();
            _interactorSnapshotProviderNode?.Dispose();
            _globalInteractorNode?.Dispose();
            _focusedInteractorSelectionNode?.Dispose();
            _focusedInteractorsNode?.Dispose();
            _enterLeaveNode?.Dispose();
            _gazeAwareNode?.Dispose();
            _activationFocusNode?.Dispose();
            _panNode?.Dispose();
            _zoomNode?.Dispose();
            _eyePositionDataNode?.Dispose();
            _interactorsWithEyePositionNode?.Dispose();
            _gazeTrackingDataNode?.Dispose();
            _presenceDataNode?.Dispose();
            _gazeDataDiagnosticsNode?.Dispose();
            _interactorsWithGazeDataDiagnostics?.Dispose();
            _commandNode?.Dispose();
            _statisticsNode?.Dispose();
            _unfilteredGazeGateNode?.Dispose();

            // The per-mode gate nodes are disposed last, after all the nodes that link into them.
            foreach (var node in _filteredGazePointDataNodes.Values)
            {
                node.Dispose();
            }

            foreach (var node in _fixationDataNodes.Values)
            {
                node.Dispose();
            }
        }

        /// <summary>
        /// Most gated paths here share one shape. A three-input node takes focused interactors on
        /// Target1, global interactors on Target2 and a data source on Target3, then forwards its
        /// output to a director.
        /// </summary>
        private void BuildGraph(IInteractionAgent interactionAgent)
        {
            GazePointDataMode[] filteredDataGazePointModes = { GazePointDataMode.LightlyFiltered };
            INodeSource<TimestampedVector2Package>[] sources = { _lightlyFilteredGazeDataNode, _heavilyFilteredGazeDataNode };
            // Multiple pairs entries from the mode array with the source nodes and calls the
            // lambda for each pair. Each call creates one gate and one director, stores both under
            // that mode, and links the gate to its director.
            filteredDataGazePointModes.Multiple(sources, (gazePointDataMode, gazeDataSourceNode) =>
            {
                var filteredGazePointDataGatedByMode = new FilteredGazePointDataGatedByModeNode(gazePointDataMode, false);
                _filteredGazePointDataNodes.Add(gazePointDataMode, filteredGazePointDataGatedByMode);

                var gazePointDataDirector = new GazePointDataDirector(interactionAgent, gazePointDataMode);

                _focusedInteractorsNode.LinkTo(filteredGazePointDataGatedByMode.Target1);
                _globalInteractorNode.LinkTo(filteredGazePointDataGatedByMode.Target2);
                gazeDataSourceNode.LinkTo(filteredGazePointDataGatedByMode.Target3);

                filteredGazePointDataGatedByMode.LinkTo(gazePointDataDirector);

                _gazePointDataDirectors.Add(gazePointDataMode, gazePointDataDirector);
            });

            // Unfiltered gaze uses the gate node that already has a field instead of a dictionary
            // gate. Its director still goes into _gazePointDataDirectors so that Start and
            // disposal reach it.
            var unfilteredGazePointDataDirector = new GazePointDataDirector(interactionAgent, GazePointDataMode.Unfiltered);

            _focusedInteractorsNode.LinkTo(_unfilteredGazeGateNode.Target1);
            _globalInteractorNode.LinkTo(_unfilteredGazeGateNode.Target2);
            _unfilteredGazeDataNode.LinkTo(_unfilteredGazeGateNode.Target3);

            _unfilteredGazeGateNode.LinkTo(unfilteredGazePointDataDirector);


            _gazePointDataDirectors.Add(GazePointDataMode.Unfiltered, unfilteredGazePointDataDirector);

            // Each fixation node's Mode becomes the key for its gate and director.
            SetFixationDataNode(interactionAgent, _fixationDataNode1);
            SetFixationDataNode(interactionAgent, _fixationDataNode2);

            // Raw gaze, eye position, head pose and diagnostics data each get the same three-input
            // gate shape before reaching their director.
            _focusedInteractorsNode.LinkTo(_rawGazeDataGateNode.Target1);
            _globalInteractorNode.LinkTo(_rawGazeDataGateNode.Target2);
            _rawGazeDataNode.LinkTo(_rawGazeDataGateNode.Target3);
            _rawGazeDataGateNode.LinkTo(_rawGazeDataDirector);

            _focusedInteractorsNode.LinkTo(_interactorsWithEyePositionNode.Target1);
            _globalInteractorNode.LinkTo(_interactorsWithEyePositionNode.Target2);
            _eyePositionDataNode.LinkTo(_interactorsWithEyePositionNode.Target3);
            _interactorsWithEyePositionNode.LinkTo(_eyePositionDataDirector);

            _focusedInteractorsNode.LinkTo(_interactorsWithHeadPoseNode.Target1);
            _globalInteractorNode.LinkTo(_interactorsWithHeadPoseNode.Target2);
            _rawHeadPoseDataNode.LinkTo(_interactorsWithHeadPoseNode.Target3);
            _interactorsWithHeadPoseNode.LinkTo(_headPoseDataDirector);

            _focusedInteractorsNode.LinkTo(_interactorsWithGazeDataDiagnostics.Target1);
            _globalInteractorNode.LinkTo(_interactorsWithGazeDataDiagnostics.Target2);
            _gazeDataDiagnosticsNode.LinkTo(_interactorsWithGazeDataDiagnostics.Target3);
            _interactorsWithGazeDataDiagnostics.LinkTo(_gazeDataDiagnosticsDirector);

            // Keyboard commands and CommandNode output merge in the input node on separate
            // targets.
            _keyboardCommandInputNode.LinkTo(_inputNode.Target1);
            _commandNode.LinkTo(_inputNode.Target2);

            // The input node drives both the aggregating mode node and the auto-pan node. The
            // auto-pan node also feeds the aggregating mode node and the pan director's second
            // target.
            _inputNode.LinkTo(_aggregatingModeNode);
            _inputNode.LinkTo(_autoPanModeNode.Target1);
            _autoPanModeNode.LinkTo(_aggregatingModeNode);
            _autoPanModeNode.LinkTo(_panDirector.Target2);

            // The aggregated mode fans out to selection, activation, pan, zoom and ModeProvider,
            // and ModeProvider publishes it to the state manager.
            _aggregatingModeNode.LinkTo(_focusedInteractorSelectionNode.Target3);
            _aggregatingModeNode.LinkTo(_activationFocusNode.Target2);
            _aggregatingModeNode.LinkTo(_panNode.Target3);
            _aggregatingModeNode.LinkTo(_zoomNode.Target3);
            _aggregatingModeNode.LinkTo(_modeProvider);

            // The pan node receives commands both directly from the input node and through
            // auto-pan, on the same Target4.
            _inputNode.LinkTo(_panNode.Target4);
            _autoPanModeNode.LinkTo(_panNode.Target4);

            // This forms a loop. The pan node's control output returns to the aggregating mode
            // node, which in turn feeds the pan node's Target3.
            _panNode.ControlSource.LinkTo(_aggregatingModeNode);
            // Missed pan, activation and zoom outputs all converge on the failed action director.
            _panNode.PanMissedSource.LinkTo(_actionDataDirector);

            // Raw gaze is the root of nearly every data path: the filters, fixation, diagnostics,
            // eye position, tracking, presence, selection and statistics nodes all start from it.
            _rawGazeDataNode.LinkTo(_lightlyFilteredGazeDataNode);
            _rawGazeDataNode.LinkTo(_unfilteredGazeDataNode);
            _rawGazeDataNode.LinkTo(_heavilyFilteredGazeDataNode);
            _rawGazeDataNode.LinkTo(_fixationDataNode1);
            _rawGazeDataNode.LinkTo(_fixationDataNode2);
            _rawGazeDataNode.LinkTo(_rawGazeDataVisualizationAndDiagnosticsNode);
            _rawGazeDataNode.LinkTo(_gazeDataDiagnosticsNode);
            _rawGazeDataNode.LinkTo(_eyePositionDataNode);
            _rawGazeDataNode.LinkTo(_gazeTrackingDataNode);
            _rawGazeDataNode.LinkTo(_presenceDataNode.Target1);
            _rawGazeDataNode.LinkTo(_focusedInteractorSelectionNode.Target4);
            _rawGazeDataNode.LinkTo(_statisticsNode.Target1);

            // Presence combines raw gaze on Target1 with raw presence data on Target2.
            _rawPresenceDataNode.LinkTo(_presenceDataNode.Target2);

            // Only the lightly filtered stream feeds the internal gaze node. That node drives
            // interactor querying, snapshots, selection, pan and zoom.
            _lightlyFilteredGazeDataNode.LinkTo(_internalGazeDataNode);
            _internalGazeDataNode.LinkTo(_interactorQueryingNode);
            _internalGazeDataNode.LinkTo(_interactorSnapshotProviderNode);
            _internalGazeDataNode.LinkTo(_focusedInteractorSelectionNode.Target2);
            _internalGazeDataNode.LinkTo(_panNode.Target1);
            _internalGazeDataNode.LinkTo(_zoomNode.Target1);

            // The selection chain starts here. Snapshots and internal gaze enter the selection
            // node, and its result becomes the focused interactors.
            _interactorSnapshotProviderNode.LinkTo(_focusedInteractorSelectionNode.Target1);

            _focusedInteractorSelectionNode.LinkTo(_focusedInteractorsNode);
            // The focused interactors fan out to auto-pan, enter/leave, activation, pan, zoom and
            // candidates, in addition to every gate's Target1 linked above.
            _focusedInteractorsNode.LinkTo(_autoPanModeNode.Target2);
            _focusedInteractorsNode.LinkTo(_enterLeaveNode);
            _focusedInteractorsNode.LinkTo(_activationFocusNode.Target1);
            _focusedInteractorsNode.LinkTo(_panNode.Target2);
            _focusedInteractorsNode.LinkTo(_zoomNode.Target2);
            _focusedInteractorsNode.LinkTo(_candidatesDirector);
            // Enter/leave changes pass through the gaze-aware node before reaching its director.
            _enterLeaveNode.LinkTo(_gazeAwareNode);
            _gazeAwareNode.LinkTo(_gazeAwareDirector);

            _activationFocusNode.LinkTo(_activationDirector.Target1);
            _activationDirector.ActivationMissedSource.LinkTo(_actionDataDirector);

            _panNode.LinkTo(_panDirector.Target1);

            _zoomNode.LinkTo(_zoomDirector.Target1);
            _zoomNode.ZoomMissedSource.LinkTo(_actionDataDirector);

            _gazeTrackingDataNode.LinkTo(_gazeTrackingDataDirector);

            // Presence data reaches activation, zoom, pan, the presence director and statistics.
            _presenceDataNode.LinkTo(_activationDirector.Target2);
            _presenceDataNode.LinkTo(_zoomNode.Target4);
            _presenceDataNode.LinkTo(_panNode.Target5);
            _presenceDataNode.LinkTo(_presenceDataDirector);
            _presenceDataNode.LinkTo(_statisticsNode.Target2);
        }

        /// <summary>
        /// Builds the same gated shape as the gaze point paths for one fixation source, keyed by
        /// the source node's Mode. Both dictionaries use Add, so a second source with an equal Mode
        /// throws ArgumentException after its links have already been made.
        /// </summary>
        private void SetFixationDataNode(IInteractionAgent interactionAgent,
            FixationDataNodeBase fixationDataSourceNode)
        {
            FixationDataMode fixationDataMode = fixationDataSourceNode.Mode;
            var fixationDataGatedByMode = new FixationDataGatedByModeNode(fixationDataMode, false);
            var fixationDataDirector = new FixationDataDirector(interactionAgent, fixationDataMode);

            _focusedInteractorsNode.LinkTo(fixationDataGatedByMode.Target1);
            _globalInteractorNode.LinkTo(fixationDataGatedByMode.Target2);
            fixationDataSourceNode.LinkTo(fixationDataGatedByMode.Target3);

            fixationDataGatedByMode.LinkTo(fixationDataDirector);

            _fixationDataNodes.Add(fixationDataMode, fixationDataGatedByMode);
            _fixationDataDirectors.Add(fixationDataMode, fixationDataDirector);
        }
    }
}
