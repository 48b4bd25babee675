/*
 * Puts the pointer back to how it was: the mouse speed read when the instance is built is written
 * back, then all default cursors are reset. Both steps run even if the first throws, and only the
 * first exception is rethrown once both have been tried.
 */
using System;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Common.Utils;

namespace Tobii.EyeX.Interaction.Bootstrapping
{
    internal class CrashCleanup
    {
        /// <summary>
        /// Read once by the field initializer, so the instance must exist before anything changes
        /// the speed.
        /// </summary>
        private readonly int _defaultMouseSpeed = SystemParametersHelper.MouseSpeed;

        public void Cleanup()
        {
            Exception firstFailingException = null;
            
            // Reset the system mouse speed
            try
            {
                SystemParametersHelper.MouseSpeed = _defaultMouseSpeed;
            }
            catch (Exception e)
            {
                SetFirstFailingException(ref firstFailingException, e);
            }

            // Reset all the default cursors
            try
            {
                MouseCursorUtils.ResetAllDefaultCursors();
            }
            catch (Exception e)
            {
                SetFirstFailingException(ref firstFailingException, e);
            }

            if (firstFailingException != null)
            {
                throw firstFailingException;
            }
        }

        private static void SetFirstFailingException(ref Exception firstFailingException, Exception exception)
        {
            if (firstFailingException == null)
            {
                firstFailingException = exception;
            }
        }
    }
}
