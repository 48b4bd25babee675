/*
 * Abstracts invoking a delegate with arguments on a dispatcher, optionally at a given
 * DispatcherPriority.
 */
using System;
using System.Windows.Threading;

namespace Tobii.EyeX.Interaction.Core
{
    public interface IDispatcher
    {
        void Invoke(Delegate method, params object[] args);
        void Invoke(Delegate method, DispatcherPriority priority, params object[] args);
    }
}
