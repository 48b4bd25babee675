/*
 * Serves one web slave client connection on top of ClientAgent. Web-only requests with type codes
 * from 10000000 up are answered here, and everything else goes to the base dispatch. A visibility
 * flag sent by the client gates queries, events and snapshots. Toggling that flag disables or
 * restores global interactors and raises IsActiveChanged. A RegisterQueryHandler command becomes a
 * QueryHandlerRequested event carrying the client id, held back until the client has sent a
 * non-empty browser name. Statistics logging is allowed only when the extended permissions include
 * WebCollectStatistics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Brokering.Communication;
using Tobii.EyeX.Brokering.Serializers;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Licensing;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Statistics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Foundation;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Brokering.Communication.WebSockets;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Brokering.Agents.Web
{
    /// <summary>
    /// Codes start at 10000000 and count up by one, so UnregisterSlaves is 10000001 and
    /// LogStatistics is 10000006. DispatchRequest uses that start as its threshold.
    /// </summary>
    public enum WebRequestType
    {
        RegisterSlaves = 10000000,
        UnregisterSlaves,
        UpdateActiveSlaves,
        TimeSync,
        SetVisibility,
        SetBrowserName,
        LogStatistics
    }

    public class SlaveWebClientAgent : ClientAgent
    {
        private bool _isActive;
        /// <summary>
        /// Set when a RegisterQueryHandler command arrives before a browser name is known; cleared
        /// once the registration request is raised.
        /// </summary>
        private bool _needToRegisterQueryHandler;
        private readonly ExtendedPermissions _extendedPermissions;

        public event EventHandler IsActiveChanged;
        public event EventHandler<string> QueryHandlerRequested;

        public SlaveWebClientAgent(IClientConnection connection, IMessageSerializer serializer, ICommandManager commandManager, IStateManager stateManager, ITimestamper timestamper, ISpaceChanger defaultSpaceChanger, ExtendedPermissions extendedPermissions = (ExtendedPermissions)0UL)
            : base(connection, serializer, commandManager, stateManager, timestamper, defaultSpaceChanger)
        {
            _extendedPermissions = extendedPermissions;
        }

        public string BrowserName { get; private set; }

        /// <summary>
        /// Stamped onto every snapshot as VirtualWindowBoundingRect while the agent is active.
        /// Stays Empty until a readable UnregisterSlaves body sets it.
        /// </summary>
        private Rectangle _frameBoundingRect = Rectangle.Empty;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Only an actual change logs and runs the activate or deactivate path, so repeated
                // SetVisibility requests with the same value do nothing.
                if (_isActive == value)
                    return;

                _isActive = value;
                if (_isActive)
                {
                    this.LogDebug(string.Format("Activating Web slave agent: {0}", ClientId));
                    OnActivated();
                }
                else
                {
                    this.LogDebug(string.Format("Deactivating Web slave agent: {0}", ClientId));
                    OnDeactivated();
                }
            }
        }

        protected override async Task<IPropertyBag> DispatchRequest(RequestType requestType, IPropertyBag bodyBag)
        {
            // Codes at or above the first WebRequestType value are handled here and never reach
            // the base dispatch. RegisterSlaves, UnregisterSlaves and UpdateActiveSlaves fall to
            // the default branch and get InternalServerError.
            if ((int)requestType >= 10000000)
            {
                switch ((WebRequestType)requestType)
                {
                case WebRequestType.TimeSync:
                    var diff = await TimeSyncHelper.GetTimeDiffAsync();
                    return new { TimeDiff = diff }.ToPropertyBag(false, false, false);
                case WebRequestType.SetVisibility:
                    // The client's visibility becomes the agent's activity, which gates queries,
                    // events and snapshots.
                    IsActive = bodyBag.GetValue<bool>("IsVisible");
                    return AsyncData.Create(null, ResultCode.Ok);
                case WebRequestType.SetBrowserName:
                    BrowserName = bodyBag.GetValue<string>(WebLiterals.BrowserName);
                    // Releases a registration deferred by an earlier RegisterQueryHandler command;
                    // an empty name keeps it pending.
                    if (_needToRegisterQueryHandler && !String.IsNullOrEmpty(BrowserName))
                        RequestQueryHandlerRegistration();
                    return AsyncData.Create(null, ResultCode.Ok);
                case WebRequestType.LogStatistics:
                    if (_extendedPermissions.HasFlag(ExtendedPermissions.WebCollectStatistics))
                        return HandleStatisticsLog(bodyBag);
                    return AsyncData.Create(new PropertyBagBuilder().Add("ErrorMessage", "Permissions does not allow this request").Build(), ResultCode.MissingSignedPermission);
                default:
                    return AsyncData.Create(new PropertyBagBuilder().Add("ErrorMessage", "Unknown request type").Build(), ResultCode.InternalServerError);
                }
            }

            // RegisterQueryHandler commands are answered Ok here and not forwarded. The
            // registration is raised at once if the browser name is known; otherwise it waits
            // until SetBrowserName supplies one.
            if ((requestType == RequestType.Command) && (Command.Create(bodyBag).CommandType == CommandType.RegisterQueryHandler))
            {
                if (String.IsNullOrEmpty(BrowserName))
                    _needToRegisterQueryHandler = true;
                else
                    RequestQueryHandlerRegistration();
                return AsyncData.Create(null, ResultCode.Ok);
            }

            return await base.DispatchRequest(requestType, bodyBag);
        }

        /// <summary>
        /// Needs a string "key" and a "value" that is an enumerable of objects. For key "k" and
        /// value [1, "a"], a two-element array is recorded under "k". A missing key or value, or a
        /// value of another type, gives BadInputValue.
        /// </summary>
        private static AsyncData HandleStatisticsLog(IPropertyBag statisticsBag)
        {
            string key;
            if (!statisticsBag.TryGetValue("key", out key))
                return AsyncData.Create(new PropertyBagBuilder().Add("ErrorMessage", "No key specified").Build(), ResultCode.BadInputValue);

            object value;
            if (!statisticsBag.TryGetValue("value", out value))
                return AsyncData.Create(new PropertyBagBuilder().Add("ErrorMessage", "No value specified").Build(), ResultCode.BadInputValue);
            var o = value as IEnumerable<object>;
            if (o == null)
                return AsyncData.Create(new PropertyBagBuilder().Add("ErrorMessage", "Value is of wrong type").Build(), ResultCode.BadInputValue);
            StatisticRecorder.Record(key, o.ToArray());
            return AsyncData.Create(null, ResultCode.Ok);
        }

        private void RequestQueryHandlerRegistration()
        {
            // Clearing the flag first keeps a later SetBrowserName from raising the request again.
            _needToRegisterQueryHandler = false;
            QueryHandlerRequested(this, ClientId);
        }

        protected override void HandleQueryCore(IQuery query)
        {
            if (IsActive)
                base.HandleQueryCore(query);
        }

        protected override void HandleEventCore(string clientId, IInteractionEvent @event)
        {
            if (IsActive)
                base.HandleEventCore(clientId, @event);
        }

        protected override AsyncData HandleSnapshotCore(Snapshot snapshot)
        {
            // Inactive agents drop the snapshot and return null; active ones add the frame
            // rectangle before the base handling.
            if (IsActive)
            {
                snapshot.SetValue("VirtualWindowBoundingRect", _frameBoundingRect);
                return base.HandleSnapshotCore(snapshot);
            }
            return null;
        }

        protected override Task<AsyncData> HandleCustomRequest(RequestType requestType, IPropertyBag bodyBag)
        {
            // Any exception while reading the rectangle is swallowed, so the base handler still
            // runs and the previous rectangle stays in place.
            try
            {
                if ((int) requestType == (int) WebRequestType.UnregisterSlaves)
                    _frameBoundingRect = bodyBag.ToRectangle();
            }
            catch
            {
            }
            return base.HandleCustomRequest(requestType, bodyBag);
        }

        private void OnActivated()
        {
            // Global interactors are restored on activation and disabled on deactivation;
            // IsActiveChanged is raised with a null sender.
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
