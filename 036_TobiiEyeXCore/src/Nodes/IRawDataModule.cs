/*
 * Source of raw eye data, delivered to handlers as EyeDataEventArgs.
 */
using System;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    public interface IRawDataModule
    {
        event EventHandler<EyeDataEventArgs> EyeData;
    }
}
