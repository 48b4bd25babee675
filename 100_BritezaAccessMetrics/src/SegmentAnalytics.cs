using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Segment;
using Segment.Model;

using Briteza.Access.Metrics.Models;
using Briteza.Access.Metrics.Utils;

using Briteza.Shared.Common.Logging;

namespace Briteza.Access.Metrics
{
    /// <summary>
    /// Sends track, identify and alias calls to Segment. Calls run on the thread pool and first
    /// wait for the public IP lookup, if one is running.
    /// </summary>
    internal class SegmentAnalytics : IAnalytics
    {
        private const string ClassId = nameof(SegmentAnalytics);
        private readonly ILogger _logger;
        private readonly string _apiKey;
        private readonly bool _includeIpAddress;
        private readonly Options _options;
        private Client _client;
        private Task _updateIpTask;

        public SegmentAnalytics(ILogger logger, IAnalyticsUser user, string apiKey, bool includeIpAddress)
        {
            if (user == null || string.IsNullOrWhiteSpace(user.Id))
            {
                throw new ArgumentNullException(nameof(user), "User ID cannot be null or empty.");
            }

            User = user;
            _logger = logger;
            _apiKey = apiKey;
            _options = new Options();
            _includeIpAddress = includeIpAddress;
        }

        public IAnalyticsUser User { get; }

        /// <summary>
        /// This method should be called after instantiating this class. It initializes the underlying Segment client and makes it ready for use.
        /// </summary>
        public void Initialize()
        {
            _logger.TraceCallerData(ClassId, "", nameof(Initialize));

            // Update our external IP address. We'll use it for analytics reporting.
            if (_includeIpAddress)
            {
                // The IP lookup starts before the client exists; Report, Identify and SetAlias
                // block on it through EnsureIpIsUpdated.
                UpdateIp();
            }

            _client = new Client(_apiKey);
        }

        /// <summary>
        /// Records an event with no additional properties.
        /// </summary>
        /// <param name="eventType">The type of event to record, e.g. "Application Started".</param>
        /// <param name="identify">If set to true, a new identify method will be sent to the client before the event is reported.</param>
        public Task Report(string eventType, bool identify = false)
        {
            return Report(eventType, null, identify);
        }

        /// <summary>
        /// Records an event with extra properties. These properties may be ignored by the analytics server if they are not among the valid property names.
        /// </summary>
        /// <param name="eventType">The type of event to record, e.g. "Application Started".</param>
        /// <param name="data">The data attached to the event. Properties are case sensitive and must be valid Segment properties.</param>
        /// <param name="identify">If set to true, a new identify method will be sent to the client before the event is reported.</param>
        public Task Report(string eventType, IDictionary<string, object> data, bool identify = false)
        {
            // Runs on the thread pool, so ordering between separate Report calls is not
            // guaranteed.
            return Task.Run(async () =>
            {
                if (!ValidateClient())
                {
                    return;
                }

                _logger.TraceCallerData(ClassId, $"Reporting track record [{eventType}]",
                    nameof(Report));

                // Blocks until the IP lookup finishes, up to about 5 seconds, so the event carries
                // the "ip" context.
                EnsureIpIsUpdated();

                if (identify)
                {
                    // Awaited, so the identify call is queued before the track call.
                    await Identify();
                }

                if (data != null)
                {
                    var props = new Properties();
                    foreach (var key in data.Keys)
                    {
                        // Null values are left out. An empty dictionary still uses the property
                        // overload.
                        if (data[key] != null)
                        {
                            props.Add(key, data[key]);
                        }
                    }
                    _client.Track(User.Id, eventType, props, _options);
                }
                else
                {
                    _client.Track(User.Id, eventType, _options);
                }
            });
        }

        public Task ReportException(Exception exception, IDictionary<string, string> eventProperties = null, bool crash = false)
        {
            _logger.WarnCallerData(ClassId, "ReportException is not supported in this class.", null, nameof(ReportException));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Identifies a user in the analytics client. This method should become unnecessary once our server processes both
        ///  identification events and regular events without any specific ordering requirements. For now, this method should be called at app start and whenever
        ///  user properties are modified.
        /// </summary>
        public Task Identify()
        {
            return Task.Run(() =>
            {
                _logger.TraceCallerData(ClassId, "", nameof(Identify));

                if (!ValidateClient())
                {
                    return;
                }

                EnsureIpIsUpdated();

                _client.Identify(User.Id, GetUserTraits(), _options);
            });
        }

        /// <summary>
        /// Sets the current User.Id to a different value.
        /// </summary>
        /// <param name="newAlias">The new user ID to replace the current ID with.</param>
        public Task SetAlias(string newAlias)
        {
            return Task.Run(() =>
            {
                _logger.TraceCallerData(ClassId, "", nameof(SetAlias));

                if (!ValidateClient())
                {
                    return;
                }

                _logger.DebugCallerData(ClassId,
                    $"Setting Segment Alias for user [{User.Id}]: [{newAlias}].", nameof(SetAlias));

                // The comparison is ordinal, so an Id that differs only in case is still aliased.
                if (string.Equals(User.Id, newAlias, StringComparison.Ordinal))
                {
                    _logger.WarnCallerData(ClassId, "New alias was the same as current ID, ignoring.", null, nameof(SetAlias));
                    return;
                }

                EnsureIpIsUpdated();

                // The alias is sent under the old Id before the Id is replaced. Setting User.Id
                // also persists the new Id in the registry.
                _client.Alias(User.Id, newAlias, _options);

                User.Id = newAlias;
            });
        }

        #region Dispose methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _client?.Flush();
                _client?.Dispose();
                // Task.Dispose throws if the lookup is still running.
                if (_updateIpTask != null && _updateIpTask.IsCompleted) _updateIpTask.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Returns a Traits object based on the user's properties.
        /// </summary>
        /// <remarks>This method returns a Traits object representing the user's properties in a way acceptable by Segment.</remarks>
        private Traits GetUserTraits()
        {
            _logger.TraceCallerData(ClassId, "", nameof(GetUserTraits));

            var traits = new Traits();
            foreach (var key in User.Properties.Keys)
            {
                var prop = User.Properties[key];
                // Null traits are skipped, as with event properties.
                if (prop != null)
                {
                    traits.Add(key, prop);
                }
            }
            return traits;
        }

        private bool ValidateClient()
        {
            if (_client == null)
            {
                _logger.WarnCallerData(ClassId, "The client is not initialized. Won't communicate with Segment Analytics.", null, nameof(ValidateClient));
                return false;
            }

            return true;
        }

        private void UpdateIp()
        {
            _updateIpTask = Task.Run(async () =>
            {
                await IpUtility.UpdateExternalIp(_logger);
                _logger.InfoCallerData(ClassId, $"IP is: {IpUtility.ExternalIp}", nameof(UpdateIp));
                // Sets the context even when the lookup failed and ExternalIp is null.
                _options.SetContext(new Context { { "ip", IpUtility.ExternalIp } });
            });
        }

        private void EnsureIpIsUpdated()
        {
            try
            {
                // Wait rethrows task faults wrapped in an AggregateException. They are logged and
                // the call goes on without the IP.
                _updateIpTask?.Wait();
            }
            catch (Exception _ex)
            {
                _logger.ErrorCallerData(ClassId, "Exception while waiting for IP update task to complete.", _ex, nameof(EnsureIpIsUpdated));
            }
        }
    }
}
