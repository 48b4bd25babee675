using System;
using System.Threading.Tasks;
using Tobii.JalmeTro.Framework;

namespace Tobii.JalmeTro.Interaction.Foundation.States
{
    public interface IExtendedEngineStateObserver<T> : IEngineStateObserver<T>, IDisposable
    {
        /// <summary>
        /// Returns a task, so callers can await the write to the engine.
        /// </summary>
        Task SetValue(T value);
    }
}
