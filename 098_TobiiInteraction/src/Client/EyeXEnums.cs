/*
 * Enums for an EyeX context: runtime availability, bit flags selecting which client components the
 * caller replaces, and connection states numbered from 1.
 */
using System;

using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Interop;

namespace Tobii.Interaction.Client
{
    #region Context-related enums

    [CLSCompliant(true)]
    public enum EyeXAvailability
    {
        NotAvailable = 1,
        NotRunning = 2,
        Running = 3
    }

    /// <summary>
    /// Overrides combine bitwise, e.g. LoggingModel | SchedulingModel = 9; None = 0 overrides
    /// nothing.
    /// </summary>
    [CLSCompliant(true)]
    [Flags]
    public enum EyeXComponentOverrideFlags
    {
        None = 0,
        LoggingModel = 1 << 0,
        MemoryModel = 1 << 1,
        TheadingModel = 1 << 2,
        SchedulingModel = 1 << 3
    }

    [CLSCompliant(true)]
    public enum ConnectionState
    {
        Connected = 1,
        Disconnected = 2,
        TryingToConnect = 3,
        ServerVersionTooLow = 4,
        ServerVersionTooHigh = 5,
        ShuttingDown = 6
    }

    #endregion
}
