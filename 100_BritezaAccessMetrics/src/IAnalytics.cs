using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Briteza.Access.Metrics.Models;

namespace Briteza.Access.Metrics
{
    /// <summary>
    /// Shared contract for the combined analytics facade and each single-service wrapper.
    /// </summary>
    public interface IAnalytics : IDisposable
    {
        IAnalyticsUser User { get; }

        /// <summary>
        /// This method should be called after instantiating this class. It initializes the underlying components and makes them ready for use.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Records an event with no additional properties.
        /// </summary>
        /// <param name="eventType">The type of event to record, e.g. "Application Started".</param>
        /// <param name="identify">If set to true, a new identify method will be sent to the client before the event is reported.</param>
        /// <returns></returns>
        Task Report(string eventType, bool identify = false);

        /// <summary>
        /// Records an event with extra properties. These properties may be ignored by the analytics server if they are not among the valid property names.
        /// </summary>
        /// <param name="eventType">The type of event to record, e.g. "Application Started".</param>
        /// <param name="eventProperties">The properties attached to the event. Properties are case sensitive and must be valid Segment properties.</param>
        /// <param name="identify">If set to true, a new identify method will be sent to the client before the event is reported.</param>
        Task Report(string eventType, IDictionary<string, object> eventProperties, bool identify = false);

        /// <summary>
        /// When crash is true, the report is flushed immediately. The "crash" key is set internally
        /// and must not appear in eventProperties.
        /// </summary>
        Task ReportException(Exception exception, IDictionary<string, string> eventProperties = null, bool crash = false);

        /// <summary>
        /// Identifies a user in the analytics client. This method should become unnecessary once our server processes both
        /// identification events and regular events without any specific ordering requirements. For now, this method should be
        /// called at app start and whenever user properties are modified.
        /// </summary>
        Task Identify();

        /// <summary>
        /// Sets the current User.Id to a different value.
        /// </summary>
        /// <param name="newAlias">The new user ID to replace the current ID with.</param>
        Task SetAlias(string newAlias);
    }
}
