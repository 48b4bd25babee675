using System;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// One step of an install: Start returns at once and ProcessFinished is raised when the step
    /// is done, whether it succeeded or not.
    /// </summary>
    public interface IAsyncProcess
    {
        string LogMessage { get; }
        bool HasError { get; set; }
        string ErrorMessage { get; set; }
        int ErrorCode { get; set; }
        bool IsAborted { get; set; }
        bool IsUsingWindowsInstaller { get; set; }
        bool RequiresRestart { get; set; }

        void Start();

        event EventHandler ProcessFinished;
    }
}
