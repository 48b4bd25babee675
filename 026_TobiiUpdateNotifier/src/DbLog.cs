/*
 * Sends one log line to the software update service: each call opens a fresh service wrapper,
 * builds an item from the serial number, this assembly's version and the message, and disposes the
 * wrapper afterwards.
 */
using System;
using System.Reflection;
using Tobii.Cx.Popup.Common.Logging;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using Tobii.UpdateNotifier.Wrappers;

namespace Tobii.UpdateNotifier
{
    public static class DbLog
    {
        public static void Log(string message, string serialNumber)
        {
            try
            {
                using (ISoftwareUpdateInterfaceWrapper service = WrapperFactory.GetSoftwareUpdateInterface())
                {
                    var infoLog = new SoftwareUpdateLogItem(serialNumber, Assembly.GetExecutingAssembly().GetName().Version.ToString(), message);
                    service.Log(infoLog);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged locally as a warning, so callers never see an
                // exception.
                Tobii.Cx.Popup.Common.Logging.Log.Warn("Communication error", e);
            }
        }
    }
}
