using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using Tobii.UpdateNotifier.Presentation;

namespace Tobii.UpdateNotifier.UpdateProcess
{
    /// <summary>
    /// The install step that asks the user to close the applications the install needs closed.
    /// When one of them runs, the close-application dialog stays up until they are closed (Done)
    /// or the user gives up, which aborts the install.
    /// </summary>
    public class CloseApplicationProcess : IAsyncProcess
    {
        private readonly string _softwareName;
        private readonly IEnumerable<CloseApplication> _applications;

        public CloseApplicationProcess(string softwareName, IEnumerable<CloseApplication> applications)
        {
            _softwareName = softwareName;
            _applications = applications;
        }

        public string LogMessage { get; private set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public int ErrorCode { get; set; }
        public bool IsAborted { get; set; }
        public bool IsUsingWindowsInstaller { get { return false; } set { } }
        public bool RequiresRestart { get; set; }

        public event EventHandler ProcessFinished;

        public void Start()
        {
            ThreadPool.QueueUserWorkItem(o => Run());
        }

        private void Run()
        {
            try
            {
                if (_applications.Any(a => Process.GetProcessesByName(a.ProcessName).Length > 0))
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        var dialog = new CloseApplicationDialog(_softwareName, System.Windows.Application.Current.MainWindow, _applications);
                        IsAborted = dialog.ShowDialog() != true;
                    });
                }

                LogMessage = IsAborted ? "The user did not close the applications for " + _softwareName : null;
            }
            finally
            {
                EventHelper.Fire(ProcessFinished, this, EventArgs.Empty);
            }
        }
    }
}
