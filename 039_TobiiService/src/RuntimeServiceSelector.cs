/*
 * Finds installed services whose display name is the runtime service's and whose start type is
 * automatic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;

namespace Tobii.Service
{
    internal static class RuntimeServiceSelector
    {
        private static readonly string RuntimeServiceDisplayName = "Tobii Runtime Service";
        
        public static List<string> Select()
        {
            try
            {
                // The match is on display name, but service names are returned; with no match the
                // list is empty.
                return (from service in ServiceController.GetServices()
                        where service.DisplayName == RuntimeServiceDisplayName &&
                              service.StartType == ServiceStartMode.Automatic
                        select service.ServiceName).ToList();
            }
            catch (ArgumentNullException)
            {
                // An ArgumentNullException gives an empty list instead of reaching the caller.
                return new List<string>();
            }
        }
    }
}
