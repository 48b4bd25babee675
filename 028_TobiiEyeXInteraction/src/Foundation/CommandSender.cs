/*
 * Sends eye-tracking action commands (activation, panning, zoom), but only while the user's gaze
 * lands on a given window. CommandSender turns each action into a command on the interaction
 * context and returns the task of running it. Before each send, WindowCommandSender takes the
 * suggested fixation point plus four points 10 mm away from it, one in each axis direction, and
 * asks which process window lies under each. If none of them is the target handle, the command is
 * dropped. Activation has two phases: BeginActivate turns activation mode on and returns a token
 * that EndActivate must hand back to send Activate and turn the mode off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Foundation
{
    public class CommandSender : ICommandSender
    {
        private readonly IContext _context;

        public CommandSender(IContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Callers await the returned task to keep successive commands in order.
        /// </summary>
        public Task<InteractionObject> SendActionCommandAsync(ActionType actionType)
        {
            return _context.CreateActionCommand(actionType).ExecuteAsync();
        }
    }

    public class WindowCommandSender
    {
        private readonly User32Facade _user32Facade;
        private readonly IGazeManager _gazeManager;
        private readonly IWindowLocator _windowLocator;
        private readonly ICommandSender _commandSender;
        /// <summary>
        /// Token of the pending activation; int.MaxValue means none is pending.
        /// </summary>
        private int _beginActivateHash = int.MaxValue;

        public WindowCommandSender(User32Facade user32Facade, IGazeManager gazeManager, IWindowLocator windowLocator, ICommandSender commandSender)
        {
            _user32Facade = user32Facade;
            _gazeManager = gazeManager;
            _windowLocator = windowLocator;
            _commandSender = commandSender;
        }

        /// <summary>
        /// Returns 0 and sends nothing when the gaze misses the window; otherwise the returned
        /// token is the hash of the current local time, stored for EndActivate to match.
        /// </summary>
        public async Task<int> BeginActivate(IntPtr windowHandle)
        {
            if (await GazeOutOfWindowWithShotgun(windowHandle).ConfigureAwait(false))
            {
                return 0;
            }

            await _commandSender.SendActionCommandAsync(ActionType.ActivationModeOn).ConfigureAwait(false);

            _beginActivateHash = DateTime.Now.GetHashCode();
            return _beginActivateHash;
        }

        /// <summary>
        /// A token that differs from the stored one is ignored. If the gaze is off the window here,
        /// the method returns without resetting, so activation mode stays on and the same token
        /// still works on a later call.
        /// </summary>
        public async void EndActivate(IntPtr windowHandle, int beginActivateHash)
        {
            if (beginActivateHash != _beginActivateHash)
            {
                return;
            }

            if (await GazeOutOfWindowWithShotgun(windowHandle).ConfigureAwait(false))
            {
                return;
            }

            // Activate is awaited first, so activation mode is switched off only after the
            // activation command has finished.
            await _commandSender.SendActionCommandAsync(ActionType.Activate).ConfigureAwait(false);
            await _commandSender.SendActionCommandAsync(ActionType.ActivationModeOff).ConfigureAwait(false);

            // Resetting the token makes a second EndActivate with the same token a no-op.
            _beginActivateHash = int.MaxValue;
        }

        /// <summary>
        /// The pan and zoom methods share the gaze gate and are async void, so callers cannot await
        /// them or observe their exceptions.
        /// </summary>
        public async void BeginPan(IntPtr windowHandle)
        {
            if (await GazeOutOfWindowWithShotgun(windowHandle))
            {
                return;
            }

            await _commandSender.SendActionCommandAsync(ActionType.PanningBegin);
        }

        public async void StepPan(IntPtr windowHandle)
        {
            if (await GazeOutOfWindowWithShotgun(windowHandle))
            {
                return;
            }

            await _commandSender.SendActionCommandAsync(ActionType.PanningStep);
        }

        public async void StopPan(IntPtr windowHandle)
        {
            if (await GazeOutOfWindowWithShotgun(windowHandle))
            {
                return;
            }

            await _commandSender.SendActionCommandAsync(ActionType.PanningEnd);
        }

        public async void ZoomIn(IntPtr windowHandle)
        {
            if (await GazeOutOfWindowWithShotgun(windowHandle))
            {
                return;
            }

            await _commandSender.SendActionCommandAsync(ActionType.ZoomIn);
        }

        public async void ZoomOut(IntPtr windowHandle)
        {
            if (await GazeOutOfWindowWithShotgun(windowHandle))
            {
                return;
            }

            await _commandSender.SendActionCommandAsync(ActionType.ZoomOut);
        }

        private bool GazeIsOutOfWindow(IntPtr windowHandle)
        {
            Win32Rect activationWindow = default(Win32Rect);
            if (!_user32Facade.GetWindowRect(windowHandle, ref activationWindow))
            {
                return false;
            }
            Rectangle activationWindowWithErrorMargins = new Rectangle((System.Windows.Rect)activationWindow);
            const int errorMarginSizeInDip = 40;
            activationWindowWithErrorMargins.Inflate(errorMarginSizeInDip, errorMarginSizeInDip);

            Tobii.Tech.NETCommon.Mathematics.Vector2 gazePoint = _gazeManager.GetSuggestedFixationPoint();

            if (!activationWindowWithErrorMargins.Contains(gazePoint))
            {
                return true;
            }

            return false;
        }

        private async Task<bool> GazeOutOfWindowWithShotgun(IntPtr windowHandle)
        {
            // Converts 10 mm into screen units: 10 * dpi / 25.4, for example 10 * 96 / 25.4 ≈ 37.8
            // at 96 dpi.
            var dpi = ScreenManager.GetSystemDpi();
            var mm10ToDipFactorX = 10 * dpi.X / 25.4;
            var mm10ToDipFactorY = 10 * dpi.Y / 25.4;

            var gazePoint = _gazeManager.GetSuggestedFixationPoint();

            List<Vector2> pointsOfInterest = new List<Vector2>
            {
                gazePoint,
                new Vector2(gazePoint.X + mm10ToDipFactorX, gazePoint.Y),
                new Vector2(gazePoint.X - mm10ToDipFactorX, gazePoint.Y),
                new Vector2(gazePoint.X, gazePoint.Y + mm10ToDipFactorY),
                new Vector2(gazePoint.X, gazePoint.Y - mm10ToDipFactorY)
            };

            // The five lookups run concurrently; the result is true only when every point reports
            // another window, so a single hit keeps the command.
            return (await Task.WhenAll(pointsOfInterest.Select(x => IsDesiredWindowHandle(x, windowHandle))).ConfigureAwait(false)).All(x => x == false);
        }

        /// <summary>
        /// Runs the window lookup on the thread pool and compares the process window under the
        /// point with the target; the out value is discarded.
        /// </summary>
        private async Task<bool> IsDesiredWindowHandle(Vector2 pointOfinterest, IntPtr windowHandle)
        {
            return await Task.Run(() =>
            {
                int processWindow;
                IntPtr nextWindowHandle = _windowLocator.GetProcessWindowFromPoint(pointOfinterest, out processWindow);
                return windowHandle == nextWindowHandle;
            }).ConfigureAwait(false);
        }
    }
}
