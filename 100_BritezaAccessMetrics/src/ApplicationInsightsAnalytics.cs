using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;

using Briteza.Access.Metrics.Models;
using Briteza.Shared.Common.Logging;

namespace Briteza.Access.Metrics
{
    /// <summary>
    /// Handles exception reports and plain events for Application Insights. Nothing is sent until
    /// Initialize has created the client.
    /// </summary>
    internal class ApplicationInsightsAnalytics : IAnalytics
    {
        private const string ClassId = nameof(ApplicationInsightsAnalytics);
        private readonly ILogger _logger;
        private readonly string _connectionString;
        private TelemetryClient _client;
        private TelemetryConfiguration _telemetryConfiguration;

        internal ApplicationInsightsAnalytics(ILogger logger, IAnalyticsUser user, string connectionString)
        {
            // The Id is read here for validation only; Identify reads it again later, so a later
            // alias is picked up.
            if (user == null || string.IsNullOrWhiteSpace(user.Id))
            {
                throw new ArgumentNullException(nameof(user), "User ID cannot be null or empty.");
            }

            User = user;
            _logger = logger;
            _connectionString = connectionString;
        }

        public IAnalyticsUser User { get; }

        /// <summary>
        /// This method should be called after instantiating this class. It initializes the underlying Application Insights client and makes it ready for use.
        /// </summary>
        public async void Initialize()
        {
            try
            {
                _telemetryConfiguration = new TelemetryConfiguration { ConnectionString = _connectionString };
                // A buffer capacity of 1 makes the channel send each item almost at once instead
                // of batching.
                var channel = new ServerTelemetryChannel { MaxTelemetryBufferCapacity = 1 };
                channel.Initialize(_telemetryConfiguration);
                _telemetryConfiguration.TelemetryChannel = channel;
                _client = new TelemetryClient(_telemetryConfiguration);
                // Sets user, session and device context before any event is tracked.
                await Identify();
            }
            catch (Exception _ex)
            {
                _logger.ErrorCallerData(ClassId, "Error creating application insights client.", _ex, nameof(Initialize));
            }
        }

        /// <summary>
        /// Records an event with no additional properties.
        /// </summary>
        /// <param name="eventType">The type of event to record, e.g. "Application Started".</param>
        /// <param name="identify">If set to true, a new identify method will be sent to the client before the event is reported.</param>
        public Task Report(string eventType, bool identify = false)
        {
            if (!ValidateClient())
            {
                return Task.CompletedTask;
            }

            var telemetry = new EventTelemetry(eventType);

            _logger.TraceCallerData(ClassId, $"Reporting track record [{telemetry.Name}]",
                nameof(Report));

            if (identify)
            {
                // Not awaited, but Identify finishes synchronously here, so the context is set
                // before TrackEvent.
                Identify();
            }

            _client.TrackEvent(telemetry);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Records an event with extra properties. These properties may be ignored by the analytics server if they are not among the valid property names.
        /// </summary>
        /// <param name="eventType">The type of event to record, e.g. "Application Started".</param>
        /// <param name="eventProperties">The properties attached to the event. Properties are case sensitive and must be valid Segment properties.</param>
        /// <param name="identify">If set to true, a new identify method will be sent to the client before the event is reported.</param>
        public Task Report(string eventType, IDictionary<string, object> eventProperties, bool identify = false)
        {
            if (!ValidateClient())
            {
                return Task.CompletedTask;
            }

            var telemetry = new EventTelemetry(eventType);

            _logger.TraceCallerData(ClassId, $"Reporting track record [{telemetry.Name}]",
                nameof(Report));

            if (identify)
            {
                Identify();
            }

            if (eventProperties != null)
            {
                foreach (var property in eventProperties)
                {
                    // Values become strings through ToString. A null value is stored as null. A
                    // duplicate key cannot occur because the source is a dictionary.
                    telemetry.Properties.Add(property.Key, property.Value?.ToString());
                }
            }

            _client.TrackEvent(telemetry);

            return Task.CompletedTask;
        }

        public Task ReportException(Exception exception, IDictionary<string, string> eventProperties = null, bool crash = false)
        {
            if (!ValidateClient())
            {
                return Task.CompletedTask;
            }

            var telemetry = new ExceptionTelemetry(exception);
            // Always set, so "crash" is a reserved key; passing it again in eventProperties makes
            // Add throw.
            telemetry.Properties["crash"] = crash ? "True" : "False";

            if (eventProperties != null)
            {
                foreach (var property in eventProperties)
                {
                    // These two keys set client-wide context instead of event properties, so they
                    // also apply to every later event from this client.
                    if (property.Key.Equals(EventPropertyIds.CrashDeviceModel, StringComparison.OrdinalIgnoreCase))
                    {
                        _client.Context.Device.Model = property.Value;
                    }
                    else if (property.Key.Equals(EventPropertyIds.CrashApplicationVersion, StringComparison.OrdinalIgnoreCase))
                    {
                        _client.Context.Component.Version = property.Value;
                    }
                    else
                    {
                        // Add throws on a key that is already present, for example "crash".
                        telemetry.Properties.Add(property.Key, property.Value);
                    }
                }
            }

            _client.TrackException(telemetry);

            // Flushes right away so a crash report is sent before the process may exit.
            return _client.FlushAsync(CancellationToken.None);
        }

        /// <summary>
        /// Identifies a user in the analytics client. This method should become unnecessary once our server processes both
        ///  identification events and regular events without any specific ordering requirements. For now, this method should be called at app start and whenever
        ///  user properties are modified.
        /// </summary>
        public Task Identify()
        {
            if (!ValidateClient())
            {
                return Task.CompletedTask;
            }

            _client.Context.User.Id = User.Id;
            // Every Identify call starts a new session id.
            _client.Context.Session.Id = Guid.NewGuid().ToString();
            // Fixed placeholder value for the role instance.
            _client.Context.Cloud.RoleInstance = "N/A";
            _client.Context.Device.OperatingSystem = Environment.OSVersion.ToString();

            return Task.CompletedTask;
        }

        public Task SetAlias(string newAlias)
        {
            _logger.WarnCallerData(ClassId, "SetAlias is not supported on this class.", null, nameof(SetAlias));
            return Task.CompletedTask;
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
                // Flush runs before the configuration is disposed, because the channel belongs to
                // the configuration.
                _client?.Flush();
                _telemetryConfiguration?.Dispose();
            }
        }
        #endregion

        private bool ValidateClient()
        {
            if (_client == null)
            {
                // Before Initialize, or after it failed, every call logs this and does nothing.
                _logger.WarnCallerData(ClassId, "The client is not initialized. Won't communicate with Application Insights.", null, nameof(ValidateClient));
                return false;
            }
            return true;
        }
    }
}
