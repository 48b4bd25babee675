/*
 * Bundles the synthetic input emulators (touch, touch injection runner, mouse and keyboard
 * injector) behind one disposable provider.
 */
using System;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.TouchEmulation;
using Tobii.Tech.NETCommon.Input.Injection;

namespace Tobii.EyeX.Interaction.Core.Input
{
    public interface IInputEmulationProvider : IDisposable
    {
        TouchEmulator Touch { get; }
        ITouchInjectionRunner TouchInjectionRunner { get; }
        IMouseEmulator Mouse { get; }
        IInputInjector Keyboard { get; }
    }
}
