/*
 * Declares a contract that lets implementers have an eye-tracking host assigned, read and replaced
 * after construction.
 */
using System.ComponentModel.Composition;
using Tobii.EyeX.Common;
using Tobii.EyeX.Core.Nodes;
using Tobii.EyeX.EyeTracking;


namespace Tobii.EyeX.Core {
    public interface IFaceIdCommandHandler {
        IEyeTrackingHost EyeTrackingHost { get; set; }
    }
}
