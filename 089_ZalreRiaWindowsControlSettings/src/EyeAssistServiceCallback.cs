/*
 * Client-side callback object for the settings service that logs any error the shared task factory
 * reports.
 */
using System.ServiceModel;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Client.Threading;
using ZalreRia.SharedComponents.Logging;

namespace ZalreRia.WindowsControl.Settings
{
    [ServiceContract]
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class EyeAssistServiceCallback : SettingsCallback
    {
        public EyeAssistServiceCallback()
        {
            ErrorNotifyingTaskFactory.Instance.Error += (task, error) =>
                                                                Log.Error("Exception in service callback method.", error.Exception);
        }
    }
}
