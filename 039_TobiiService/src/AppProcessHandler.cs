/*
 * Process handler that stores an app name but does nothing on start or resume, asks for no exit on
 * stop, and completes its stop at once.
 */
using System.Threading.Tasks;

namespace Tobii.Service
{
    internal class AppProcessHandler : IProcessHandler
    {
        private readonly string _appName;

        public AppProcessHandler(string appName)
        {
            _appName = appName;
        }

        public bool ExitOnStop => false;

        public void Start()
        {
        }

        public Task StopAsync()
        {
            return Task.Run(() => Task.CompletedTask);
        }

        public void ResumeSuspend()
        {
        }
    }
}
