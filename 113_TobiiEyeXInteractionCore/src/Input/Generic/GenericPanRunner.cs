/*
 * Pans through a vertical runner alone or, when a horizontal runner is also given, splits each pan
 * velocity between the two by axis. Jump passes the full delta to every runner present, Flick is
 * not supported, and IsRunning reflects only the vertical runner.
 */
using System;
using Tobii.EyeX.Interaction.Core.Input.Runners;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Generic
{
    public class GenericPanRunner : IPanRunner
    {
        private readonly IPanRunner _verticalPanRunner;
        private readonly IPanRunner _horizontalPanRunner;

        public GenericPanRunner(IPanRunner verticalPanRunner, IPanRunner horizontalPanRunner = null)
        { 
            _verticalPanRunner = verticalPanRunner;
            _horizontalPanRunner = horizontalPanRunner;
        }

        public void Pan(Vector2 velocity, Rectangle bounds, IntPtr windowHandle)
        {
            if (_horizontalPanRunner == null)
            {
                _verticalPanRunner.Pan(velocity, bounds, windowHandle);
            }
            else
            {
                // Velocity (3, 5) becomes (0, 5) for the vertical runner and (3, 0) for the
                // horizontal one.
                _verticalPanRunner.Pan(new Vector2(0, velocity.Y), bounds, windowHandle);
                _horizontalPanRunner.Pan(new Vector2(velocity.X, 0), bounds, windowHandle);
            }
        }

        public void Jump(Vector2 jumpDelta, Rectangle bounds, IntPtr windowHandle, double noNewScrollMessagesDuration)
        {
            if (_horizontalPanRunner == null)
            {
                _verticalPanRunner.Jump(jumpDelta, bounds, windowHandle, noNewScrollMessagesDuration);
            }
            else
            {
                // Unlike Pan, the delta is not split per axis, so each runner receives both
                // components.
                _verticalPanRunner.Jump(jumpDelta, bounds, windowHandle, noNewScrollMessagesDuration);
                _horizontalPanRunner.Jump(jumpDelta, bounds, windowHandle, noNewScrollMessagesDuration);
            }
        }

        public void Flick(Vector2 direction, Rectangle bounds, IntPtr windowHandle)
        {
            throw new NotSupportedException();
        }

        public void Stop()
        {
            // Returns without action when neither runner was supplied.
            if (_horizontalPanRunner == null && _verticalPanRunner == null)
            {
                return;
            }
            if (_horizontalPanRunner == null)
            {
                _verticalPanRunner.Stop();
            }
            else
            {
                _verticalPanRunner.Stop();
                _horizontalPanRunner.Stop();    
            }       
        }

        /// <summary>
        /// The horizontal runner's state is not consulted.
        /// </summary>
        public bool IsRunning => _verticalPanRunner.IsRunning;
    }
}
