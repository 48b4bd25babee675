/*
 * Settable implementation of ISessionHeader, plus a factory for headers filled with random values.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils
{
    public class SessionHeader : ISessionHeader
    {
        public string App { get; set; }
        public long Version { get; set; }

        public Guid ClientGuid { get; set; }
        public Guid MachineGuid { get; set; }

        public Guid SessionGuid { get; set; }

        public DateTime StartTimeUTC { get; set; }
        public int TimeZoneOffset { get; set; }

        public int SessionCount { get; set; }

        public static SessionHeader FakeSession(string app)
        {
            // Version is drawn from 0 to int.MaxValue minus one and TimeZoneOffset from -300 to
            // 299, since the upper bound of Random.Next is exclusive; SessionCount stays 0 and all
            // three GUIDs are new.
            var random = new Random();

            return new SessionHeader()
            {
                App = app,
                Version = random.Next(0, int.MaxValue),
                ClientGuid = Guid.NewGuid(),
                MachineGuid = Guid.NewGuid(),
                SessionGuid = Guid.NewGuid(),
                StartTimeUTC = DateTime.UtcNow,
                TimeZoneOffset = random.Next(-300, 300)
            };
        }
    }
}
