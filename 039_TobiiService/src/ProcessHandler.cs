using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Processes;

namespace Tobii.Service
{
    /// <summary>
    /// Process handler wraps a process or service
    /// </summary>
    internal sealed partial class ProcessHandler : IProcessHandler
	{
        /// <summary>
        /// Configured args for the process 
        /// </summary>
        private readonly ProcessRunnerArgs _processRunnerArgs;

        /// <summary>
        /// Process starter class
        /// </summary>
        private ProcessRunner _starter;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="processRunnerArgs">Configured args for the process</param>
		public ProcessHandler(ProcessRunnerArgs processRunnerArgs)
		{
            _processRunnerArgs = processRunnerArgs;
		}

        /// <summary>
        /// Process shall exit when service stops.
        /// </summary>
		public bool ExitOnStop => true;

	    /// <summary>
	    /// Start/Enable process
	    /// </summary>
	    public void Start()
	    {
	        // Start only registers; whether a process runner is created here depends on Register,
	        // and StopAsync copes with it being absent.
	        Register();
	    }

	    /// <summary>
	    /// Stop/disable process
	    /// </summary>
	    /// <returns>task</returns>
	    public Task StopAsync()
        {
            // Returns an already completed task when Register has never set a runner, so callers
            // can always await the result. Otherwise the runner's own stop task is passed through.
            return _starter == null 
                ? System.Threading.Tasks.Task.CompletedTask
                : _starter?.StopAsync();
        }

        /// <summary>
        /// Resume/Suspend not implemented
        /// </summary>
        public void ResumeSuspend()
	    {
        }
    }
}
