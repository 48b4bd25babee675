using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Briteza.Access.Metrics.Models;
using Briteza.Shared.Common.Logging;

namespace Briteza.Access.Metrics
{
    /// <summary>
    /// User analytics class that wraps Application Insights and Segment, providing a unified interface for recording analytical events.
    /// </summary>
    public class Analytics : IAnalytics
    {
        /// <summary>
        /// Null when no Segment API key was given; every member checks for null before use.
        /// </summary>
        private readonly SegmentAnalytics _segmentAnalytics;
        /// <summary>
        /// Null when no Application Insights connection string was given; every member checks for
        /// null before use.
        /// </summary>
        private readonly ApplicationInsightsAnalytics _applicationInsightsAnalytics;

        /// <summary>
        /// At least one of the key or connection string must be non-empty, or the constructor
        /// throws.
        /// </summary>
        public Analytics(ILogger logger = null, string segmentApiKey = null, string appInsightsConnectionString = null, bool includeIpAddress = false)
        {
            if (string.IsNullOrEmpty(segmentApiKey) && string.IsNullOrEmpty(appInsightsConnectionString))
            {
                throw new ArgumentNullException(nameof(segmentApiKey), "You must provide at least one API key for this component to work.");
            }

            // The user is created before either client because both constructors reject a user
            // with an empty Id. AnalyticsUser always has an Id, so this check passes.
            User = new AnalyticsUser();

            if (!string.IsNullOrEmpty(segmentApiKey))
            {
                // Both clients share the same User instance, so an Id changed through SetAlias is
                // seen by both.
                _segmentAnalytics = new SegmentAnalytics(logger, User, segmentApiKey, includeIpAddress);
            }

            if (!string.IsNullOrEmpty(appInsightsConnectionString))
            {
                _applicationInsightsAnalytics = new ApplicationInsightsAnalytics(logger, User, appInsightsConnectionString);
            }
        }

        /// <summary>
        /// This method should be called after instantiating this class. It initializes the underlying components and makes them ready for use.
        /// </summary>
        public void Initialize()
        {
            // Segment initializes synchronously. The Application Insights Initialize is async void
            // and may still be running when this returns, so early calls can be dropped by its
            // ValidateClient check.
            _segmentAnalytics?.Initialize();
            _applicationInsightsAnalytics?.Initialize();
        }

        public IAnalyticsUser User { get; }


        /// <summary>
        /// Records an event with no additional properties.
        /// </summary>
        /// <param name="eventType">The type of event to record, e.g. "Application Started".</param>
        /// <param name="identify">If set to true, a new identify method will be sent to the client before the event is reported.</param>
        /// <returns></returns>
        public async Task Report(string eventType, bool identify)
        {
            // Events go only to Segment. Without a Segment key this completes and records nothing.
            if (_segmentAnalytics != null)
            {
                await _segmentAnalytics.Report(eventType, identify);
            }
        }

        /// <summary>
        /// Records an event with extra properties. These properties may be ignored by the analytics server if they are not among the valid property names.
        /// </summary>
        /// <param name="eventType">The type of event to record, e.g. "Application Started".</param>
        /// <param name="eventProperties">The properties attached to the event. Properties are case sensitive and must be valid Segment properties.</param>
        /// <param name="identify">If set to true, a new identify method will be sent to the client before the event is reported.</param>
        public Task Report(string eventType, IDictionary<string, object> eventProperties, bool identify = false)
        {
            // Without a Segment client this completes and records nothing.
            return _segmentAnalytics?.Report(eventType, eventProperties, identify) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Exceptions go only to Application Insights. Without it, this completes and records nothing.
        /// </summary>
        public Task ReportException(Exception exception, IDictionary<string, string> eventProperties = null, bool crash = false)
        {
            return _applicationInsightsAnalytics?.ReportException(exception, eventProperties, crash) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Identifies a user in the analytics client. This method should become unnecessary once our server processes both
        ///  identification events and regular events without any specific ordering requirements. For now, this method should be called at app start and whenever
        /// user properties are modified.
        /// </summary>
        public async Task Identify()
        {
            // Segment is identified first, then Application Insights. Each step is skipped when
            // its client was not configured.
            if (_segmentAnalytics != null)
            {
                await _segmentAnalytics.Identify();
            }
            if (_applicationInsightsAnalytics != null)
            {
                await _applicationInsightsAnalytics.Identify();
            }
        }

        /// <summary>
        /// Sets the current User.Id to a different value.
        /// </summary>
        /// <param name="newAlias">The new user ID to replace the current ID with.</param>
        public Task SetAlias(string newAlias)
        {
            // Only Segment supports aliasing. Without a Segment client this completes, and
            // User.Id stays unchanged.
            return _segmentAnalytics?.SetAlias(newAlias) ?? Task.CompletedTask;
        }

        #region Dispose methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing flushes pending telemetry in both clients.
        /// </summary>
        protected virtual void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _segmentAnalytics?.Dispose();
                _applicationInsightsAnalytics?.Dispose();
            }
        }
        #endregion
    }
}
