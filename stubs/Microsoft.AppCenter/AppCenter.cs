// Stand-in for the App Center SDK's AppCenter entry point (Microsoft.AppCenter). There is no App
// Center service here: Configure keeps the app secret and Start only notes the services asked for.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly object Lock = new object();
        private static readonly List<Type> StartedServices = new List<Type>();
        private static string _appSecret;

        public static bool Configured
        {
            get
            {
                lock (Lock)
                {
                    return !string.IsNullOrEmpty(_appSecret);
                }
            }
        }

        public static void Configure(string appSecret)
        {
            lock (Lock)
            {
                _appSecret = appSecret;
            }
        }

        public static void Start(params Type[] services)
        {
            lock (Lock)
            {
                if (string.IsNullOrEmpty(_appSecret))
                {
                    throw new InvalidOperationException("App Center is not configured.");
                }

                foreach (var service in services)
                {
                    if (!StartedServices.Contains(service))
                    {
                        StartedServices.Add(service);
                    }
                }
            }
        }
    }
}
