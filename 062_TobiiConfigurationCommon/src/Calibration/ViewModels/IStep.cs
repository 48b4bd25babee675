/*
 * A flow step with an Activate method and an Activated event.
 */
using System;

namespace Tobii.Configuration.Common.Calibration.ViewModels
{
    public interface IStep
    {
        event EventHandler Activated;
        void Activate();
    }
}
