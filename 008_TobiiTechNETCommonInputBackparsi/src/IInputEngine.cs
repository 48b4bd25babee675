/*
 * Contract for an input engine that raises mouse move and history update events, can be switched
 * on and off, accepts a root acquisition profile, and is disposable.
 */
using System;
using Tobii.Tech.NETCommon.Input.EventArguments;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    public interface IInputEngine : IDisposable
    {
        event EventHandler<MouseMoveEventArgs> NewMouseMove;
        event EventHandler<InputHistoryEventArgs> InputHistoryUpdated;

        bool Enabled { get; set; }

        void SetRootInputAcquisitionProfile(IInputAcquisitionProfile newRootProfile);
    }
}
