using System;

namespace Tobii.EyeX.Interaction.Core.ExperienceAppCommunication
{
    public interface IExperienceApplicationFirstTimeStarter : IDisposable
    {
        /* Launch Tobii Experience application:
         *      if not installed, install with payload. 
         *      if installation for some reason fails - only say that it wasn't finished, no error messages needed.
         *      if installed already, launch the Experience application. 
         */
        void WaitForInstallationAndLaunch();
    }
}
