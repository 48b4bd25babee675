/*
 * A client agent for one web connection that forwards queries, events and snapshots only while it
 * is active. Activity is switched by a SetVisibility request. DispatchRequest first handles
 * request types in the web range, numbered from 10000000. It then catches query handler
 * registration for web interactor bounds and defers it until a browser name is known, raising
 * QueryHandlerRequested once one is. Every other request goes to the base agent. Each change of
 * activity restores or disables global interactors and raises IsActiveChanged. A stored frame
 * rectangle is written into every snapshot handled while active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Brokering.Communication;
using Tobii.EyeX.Brokering.Communication.WebSockets;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Licensing;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Statistics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Brokering.Agents.Web
{
    public class SlaveWebClientAgent : ClientAgent
    {
        /// <summary>
        /// Raised only when IsActive really changes, after global interactors have been restored or
        /// disabled.
        /// </summary>
        public event EventHandler IsActiveChanged;

        /// <summary>
        /// Carries this agent's ClientId; raised when a bounds query handler registration can go
        /// ahead because a non-empty browser name is set.
        /// </summary>
        public event EventHandler<string> QueryHandlerRequested;

        /// <summary>
        /// Gates query, event and snapshot handling; false until a SetVisibility request sets it.
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// Set when a bounds registration arrives before any browser name; cleared when the
        /// registration is finally raised.
        /// </summary>
        private bool _needToRegisterQueryHandler;

        /// <summary>
        /// Replaced from the body of an UnregisterSlaves custom request; stays Empty until one
        /// converts successfully.
        /// </summary>
        private Rectangle _frameBoundingRect = Rectangle.Empty;

        /// <summary>
        /// Consulted only for LogStatistics requests.
        /// </summary>
        private readonly ExtendedPermissions _extendedPermissions;

        public SlaveWebClientAgent(IClientConnection connection, Serializers.IMessageSerializer serializer, ICommandManager commandManager, IStateManager stateManager, ITimestamper timestamper, ISpaceChanger defaultSpaceChanger, ExtendedPermissions extendedPermissions = ExtendedPermissions.None) : base(connection, serializer, commandManager, stateManager, timestamper, defaultSpaceChanger)
        {
            _extendedPermissions = extendedPermissions;
        }

        public string BrowserName { get; private set; }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Assigning the current value returns here, so no log, cleanup call or event
                // happens.
                if (_isActive == value)
                {
                    return;
                }
                _isActive = value;
                if (_isActive)
                {
                    this.LogDebug($"Activating Web slave agent: {ClientId}");
                    OnActivated();
                    return;
                }
                this.LogDebug($"Deactivating Web slave agent: {ClientId}");
                OnDeactivated();
            }
        }

        protected override async Task<IPropertyBag> DispatchRequest(RequestType requestType, IPropertyBag bodyBag)
        {
            // Web request codes start at 10000000, so this range test separates them from base
            // request types. Web codes without a case below, such as RegisterSlaves, get an
            // UnknownError reply instead of reaching the base agent.
            if ((int)requestType >= (int)WebRequestType.RegisterSlaves)
            {
                var webRequestType = (WebRequestType) requestType;
                switch (webRequestType)
                {
                    case WebRequestType.TimeSync:
                        var timeDiff = await TimeSyncHelper.GetTimeDiffAsync();
                        return new { TimeDiff = timeDiff }.ToPropertyBag();
                    case WebRequestType.SetVisibility:
                        // The body's "IsVisible" flag drives activation; true restores global
                        // interactors and starts forwarding.
                        IsActive = bodyBag.GetValue<bool>("IsVisible");
                        return AsyncData.Create(null as IPropertyBag, ResultCode.Ok);
                    case WebRequestType.SetBrowserName:
                        BrowserName = bodyBag.GetValue<string>(WebLiterals.BrowserName);
                        // Completes a registration deferred by the RegisterQueryHandler branch
                        // below, but only once a non-empty name arrives.
                        if (_needToRegisterQueryHandler && !string.IsNullOrEmpty(BrowserName))
                        {
                            RequestQueryHandlerRegistration();
                        }
                        return AsyncData.Create(null as IPropertyBag, ResultCode.Ok);
                    case WebRequestType.LogStatistics:
                        // Needs the StatisticServiceUpload flag given at construction; the default
                        // None always yields HandlerVerificationFailed.
                        if (_extendedPermissions.HasFlag(ExtendedPermissions.StatisticServiceUpload))
                        {
                            return HandleStatisticsLog(bodyBag);
                        }
                        return AsyncData.Create(new PropertyBagBuilder().Add("ErrorMessage", "Permissions does not allow this request").Build(), ResultCode.HandlerVerificationFailed);
                    default:
                        return AsyncData.Create(new PropertyBagBuilder().Add("ErrorMessage", "Unknown request type").Build(), ResultCode.UnknownError);
                }
            }
            // A RegisterQueryHandler whose command is AddWebInteractorBounds is answered Ok here
            // and never reaches the base agent. Without a browser name, the registration is only
            // flagged and is raised later by SetBrowserName.
            if (requestType == RequestType.RegisterQueryHandler && Command.Create(bodyBag).CommandType == CommandType.AddWebInteractorBounds)
            {
                if (string.IsNullOrEmpty(BrowserName))
                {
                    _needToRegisterQueryHandler = true;
                }
                else
                {
                    RequestQueryHandlerRegistration();
                }
                return AsyncData.Create(null as IPropertyBag, ResultCode.Ok);
            }
            return await base.DispatchRequest(requestType, bodyBag);
        }

        private static AsyncData HandleStatisticsLog(IPropertyBag statisticsBag)
        {
            // Both "key" and "value" are required, and value must be an IEnumerable<object>. Its
            // items are recorded as an array; any missing or mistyped field returns
            // InvalidParameter.
            string key;
            if (!statisticsBag.TryGetValue("key", out key))
            {
                return AsyncData.Create(new PropertyBagBuilder().Add("ErrorMessage", "No key specified").Build(),
                    ResultCode.InvalidParameter);
            }
            object value;
            if (!statisticsBag.TryGetValue("value", out value))
            {
                return AsyncData.Create(new PropertyBagBuilder().Add("ErrorMessage", "No value specified").Build(),
                    ResultCode.InvalidParameter);
            }
            var values = value as IEnumerable<object>;
            if (values == null)
            {
                return AsyncData.Create(
                    new PropertyBagBuilder().Add("ErrorMessage", "Value is of wrong type").Build(),
                    ResultCode.InvalidParameter);
            }
            StatisticRecorderWrapper.Record(key, values.ToArray());
            return AsyncData.Create(null as IPropertyBag, ResultCode.Ok);
        }

        private void RequestQueryHandlerRegistration()
        {
            // Cleared first so a later SetBrowserName does not raise the registration a second
            // time.
            _needToRegisterQueryHandler = false;
            QueryHandlerRequested.Invoke(this, ClientId);
        }

        protected override void HandleQueryCore(IQuery query)
        {
            // While inactive, queries are dropped without a reply.
            if (IsActive)
            {
                base.HandleQueryCore(query);
            }
        }

        protected override void HandleEventCore(string clientId, IInteractionEvent @event)
        {
            if (IsActive)
            {
                base.HandleEventCore(clientId, @event);
            }
        }

        protected override AsyncData HandleSnapshotCore(Snapshot snapshot)
        {
            // An inactive agent returns null. An active one adds the frame rectangle as
            // VirtualWindowBoundingRect before base handling.
            if (IsActive)
            {
                snapshot.SetValue("VirtualWindowBoundingRect", _frameBoundingRect);
                return base.HandleSnapshotCore(snapshot);
            }
            return null;
        }

        protected override Task<AsyncData> HandleCustomRequest(RequestType requestType, IPropertyBag bodyBag)
        {
            // If the body can't be read as a rectangle, the exception is swallowed, the old
            // rectangle is kept and the request still goes to base.
            try
            {
                if ((WebRequestType)requestType == WebRequestType.UnregisterSlaves)
                {
                    _frameBoundingRect = Rectangle.FromPropertyBag(bodyBag);
                }
            }
            catch { }
            return base.HandleCustomRequest(requestType, bodyBag);
        }

        private void OnActivated()
        {
            // Re-enables the global interactors switched off at deactivation.
            _cleanupHelper.RestoreAllGlobalInteractors();
            IsActiveChanged.Raise(null, EventArgs.Empty);
        }

        private void OnDeactivated()
        {
            _cleanupHelper.DisableAllGlobalInteractors();
            IsActiveChanged.Raise(null, EventArgs.Empty);
        }
    }
}
