/*
 * Defines the states a local service can report, and a disposable provider contract that exposes
 * the current state and an event raised when it changes.
 */
using System;

namespace Tobii.EyeX.Server.Common
{
    public enum TetServiceState
    {
        ReadyToUse = 0x00,
        Updating = 0x01,
        FirmwareVersionHigherThanTetService = 0x05,
        UpdateFailed = 0xfc,
        UpdateComplete = 0xfd,
        NotConnected = 0xfe,
        NotInitialized = 0xff
    }

    public interface ITetServerStatusProvider : IDisposable
    {
        event EventHandler<TetServiceState> TetServiceStatusUpdated;
        TetServiceState TetServiceState { get; } 
    }
}
