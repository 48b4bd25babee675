/*
 * Maps the IModuleHandler entry points onto overridable hooks that all default to doing nothing.
 * Start forwards only the start condition, StopAsync dispatches on the stop reason, and
 * ResumeSuspend calls OnPauseResume synchronously.
 */
using System.Threading.Tasks;

namespace Tobii.Service
{
    /// <summary>
    /// A default implementation for minimized boilerplate
    /// </summary>
    internal class ModuleHandlerBase : IModuleHandler
    {
        /// <summary>
        /// The start reason is dropped here, so subclasses cannot tell why they were started.
        /// </summary>
        public void Start(StartReason reason, StartCondition startCondition)
        {
            OnSystemStart(startCondition);
        }

        public Task StopAsync(StopReason reason)
        {
            // Each known reason has its own hook, so a subclass reacts to exactly the reasons it
            // overrides; a reason not listed here completes at once with no hook called.
            switch (reason)
            {
                case StopReason.SessionEnd:
                    return OnSessionEnd();
                case StopReason.ExitFlag:
                    return OnExitFlag();
                case StopReason.Termination:
                    return OnTermination();
                case StopReason.BeforeEulaAccepted:
                    return OnBeforeEulaAccepted();
                case StopReason.SystemDisabled:
                    return OnSystemDisabled();
            }

            return Task.CompletedTask;
        }

        protected virtual Task OnBeforeEulaAccepted()
        {
            return Task.CompletedTask;
        }

        public void ResumeSuspend()
        {
            OnPauseResume();
        }

        protected virtual Task OnSessionEnd()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnExitFlag()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnTermination()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnSystemDisabled()
        {
            return Task.CompletedTask;
        }

        protected virtual void OnPauseResume()
        {
        }

        protected virtual void OnSystemStart(StartCondition startCondition)
        {
        }
    }
}
