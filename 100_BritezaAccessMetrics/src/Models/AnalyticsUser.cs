/*
 * Holds the analytics identity: at construction it reads a stored anonymous ID and user ID, and
 * creates and stores a new GUID when no anonymous ID is stored. Id returns the anonymous ID until
 * a non-blank user ID is set, and setting Id writes to storage first, so later instances start
 * from that ID.
 */
using System;
using System.Collections.Generic;

using Briteza.Access.Metrics.Utils;

namespace Briteza.Access.Metrics.Models
{
    public class AnalyticsUser : IAnalyticsUser
    {
        private readonly string _anonymousId;
        private string _userId;

        public AnalyticsUser()
        {
            _anonymousId = RegistryKeys.AnalyticsAnonymousId;
            _userId = RegistryKeys.AnalyticsUserId;

            if (string.IsNullOrWhiteSpace(_anonymousId))
            {
                _anonymousId = Guid.NewGuid().ToString();
                RegistryKeys.AnalyticsAnonymousId = _anonymousId;
            }

            Properties = new Dictionary<string, object>();
        }

        public string Id
        {
            get
            {
                if (IsAnonymousUser)
                {
                    return _anonymousId;
                }

                return _userId;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("ID cannot be null or whitespace.", nameof(value));
                }

                RegistryKeys.AnalyticsUserId = value;

                _userId = value;
            }
        }

        public IDictionary<string, object> Properties { get; }

        /// <summary>
        /// A blank user ID counts as anonymous, including the empty string or null that registry
        /// reads return on failure.
        /// </summary>
        public bool IsAnonymousUser => string.IsNullOrWhiteSpace(_userId);
    }
}
