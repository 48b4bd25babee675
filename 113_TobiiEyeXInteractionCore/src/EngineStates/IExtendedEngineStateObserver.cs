/*
 * An engine state observer that can also set a value asynchronously and be disposed.
 */
using System;
using System.Threading.Tasks;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Core.EngineStates
{
    public interface IExtendedEngineStateObserver<T> : IEngineStateObserver<T>, IDisposable
    {
        Task SetValue(T value);
    }
}
