/*
 * Exposes the current list of dimmable screens and raises Changed when that set changes.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Streaming.Domain.Actions;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{
    public interface IDimmableScreensManager
    {
        event EventHandler<DimmableScreensEventArgs> Changed;
        IReadOnlyList<IDimmableScreen> Screens { get; }
    }
}
