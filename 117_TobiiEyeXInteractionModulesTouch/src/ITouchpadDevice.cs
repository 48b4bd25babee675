/*
 * A basic touchpad device that is disposable and runnable. It connects through ConnectAny, reports
 * a Connected flag, and answers capability queries about multi-finger support, poor quality and
 * reversed scroll direction.
 */
using System;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public interface ITouchpadDevice : IDisposable, IRunnable
    {
        bool Connected { get; }
        void ConnectAny();
        bool TouchPadSupportsMultiFinger { get; }
        bool IsPoorQualityTouchpad();
        bool IsScrollDirectionReversed { get; }
    }
}
