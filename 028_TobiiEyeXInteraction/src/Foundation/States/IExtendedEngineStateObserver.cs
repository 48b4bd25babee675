/*
 * Engine state observer that is also disposable and can be assigned a value asynchronously.
 */
using System;
using System.Threading.Tasks;
using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public interface IExtendedEngineStateObserver<T> : IEngineStateObserver<T>, IDisposable
    {
        Task SetValue(T value);
    }
}
