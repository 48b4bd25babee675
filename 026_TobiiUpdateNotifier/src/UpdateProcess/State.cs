using System.Runtime.Serialization;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;

namespace Tobii.UpdateNotifier.UpdateProcess
{
    /// <summary>
    /// What the update process saves between runs: the installs still queued, the outcome of those
    /// done and the software that was offered.
    /// </summary>
    [DataContract]
    public class State
    {
        [DataMember]
        public StateList<Software> QueuedInstallSteps { get; set; }

        [DataMember]
        public StateList<Software> InstalledSoftware { get; set; }

        [DataMember]
        public StateList<Software> InstalledSoftwareFailure { get; set; }

        [DataMember]
        public StateList<Software> InstalledSoftwareFailureReinstall { get; set; }

        [DataMember]
        public StateList<Software> AvailableSoftware { get; set; }

        /// <summary>
        /// True when no list holds anything.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return IsNullOrEmpty(QueuedInstallSteps) && IsNullOrEmpty(InstalledSoftware) && IsNullOrEmpty(InstalledSoftwareFailure)
                       && IsNullOrEmpty(InstalledSoftwareFailureReinstall) && IsNullOrEmpty(AvailableSoftware);
            }
        }

        private static bool IsNullOrEmpty(StateList<Software> list)
        {
            return list == null || list.Count == 0;
        }
    }

    /// <summary>
    /// The steps of the update process, in the order they come.
    /// </summary>
    public enum UpdateProcessState
    {
        NotStarted,
        SearchingForUpdates,
        SearchingForUpdatesDone,
        DownloadingUpdates,
        DownloadingUpdatesDone,
        InstallingUpdates,
        InstallingUpdatesDone,
        InstallingUpdatesDoneRestartRequired,
        InstallingUpdatesDoneRestartRequiredApplication,
        CheckingIfDone,
        Done,
        Cancelled
    }
}
