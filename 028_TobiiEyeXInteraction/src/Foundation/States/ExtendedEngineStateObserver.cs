/*
 * Adds write access to a state observer: SetValue writes a typed value to the same path and
 * returns the engine's task, and Reset writes the string reset to the path with a .reset suffix.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public class ExtendedEngineStateObserver<T> : EngineStateObserver<T>, IExtendedEngineStateObserver<T>
    {
        private readonly IContext _context;
        private readonly string _statePath;

        public ExtendedEngineStateObserver(IContext context, string statePath)
            : base(context, statePath)
        {
            _context = context;
            _statePath = statePath;
        }

        public Task SetValue(T value)
        {
            return _context.SetStateAsync(_statePath, value);
        }

        public void Reset()
        {
            // The task is discarded, so callers cannot await the reset or observe whether it
            // failed.
            _context.SetStateAsync($"{_statePath}.reset", "reset");
        }
    }
}
