/*
 * Brokers snapshots, queries, events and state between one connected client and the interaction
 * framework, changing coordinates and client-scoped state paths in both directions.
 * DispatchCommand routes incoming commands. A snapshot is optionally validated, converted to
 * server coordinates, prefixed with the client id, stored in the cleanup helper and handed to the
 * subclass. State commands rewrite paths rooted at "client" by adding a "{ClientId}" root, and
 * remove that root again on the way back. Queries and events go the other way: one of the space
 * changers converts them to client coordinates before the subclass handles them, and some SetState
 * paths are handled locally to switch snapshot validation or replace a space changer.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Brokering.Communication;
using Tobii.EyeX.Brokering.Serializers;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.Server.Common;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Brokering.Agents;

/// <summary>
/// Base class for client agents. <seealso cref="ClientAgentBase" />
/// </summary>
public abstract class ClientAgentBase : Client, IInteractionAgent
{
    /// <summary>
    /// State path that SetState handles locally. A true value under the leaf below turns snapshot
    /// validation off, and the request is never forwarded to the state host.
    /// </summary>
    private const string SkipSnapshotValidationState = "client.internal.performance.skipSnapshotValidation";

    private const string SkipSnapshotValidationStateLeaf = "skipSnapshotValidation";

    /// <summary>
    /// When SetState targets this exact path, the client id is written into the payload before the
    /// state is stored.
    /// </summary>
    private const string NeedsTrackingState = "signal.internal.needsTracking";

    /// <summary>
    /// SetState handles this exact path locally by replacing the global or the local space changer.
    /// </summary>
    private const string SetCoordinateSpacePropertyPath = "client.signal.setCoordinateSpace";

    /// <summary>
    /// Owns the observed-state subscription. DisposeManagedResources unsubscribes from it and
    /// disposes it.
    /// </summary>
    private readonly IClientStateHost _clientStateHost;

    /// <summary>The _cleanup helper.</summary>
    protected readonly ClientAgentCleanupHelper _cleanupHelper;

    /// <summary>
    /// Gets or sets a value indicating whether should validate snapshots.
    /// </summary>
    /// <value>
    /// The should validate snapshots.
    /// </value>
    protected bool ShouldValidateSnapshots { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether needs tracking.
    /// </summary>
    /// <value>
    /// The needs tracking.
    /// </value>
    public bool NeedsTracking { get; set; }

    /// <summary>
    /// Space changer installed when a setCoordinateSpace request asks for the "default" type.
    /// </summary>
    public ISpaceChanger DefaultSpaceChanger { get; set; }

    /// <summary>
    /// Used for events on interactors that the cleanup helper reports as global, and for state
    /// conversions whose space is "global" or not given.
    /// </summary>
    internal ISpaceChanger GlobalSpaceChanger { get; set; }

    /// <summary>
    /// Used for query bounds, for converting snapshots to server coordinates, for events on
    /// non-global interactors and for state conversions with a non-global space.
    /// </summary>
    internal ISpaceChanger QuerySnapshotLocalSpaceChanger { get; set; }

    /// <summary>
    /// Gets the client state host.
    /// </summary>
    /// <value>
    /// The client state host.
    /// </value>
    public IClientStateHost ClientStateHost => _clientStateHost;

    /// <inheritdoc />
    public event EventHandler<InteractorsUpdatedEventArgs>? InteractorsUpdated;

    /// <inheritdoc />
    public event EventHandler<AgentEnabledEventArgs>? AgentEnabled;

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientAgentBase" /> class.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="serializer">The serializer.</param>
    /// <param name="commandManager">The client command manager.</param>
    /// <param name="stateManager">The client state manager.</param>
    protected ClientAgentBase(
        IClientConnection connection,
        IMessageSerializer serializer,
        ICommandManager commandManager,
        IStateManager stateManager,
        ITimestamper timestamper,
        ISpaceChanger defaultSpaceChanger)
        : base(connection, serializer, commandManager, stateManager, timestamper)
    {
        // All three changers start as the same instance until a setCoordinateSpace request
        // replaces one of them.
        DefaultSpaceChanger = defaultSpaceChanger;
        QuerySnapshotLocalSpaceChanger = defaultSpaceChanger;
        GlobalSpaceChanger = defaultSpaceChanger;
        NeedsTracking = true;
        ShouldValidateSnapshots = true;
        // The cleanup helper calls back into OnInteractorsUpdated, which raises
        // InteractorsUpdated.
        _cleanupHelper = new ClientAgentCleanupHelper(OnInteractorsUpdated);

        _clientStateHost = new ClientStatesHost(stateManager);
        // Observed state changes arrive here and are forwarded to the client as StateChanged
        // notifications.
        _clientStateHost.ObservedStateChanged += StateOnChanged;
    }

    /// <summary>
    /// Dispatches the command.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <returns></returns>
    protected override async Task<AsyncData> DispatchCommand(Command command)
    {
        // Stays null for StartObserveState and for a successful StopObserveState, so those
        // commands return no data.
        AsyncData responseData = null;
        IPropertyBag data = command.Data;

        switch (command.CommandType)
        {
            case CommandType.CreateSnapshot:
                responseData = HandleSnapshot(data);
                break;

            case CommandType.GetProcessIds:
                responseData = await GetProcessIds();
                break;

            case CommandType.GetState:
                responseData = await GetState(data);
                break;

            case CommandType.SetState:
                responseData = await SetState(data);
                break;

            case CommandType.StartObserveState:
                var stateToObserve = new PropertyPath(data.GetValue<string>("StatePath"));
                // A path rooted at "client", such as "client.foo" with ClientId "42", gets the
                // root "{42}" added, so each client observes its own subtree. Other roots are
                // observed as given.
                var stateToObserveAdjusted = stateToObserve.Root().Path == "client"
                    ? stateToObserve.AddRoot($"{{{ClientId}}}")
                    : stateToObserve;
                _clientStateHost.ObservePath(stateToObserveAdjusted);
                break;

            case CommandType.StopObserveState:
                var stateToStopObservering = new PropertyPath(data.GetValue<string>("StatePath"));
                var stateToStopObserveringAdjusted = stateToStopObservering.Root().Path == "client"
                    ? stateToStopObservering.AddRoot($"{{{ClientId}}}")
                    : stateToStopObservering;
                // If the host does not report the path as stopped, the answer is InvalidParameter;
                // otherwise no data is returned.
                if (!_clientStateHost.StopObservePath(stateToStopObserveringAdjusted))
                {
                    responseData = AsyncData.Create(null, ResultCode.InvalidParameter);
                }

                break;

            default:
                // Command types not listed here are handled by the base client.
                responseData = await base.DispatchCommand(command);
                break;
        }

        return responseData;
    }

    public void HandleQuery(IQuery query)
    {
        try
        {
            // The bounds are converted in place with the local space changer before the subclass
            // sees the query.
            ConvertToClientCoordinates(query);
            HandleQueryCore(query);
        }
        catch (InvalidQueryException)
        {
            // Rethrown unchanged so that it is not wrapped twice. Any other exception is wrapped
            // together with the query that caused it.
            throw;
        }
        catch (Exception e)
        {
            throw new InvalidQueryException(query, e);
        }
    }

    protected virtual void ConvertToClientCoordinates(IQuery query)
    {
        // Only concrete Query instances are converted. Other IQuery implementations reach the
        // subclass unchanged.
        if (query is not Query realQuery)
            return;

        realQuery.Bounds.ConvertToClientCoordinates(QuerySnapshotLocalSpaceChanger);
    }

    /// <summary>
    /// Event handler for the interactions handling query
    /// </summary>
    /// <param name="query"></param>
    protected abstract void HandleQueryCore(IQuery query);

    public void HandleEvent(IInteractionEvent @event)
    {
        try
        {
            HandleEventCore(@event);
        }
        catch (InvalidEventException)
        {
            // Rethrown unchanged. Any other exception is wrapped together with the event.
            throw;
        }
        catch (Exception e)
        {
            throw new InvalidEventException(@event, e);
        }
    }

    protected void HandleEventCore(IInteractionEvent @event)
    {
        // Runs before the prefix is removed, so the cleanup helper looks up the prefixed
        // interactor id, which is the form in which snapshots were stored.
        ConvertToClientCoordinates(@event);

        // The prefix taken from the interactor id is passed to the subclass as the client id,
        // together with the event whose prefix has been removed.
        var clientId = ClientPrefixHelper.GetPrefix(@event.InteractorId);
        var interactionEvent = ClientPrefixHelper.RemovePrefixFromInteractorId(@event);
        HandleEventCore(clientId, interactionEvent);
    }

    protected virtual void ConvertToClientCoordinates(IInteractionEvent @event)
    {
        if (@event is not InteractionEvent realEvent)
            return;

        // The changer depends on whether the interactor was stored as global.
        realEvent.ConvertToClientCoordinates(_cleanupHelper.IsGlobalInteracor(@event.InteractorId)
            ? GlobalSpaceChanger
            : QuerySnapshotLocalSpaceChanger);
    }

    /// <summary>
    /// Event handler for interaction event
    /// </summary>
    /// <param name="clientId">clientId </param>
    /// <param name="event"></param>
    protected abstract void HandleEventCore(string clientId, IInteractionEvent @event);

    /// <summary>
    /// Builds a snapshot from the command data and hands it on. Failures in these steps are caught
    /// and answered with ResultCode.InvalidSnapshot and the exception message under "ErrorMessage".
    /// </summary>
    public AsyncData HandleSnapshot(IPropertyBag data)
    {
        AsyncData responseData;
        try
        {
            //Create a snapshot from propertybag
            var snapshot = Snapshot.Create(data);

            //Validate snapshot
            if (ShouldValidateSnapshots)
            {
                // Skipped after the skipSnapshotValidation state has been set to true.
                ValidateSnapshot(snapshot);
            }

            // Conversion comes before prefixing and storing, so the stored snapshot and the
            // subclass both see server coordinates.
            snapshot.ConvertToServerCoordinates(QuerySnapshotLocalSpaceChanger);

            //Ensure prefixes for clientId to interactors, windows and windowIds
            ClientPrefixHelper.AddPrefixToInteractors(snapshot, ClientId);
            // Window ids get the same client prefix as interactors, so ids from different clients
            // are kept apart.
            ClientPrefixHelper.AddPrefixToWindowIds(snapshot, ClientId);
            ClientPrefixHelper.AddPrefixToNonAuthorativeWindowIds(snapshot, ClientId);

            // Stored before the subclass handles the snapshot. The same helper later answers
            // whether an event's interactor is global.
            _cleanupHelper.Store(snapshot);
            responseData = HandleSnapshotCore(snapshot);
        }
        catch (InvalidSnapshotException e)
        {
            var pb = new PropertyBagBuilder();
            pb.Add("ErrorMessage", e.Message);

            responseData = AsyncData.Create(pb.Build(), ResultCode.InvalidSnapshot);

            // Both catch blocks build the same response; only the log message differs.
            this.LogWarning("Invalid snapshot", e);
        }
        catch (Exception e)
        {
            var pb = new PropertyBagBuilder();
            pb.Add("ErrorMessage", e.Message);

            responseData = AsyncData.Create(pb.Build(), ResultCode.InvalidSnapshot);

            // Same response as for an invalid snapshot, so the client sees
            // ResultCode.InvalidSnapshot for any failure.
            this.LogWarning("Failed to dispatch snapshot", e);
        }

        return responseData;
    }

    /// <summary>
    /// Event handler for dispatching snapshot events
    /// </summary>
    /// <param name="snapshot"></param>
    protected abstract AsyncData HandleSnapshotCore(Snapshot snapshot);

    protected virtual void ValidateSnapshot(Snapshot snapshot)
    {
        snapshot.Validate();
    }

    /// <summary>
    /// Raised when observed data has changed.
    /// </summary>
    /// <param name="args">The <see cref="StateChangedEventArgs"/> instance containing the event data.</param>
    private void StateOnChanged(object? sender, StateChangedEventArgs args)
    {
        // A failure is only logged at info level, so it does not propagate into the state host
        // that raised the change.
        try
        {
            HandleStateChanged(args.StateBag);
        }
        catch
        {
            this.LogInfo("Failed to send state change to client");
        }
    }

    /// <summary>
    /// Called when observed data has changed.
    /// </summary>
    /// <param name="stateBag">The state.</param>
    private void HandleStateChanged(IStateBag stateBag)
    {
        // A path that starts with "{" carries an added client-id root, which is dropped so that
        // the client sees the path it asked for. For example, "{42}.client.foo" becomes
        // "client.foo".
        bool clientAdjusted = stateBag.RepresentsNode.Path.StartsWith("{");
        IStateBag state = stateBag;
        if (clientAdjusted)
        {
            state = new StateBag(stateBag.RepresentsNode.DropRoot(), stateBag.Data);
        }

        // The root is dropped first, then coordinates are converted, and only then is the state
        // turned into a notification.
        state = ConvertToClientCoordinates(state);
        IPropertyBag propertyBag = state.ConvertToPropertyBag();
        SendNotification(NotificationType.StateChanged, propertyBag);
    }

    private async Task<AsyncData> GetState(IPropertyBag commandData)
    {
        // Reads one state with the same client rooting as observation and answers
        // ResultCode.NotFound when the host returns null.
        var statePath = new PropertyPath(commandData.GetValue<string>("StatePath"));
        bool clientAdjusted = statePath.Root().Path == "client";
        PropertyPath statePathAdjusted = clientAdjusted ? statePath.AddRoot($"{{{ClientId}}}") : statePath;
        IStateBag state = await _clientStateHost.GetState(statePathAdjusted).ConfigureAwait(false);

        if (state == null)
        {
            return AsyncData.Create(null, ResultCode.NotFound);
        }

        if (clientAdjusted)
        {
            // The added root is dropped again, so the client gets back the path it asked for.
            state = new StateBag(state.RepresentsNode.DropRoot(), state.Data);
        }

        state = ConvertToClientCoordinates(state);
        return AsyncData.Create(state.ConvertToPropertyBag(), InteractionObjectType.State, ResultCode.OK);
    }

    private async Task<AsyncData> SetState(IPropertyBag data)
    {
        // A request is answered OK only when the payload carries the leaf's property and the path
        // exists. Paths with a "default" leaf or a "signal" root are not checked for existence.
        AsyncData responseData = null;
        var statePath = new PropertyPath(data.GetValue<string>("StatePath"));

        if (InterceptSkipSnapshotValidationStateChanged(statePath, data))
        {
            // A null result means there is no response data and nothing is sent to the state host.
            return null; //Handled locally, don't send to server.
        }

        if (InterceptSetSpace(statePath, data))
        {
            return null;
        }

        // Modifies the incoming data in place, so the stored state includes the client id.
        TransformNeedsTrackingStateChanged(statePath, data);

        bool clientAdjusted = statePath.Root().Path == "client";
        PropertyPath statePathAdjusted = clientAdjusted ? statePath.AddRoot($"{{{ClientId}}}") : statePath;

        //here we remove the reset part of the statepath to make nested state bags work
        //so that we are checking if the 'path' exists and not 'path.reset'
        PropertyPath withoutResetStatePath = new PropertyPath(statePathAdjusted.Path);
        // realStatePath keeps the full adjusted path, including any "reset" leaf, and is the path
        // that gets set. withoutResetStatePath is used only for the existence check.
        PropertyPath realStatePath = new PropertyPath(statePathAdjusted.Path);

        //Support only client nested state data.
        var stateData = data.GetValue<IPropertyBag>("Data");
        // The leaf is read before "reset" is dropped, so for "client.foo.reset" the Data bag must
        // contain a "reset" property.
        var correctData = stateData.TryGetProperty(withoutResetStatePath.Leaf().Path, out var p1);

        bool check = true;
        if (withoutResetStatePath.Leaf().Path == "reset")
        {
            // The existence check then asks for the parent, such as "{42}.client.foo", because
            // "reset" itself is not a stored state.
            withoutResetStatePath = withoutResetStatePath.DropLeaf();
        }

        if (withoutResetStatePath.Leaf().Path == "default")
        {
            check = false;
        }

        // Client paths are rooted at "{ClientId}" by now, so this exemption applies only to
        // unprefixed "signal" paths.
        if (withoutResetStatePath.Root().Path == "signal")
        {
            check = false;
        }

        // When check is false, the host is not queried at all.
        var statePathExists = !check || await _clientStateHost.GetState(withoutResetStatePath).ConfigureAwait(false) != null;

        if (statePathExists && correctData)
        {
            // The whole Data bag is stored under the full path.
            var realSettableState = new StateBag(realStatePath, stateData);
            await _clientStateHost.SetState(realSettableState).ConfigureAwait(false);
            responseData = AsyncData.Create(null, ResultCode.OK);
        }
        else
        {
            responseData = AsyncData.Create(null, ResultCode.NotFound);
        }

        return responseData;
    }

    /// <summary>
    /// Conversion is driven by an optional "convert" child of the state. Without it, the state is
    /// returned unchanged; with it, a new bag is built without the "convert" entry.
    /// </summary>
    private IStateBag ConvertToClientCoordinates(IStateBag stateBag)
    {
        IPropertyBag convertState = stateBag.GetValueOrFallback<IPropertyBag>(stateBag.RepresentsNode.AddLeaf("convert"), null);

        if (convertState == null)
        {
            return stateBag;
        }
        
        // A missing or "global" space selects the global changer; any other value selects the
        // local one.
        var spaceChanger = convertState.GetValueOrFallback("space", "global") == "global" ? GlobalSpaceChanger : QuerySnapshotLocalSpaceChanger;

        // The two arrays are read as parallel by index. For example, fieldNames ["gaze"] with
        // conversionTypes ["Vector2ToPixelSpace"] converts the property "gaze" through
        // ToPixelSpace.
        string[]? fieldNames = convertState.GetValueOrFallback("fieldNames", Array.Empty<string>());
        string[]? conversionTypes = convertState.GetValueOrFallback("conversionTypes", Array.Empty<string>());
        var leaf = stateBag.RepresentsNode.Leaf().Path;
        var bag = new MutablePropertyBag();
        // The properties are read from the entry named after the path's leaf, the same level where
        // "convert" was found.
        var data = stateBag.Data.GetValue<IPropertyBag>(leaf);
        foreach (var property in data.GetProperties())
        {
            if (property.Name == "convert")
            {
                continue;
            }

            object value = property.Value;
            // Values that know how to convert themselves are converted in place, whatever
            // fieldNames lists.
            if (value is IClientSpaceConvertable convertableIClientSpace)
            {
                convertableIClientSpace.ConvertToClientCoordinates(spaceChanger);
                value = convertableIClientSpace;
            }
            else
            {
                var convertFieldIndex = fieldNames.IndexOfFirst(con => con == property.Name);
                if (convertFieldIndex >= 0 && conversionTypes[convertFieldIndex] == "Vector2ToPixelSpace")
                {
                    value = spaceChanger.ToPixelSpace((Vector2)value);
                }
            }

            // Properties that are not listed, or have another conversion type, are copied
            // unchanged with their original value type.
            bag.CreateProperty(property.Name, property.ValueType, value);
        }

        return StateBag.CreateForValue(stateBag.RepresentsNode, bag);
    }

    private bool InterceptSetSpace(PropertyPath statePath, IPropertyBag data)
    {
        if (!SetCoordinateSpacePropertyPath.Equals(statePath.Path))
        {
            return false;
        }
        //Support only client nested state data.
        var spaceData = data.GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("setCoordinateSpace");

        // A missing or "global" space replaces GlobalSpaceChanger; any other value replaces the
        // local changer.
        var globalSpace = spaceData.GetValueOrFallback("space", "global") == "global";

        ISpaceChanger spaceChanger;
        // A missing spaceChangerType counts as explicit, and so does any value other than "mm" or
        // "default".
        switch (spaceData.GetValueOrFallback("spaceChangerType", "explicit"))
        {
            case "mm": // NOSONAR
                spaceChanger = new PassThroughSpaceChanger();
                break;
            case "default":
                spaceChanger = DefaultSpaceChanger;
                break;
            default: // "explicit"
                // The rectangle comes from a nested "explicit" bag when there is one; otherwise X,
                // Y, Width and Height are read directly from the setCoordinateSpace bag.
                var rectData = spaceData.GetValueOrFallback<IPropertyBag>("explicit", (IPropertyBag)null);
                var rectangle = rectData == null ?
                    new Rectangle(
                        spaceData.GetValue<double>("X"),
                        spaceData.GetValue<double>("Y"),
                        spaceData.GetValue<double>("Width"),
                        spaceData.GetValue<double>("Height"))
                    : rectData.ToRectangle();
                // The new changer reads the display size through the state manager.
                spaceChanger = new ExplicitSpaceChanger(rectangle, StateManager);
                break;
        }

        if (globalSpace)
        {
            GlobalSpaceChanger = spaceChanger;
        }
        else
        {
            QuerySnapshotLocalSpaceChanger = spaceChanger;
        }

        return true;
    }

    private bool InterceptSkipSnapshotValidationStateChanged(PropertyPath statePath, IPropertyBag data)
    {
        var statePathString = statePath.Path;

        if (SkipSnapshotValidationState.Equals(statePathString))
        {
            //Support only our nested state data.
            var dataValue = data.GetValue<IPropertyBag>("Data").GetValue<bool>(SkipSnapshotValidationStateLeaf);
            // For example, true turns validation off and false turns it back on.
            ShouldValidateSnapshots = !dataValue;

            return true;
        }

        return false;
    }

    private void TransformNeedsTrackingStateChanged(PropertyPath statePath, IPropertyBag data)
    {
        var statePathString = statePath.Path;

        if (NeedsTrackingState.Equals(statePathString))
        {
            // If there is no Data property, nothing is changed, but the state is still forwarded.
            if (data.TryGetProperty("Data", out var dataProperty))
            {
                var dataInner = dataProperty.Value as IPropertyBag;
                dataInner.SetValue("clientId", ClientId);
            }
        }
    }

    protected virtual void OnInteractorsUpdated(ISnapshot snapshot)
    {
        InteractorsUpdated.RaiseSafe(this, new InteractorsUpdatedEventArgs(snapshot), e =>
            this.LogWarning("Interactors update failed", e));
    }

    /// <summary>
    ///     Called when [agent enabled].
    /// </summary>
    /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
    public virtual void OnAgentEnabled(bool isEnabled)
    {
        AgentEnabled.RaiseSafe(this, new AgentEnabledEventArgs(ClientId, isEnabled), e =>
            this.LogWarning("Agent enabled failed", e));
    }

    /// <summary>
    /// Non-internal by default; derived agents can override this.
    /// </summary>
    public virtual bool IsInternal()
    {
        return false;
    }

    private async Task<AsyncData> GetProcessIds()
    {
        // The "clientlist" state is read without client rooting or coordinate conversion.
        PropertyPath statePath = new PropertyPath("clientlist");
        IStateBag state = await _clientStateHost.GetState(statePath).ConfigureAwait(false);

        if (state == null)
        {
            return AsyncData.Create(null, ResultCode.NotFound);
        }
        
        return AsyncData.Create(state.ConvertToPropertyBag(), InteractionObjectType.State, ResultCode.OK);
    }

    protected override void DisposeManagedResources()
    {
        if (_clientStateHost != null)
        {
            // Unsubscribing before disposing stops further notifications from reaching this agent.
            _clientStateHost.ObservedStateChanged -= StateOnChanged;
            _clientStateHost.Dispose();
        }

        base.DisposeManagedResources();
    }
}
